/*
 * InMeasurementDto is a syncable measurement tied to a project and a measuring point. It carries
 * its settings, its progress state, its sensors and rows of measured values. Each MValueRowDto
 * holds the readings for one depth in a dictionary keyed by sensor name plus number, and two rows
 * count as equal when their depths lie within Epsilon. MValuesDto is a list of such rows that can
 * find a row by depth, create a row and sort rows by depth.
 */
using DALTEDOR.Sync.Abstract;

namespace DALTEDOR.Sync.BusinessObjects
{
    public class InMeasurementDto : BaseSyncableObject
    {
        public InMeasurementDto()
        {

        }

        public string Name { get; set; }
        public Guid ProjectGlobalId { get; set; }
        public Guid DeviceMeasuringPointGlobalId { get; set; }
        public DateTime Date { get; set; }
        public DateTime EndDate { get; set; }
        public OrientationDto Orientation { get; set; }
        public bool UseB0 { get; set; }
        public double StepLength { get; set; }
        public double Depth { get; set; }
        public string User { get; set; }
        public string Description { get; set; }
        public bool IsZeroMeasurement { get; set; }
        public EvaluationMethodDto EvaluationMethod { get; set; }
        public MeasuringSequenceDto MeasuringSequence { get; set; }
        public TurnoverTypeDto TurnoverType { get; set; }
        public int StateCurrentMeasurementRound { get; set; }
        public MeasuringSequenceDto StateMeasuringSequence { get; set; }
        public double StateDepth { get; set; }
        public double StateStepLength { get; set; }
        public double StateCurrentDepth { get; set; }
        public InMeasurementStateDto MeasurementState { get; set; }
        public StepLengthModeDto StepLengthMode { get; set; }
        public double MinDepth { get; set; }
        public int NumberMeasurementFilter { get; set; }

        public double MagneticDeclinationX { get; set; }
        public double MagneticDeclinationY { get; set; }
        public double MagneticDeclinationZ { get; set; }

        /// <summary>
        /// Both lists start empty, so they are never null on a new instance. MValues is a plain
        /// List&lt;MValueRowDto&gt;, so the MValuesDto helpers cannot be called on it directly.
        /// </summary>
        public List<SensorDto> Sensors { get; set; } = new List<SensorDto>();

        public List<MValueRowDto> MValues { get; set; } = new List<MValueRowDto>();
    }

    public class MValueRowDto
    {
        /// <summary>
        /// Depths closer than 0.001 are treated as the same row, both by Equals and by
        /// MValuesDto.Row.
        /// </summary>
        public const double Epsilon = 0.001;

        public double Depth;
        public Dictionary<string, double> SensorMValues;

        public MValueRowDto(double depth)
        {
            Depth = depth;
            SensorMValues = new Dictionary<string, double>();
        }

        public override int GetHashCode()
        {
            return Depth.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is not MValueRowDto)
            {
                return false;
            }

            var o = (MValueRowDto)obj;
            // Example: 2.0000 and 2.0005 differ by 0.0005, which is below 0.001, so they are
            // equal. 2.000 and 2.001 are not equal.
            return Math.Abs(Depth - o.Depth) < Epsilon;
        }

        private string GetKey(string sensorNameXml, int no)
        {
            // The name and number are joined with no separator, so sensor "A" with number 1 gives
            // the key "A1".
            return $"{sensorNameXml}{no}";
        }

        public void SetValue(string sensorNameXml, int no, double? mValue)
        {
            string key = GetKey(sensorNameXml, no);

            // A null value removes the entry, so a missing reading is stored as an absent key, and
            // GetValue reports it as null.
            if (mValue == null)
            {
                SensorMValues.Remove(key);
            }
            else
            {
                SensorMValues[key] = (double)mValue;
            }
        }

        public void GetValue(string sensorNameXml, int no, out double? mValue)
        {
            string key = GetKey(sensorNameXml, no);
            if (!SensorMValues.ContainsKey(key))
            {
                mValue = null;
                return;
            }

            mValue = SensorMValues[key];
        }
    }

    public class MValuesDto : List<MValueRowDto>
    {
        public MValueRowDto Row(double depth)
        {
            // Scans the rows in order and returns the first one within Epsilon of the given depth,
            // or null when none matches.
            return this.FirstOrDefault(x => Math.Abs(x.Depth - depth) < MValueRowDto.Epsilon);
        }

        public void CreateEmptyMValueRow(double tiefe)
        {
            Add(new MValueRowDto(tiefe));
        }

        public bool SensorExists(string sensorXmlName)
        {
            // Looks only at the first row and at sensor number 1. It needs at least one row,
            // because indexing an empty list throws ArgumentOutOfRangeException.
            this[0].GetValue(sensorXmlName, 1, out double? value);
            return value != null;
        }

        /// <summary>
        /// This hides List.Sort() only when it is called through an MValuesDto reference, and it
        /// then sorts rows by ascending depth.
        /// </summary>
        public new void Sort()
        {
            Sort(Comparison);
        }

        private static int Comparison(MValueRowDto rowA, MValueRowDto rowB)
        {
            return rowA.Depth.CompareTo(rowB.Depth);
        }
    }
}
