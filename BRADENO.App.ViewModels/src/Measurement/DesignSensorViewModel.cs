/*
 * Provides a SensorViewModel that a parameterless constructor fills with a K1 sensor and the value
 * 5.5.
 */
using BRADENO.BusinessObjects;

namespace BRADENO.App.ViewModels.Measurement
{
    public class DesignSensorViewModel : SensorViewModel
    {
        public DesignSensorViewModel()
        {
            BusinessObject = new Sensor(Sensortyp.K1);
            Value = 5.5;    
        }
    }
}
