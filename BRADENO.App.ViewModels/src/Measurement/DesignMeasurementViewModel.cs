/*
 * Gives the measurement screen fixed sample data for design-time display, with one demo measuring
 * series, round "1", depth "0,5" and one sensor reading. The base constructor runs first. The
 * sample series is then wrapped in an MSeriesViewModel through BusinessObject, and one
 * SensorViewModel is added to the inherited Sensors collection.
 */
using System;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.ServiceLayer.Concrete;
using SELDANOR.Drivers;

namespace BRADENO.App.ViewModels.Measurement
{
    public class DesignMeasurementViewModel : MeasurementViewModel
    {
        public DesignMeasurementViewModel()
            : base() 
        {
            // mock object: -------------------------------------
            var mseries = new BRADENO.BusinessObjects.MSeries();
            mseries.Name = "Messreihe Demo";
            mseries.Description = "Description";
            mseries.StepLengthMode = StepLengthMode.Fixed;
            mseries.Date = DateTime.UtcNow;
            mseries.Depth = 10;
            mseries.MeasuringSequence = MPMessfolge.mf01u01;
            mseries.SetState(0.5, 1);

            CurrentMSeries = new MSeriesViewModel() {
                BusinessObject = mseries
            };
            CurrentMeasuringRound = "1";
            // CurrentDepth is a string, so the value is shown exactly as written, comma included.
            CurrentDepth = "0,5";

            var sensor = new SensorViewModel();
            var mockSensor = new Sensor(Sensortyp.B);
            sensor.BusinessObject = mockSensor;
            // A single sensor reading of 5.5 with state NotMonitored is enough to show one filled row.
            sensor.Value = 5.5;
            sensor.Orientation = SELDANOR.Drivers.Orientierung.Horizontal;
            sensor.ValueState = SensorValueStates.NotMonitored;
            Sensors.Add(sensor);
        }
    }
}
