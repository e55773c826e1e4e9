/*
 * Declares a live measurement view that starts and closes a measurement asynchronously. It reports
 * displayed values, the current depth and round, and the table position through callback
 * properties the caller assigns.
 */
using BRADENO.ServiceLayer.Concrete;
using System.Threading.Tasks;
using BRADENO.BusinessObjects;

namespace BRADENO.ServiceLayer.Abstract;

public interface ILiveViewService
{
    bool Measuring { get; }

    DisplayValue CallbackDisplayValue { get; set; }
    UpdateCurrentState CallbackUpdateCurrentState { get; set; }
    GotoCurrent CallbackTableGotoCurrentDepth { get; set; }

	Task<Result> StartMeasurementAsync();

	Task<bool> CloseMeasurement(bool measurementFinished = false);
}
