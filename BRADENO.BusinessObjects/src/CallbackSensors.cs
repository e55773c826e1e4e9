using SELDANOR.Drivers;

namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// Receives a reading with the position of its channel in Sensors.Messkanaele.
    /// </summary>
    public delegate void CallbackSensors(int index, MesswertRec rec);
}
