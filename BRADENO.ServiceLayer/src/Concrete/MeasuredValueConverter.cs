namespace BRADENO.ServiceLayer.Concrete
{
    public class MeasuredValueConverter
    {
        public static double SavedValueToDisplayValue(double savedValue, double offset)
        {
            // A saved value within 1e-7 of zero is shown as 0 without the offset, so a raw value
            // equal to the zero reference (or a reading of exactly zero) always displays 0, even
            // when the offset is nonzero.
            if (Math.Abs(savedValue - 0.0) < 0.0000001) //Wenn der abzuspeichernde Messwert 0 ist, soll nicht der Offset auf diesen Wert addiert, sondern einfach 0 dargestellt werden
            {
                return 0;
            }
            else
            {
                return savedValue + offset;
            }
        }

        /// <summary>
        /// Example: raw 12.5 with zero value 2.0 is saved as 10.5; no offset is applied at this
        /// stage.
        /// </summary>
        public static double RawValueToSavedValue(double rawValue, double zeroValue)
        {
            return rawValue - zeroValue;
        }

        /// <summary>
        /// Rechnet den vom Messsystem übermittelten Rohwert auf die Darstellung auf der Benutzeroberfläche um, indem der Nullwert subtrahiert und der gespeicherte Offset hinzugefügt wird.
        /// </summary>
        public static double RawValueToDisplayValue(double rawValue, double zeroValue, double offset)
        {
            // Example: raw 12.5, zero value 2.0 and offset 1.0 give 11.5. A raw value equal to the
            // zero value gives 0, not the offset.
            return SavedValueToDisplayValue(RawValueToSavedValue(rawValue, zeroValue), offset);
        }
    }
}
