/*
 * Stores one depth entry with a grid of readings of size 4 by the number of sensor classes. Rows
 * use the 1-based round number and columns use the Sensortyp value; indices out of range throw
 * IndexOutOfRangeException.
 */
namespace BRADENO.BusinessObjects
{
    public class MValueRow
    {
        public const int MaxMeasurementCount = 4;

        public double Depth;
        public double[,] MValues;


        public void SetValue(int mNo, Sensortyp sensortyp, double mValue)
        {
            MValues[mNo - 1, (int)sensortyp] = mValue;
        }

        public void GetValue(int mNo, Sensortyp sensortyp, out double mValue)
        {
            mValue = MValues[mNo - 1, (int)sensortyp];
        }


        public MValueRow(double depth)
        {
            Depth = depth;
            MValues = new double[MaxMeasurementCount, Sensor.Sensorclasses.Count];
        }
    }
}
