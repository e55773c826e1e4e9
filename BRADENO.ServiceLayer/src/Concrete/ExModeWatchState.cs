/*
 * Two states in order: starting a measurement, then measuring.
 */
namespace BRADENO.ServiceLayer.Concrete;

public enum ExModeWatchState
{
    StartMeasurement,
    Measurement
}
