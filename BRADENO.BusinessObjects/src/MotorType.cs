namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// Motor of the cable drum; stored by name in the configuration.
    /// </summary>
    public enum MotorType { None, AxisPro, AxisPro32Bit, EtheCAT, Pulsgeber }

    /// <summary>
    /// Laser caliber device; stored by name in the configuration.
    /// </summary>
    public enum LaserCaliberType { None, DistoX }
}
