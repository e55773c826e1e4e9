namespace TORSATRA
{
    /// <summary>
    /// defines how the Anzeigen-method in Meldungsfenster-Class works
    /// </summary>
    public enum MeldungsfensterAktion
    {
        AnzeigenFehlersetzen = 0,
        Anzeigen = 1,
        Fehlersetzen = 2
    }

    /// <summary>
    /// Aktion, Text and a progress percentage for the waiting window. RequestInfos always passes
    /// Aktion 8 and empty text.
    /// </summary>
    public delegate bool SimpleWartenfensterCallback(int Aktion, string Text, double Prozent);
}
