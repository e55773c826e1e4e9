/*
 * Declares the progress callback RequestInfos calls, and the three message-window actions.
 */
using SELDANOR.Drivers;

namespace TORSATRA
{
    public delegate bool SimpleWartenfensterCallback(int Aktion, string Text, double Prozent);

    public enum MeldungsfensterAktion 
    { 
        AnzeigenFehlersetzen = 0,
        Anzeigen = 1,
        Fehlersetzen = 2 
    };
}
