/*
 * Holds one sensor's calibration, control, zero and real values, with nested enums for units and
 * compass mode. Instances travel inside InMeasurementDto.Sensors and have no sync stamps of their
 * own.
 */
namespace DALTEDOR.Sync.BusinessObjects
{
    public class SensorDto
    {
        /// <summary>
        /// UnitABH and UnitL default to their 0 members, u1_10mmPerM and um, on a new instance.
        /// </summary>
        public enum SensorUnitABH
        {
            u1_10mmPerM = 0,
            u1_100mmPerM = 1
        }

        public enum SensorUnitL
        {
            um = 0,
            u1_100mm = 1,
            u1_10mm = 2
        }

        public enum SensorCompassModeDto
        {
            Offset = 0,
            StartingValue = 1
        }

        public string Name { get; set; }

        public double Offset { get; set; }
        public double Factor { get; set; }
        public double EvaluationOffset { get; set; }
        public double StartingValue { get; set; }
        public double ControlMeasurement1 { get; set; }
        public double ControlMeasurement2 { get; set; }
        public double ZeroMeasurementStart1 { get; set; }
        public double ZeroMeasurementStart2 { get; set; }
        public double ZeroMeasurementEnd1 { get; set; }
        public double ZeroMeasurementEnd2 { get; set; }
        public SensorUnitABH UnitABH { get; set; }
        public SensorUnitL UnitL { get; set; }
        public double RealValueE1V { get; set; }
        public double RealValueE2V { get; set; }
        public double RealValueE1N { get; set; }
        public double RealValueE2N { get; set; }
        public double RealValue { get; set; }
        public double ZeroValueCal { get; set; }
        public double ZeroValue { get; set; }
        public double TempGradient { get; set; }

        /// <summary>
        /// This defaults to Offset, the 0 member, unless it is set.
        /// </summary>
        public SensorCompassModeDto CompassMode { get; set; }
    }
}
