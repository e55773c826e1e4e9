namespace BRADENO.ServiceLayer.Abstract;

/// <summary>
/// This is a plain sequential enum, not flags, and the entries above the ErrorStop ones are normal
/// states.
/// </summary>
public enum StatusFlag
{
    MotorUnwind, // Motor wickelt Kabel ab
    MotorWind, // Motor wickelt Kabel auf
    MotorStopBrakeAppliedSoon,
    MotorStopBrakeApplied,
    NoMovement,
    ErrorStopEmergencyButton,
    ErrorStopHighCurrent,
    ErrorStopHighTemperatureMotor,
    ErrorStopHighTemperatureDriver,
}
