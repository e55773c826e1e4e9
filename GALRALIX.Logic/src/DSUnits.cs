namespace GALRALIX.Logic
{
    /// <summary>
    /// Unit texts of the probe channels.
    /// </summary>
    public static class DSUnits
    {
        public const string Grad = "°";
        public const string Grad_Celsius = "°C";
        public const string Meter = "m";
        public const string Sin = "sin";
    }
}
