namespace GALRALIX.Logic;

/// <summary>
/// Wire-protocol the simulation speaks for a given probe.
/// </summary>
public enum ProbeProtocol
{
    /// <summary>
    /// Unassigned (default).
    /// </summary>
    Unknown,

    /// <summary>
    /// Unknown stays first so a default-initialised protocol reads as unassigned.
    /// </summary>
    GALRALIO_HPG_ASCII,

    GALRALIO_Belrenex,

    HPG_Belrenex,
}

/// <summary>
/// Sub-variant of <see cref="ProbeProtocol.HPG_Belrenex"/>.
/// </summary>
public enum ProbeVariantHpgBelrenex
{
    /// <summary>
    /// Zero, the value an uninitialised variant field holds.
    /// </summary>
    Unknown,

    STFmm,

    STFcm,
}

/// <summary>
/// Sub-variant of <see cref="ProbeProtocol.GALRALIO_Belrenex"/>.
/// </summary>
public enum ProbeVariantGalralioBelrenex
{
    /// <summary>
    /// Zero, so an unset GALRALIO variant defaults here.
    /// </summary>
    Unknown,
    VerticalABTF,
    HorizontalHBTF,
    HorizontalHTF,
}
