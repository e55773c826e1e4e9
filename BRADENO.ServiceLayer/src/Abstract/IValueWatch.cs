using BRADENO.ServiceLayer.Concrete;
using SELDANOR.Drivers;
using System;

namespace BRADENO.ServiceLayer.Abstract
{
    /// <summary>
    /// Delegate displaying measurement value with dependent value watch state.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="sensorState"></param>
    public delegate void DisplayValue(MesswertRec value, SensorValueStates sensorState);

    /// <summary>
    /// Delegate returning to editing of a series.
    /// </summary>
    public delegate void GoBackEditSeries();
}
