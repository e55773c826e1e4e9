namespace BRADENO.BusinessObjects.Enums
{
    /// <summary>
    /// Position of the T4 measuring arms: Neutral is retracted (diameter up to 54 mm),
    /// WithElectricalContact extended against the wall.
    /// </summary>
    public enum T4SensorsStates { Unknown, Neutral, WithElectricalContact }

    /// <summary>
    /// Steps of a continuous motor measurement.
    /// </summary>
    public enum MotorState
    {
        UpperPosition,
        StartMovingToDepthRequested,
        ZeroPositionSet,
        StopMovingToDepthRequested,
        Measuring,
        StopMovingToUpperPositionRequested
    }

    /// <summary>
    /// The measurement rounds of the two halves of a profile, as IsCurrentSequence01Sequence takes
    /// them.
    /// </summary>
    public static class HalfProfile
    {
        public const int FirstHalf = 1;
        public const int SecondHalf = 2;
    }
}
