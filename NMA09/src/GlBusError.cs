namespace NMA09;

/// <summary>
/// Result codes of the NMA09Communication requests, which return 0 on success.
/// </summary>
public enum GlBusError
{
    /// <summary>No reply within the time-out.</summary>
    BcbUError = 1,

    /// <summary>A reply with the wrong control field, frame type or length.</summary>
    BcbERROR = 2,

    /// <summary>The transfer was broken off; no request returns it.</summary>
    BreakConnection = 4
}
