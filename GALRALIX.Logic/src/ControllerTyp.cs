namespace GALRALIX.Logic;

/// <summary>
/// Controller type vocabulary of the simulation.
/// </summary>
public enum ControllerTyp
{
    /// <summary>
    /// AB is zero and thus the default; reordering members changes stored numbers.
    /// </summary>
    AB,
    ABV,
    H,
    HT,
    HH,

    STmm,
    STcm,

    ABTF,
    HTF,
    HBTF,
}
