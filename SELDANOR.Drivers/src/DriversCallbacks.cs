/*
 * Delegate types that drivers receive from the host. The progress and message window callbacks are
 * passed to DLLInit2, and the single-record callbacks are used for reading and writing measured
 * values and messages.
 */
namespace SELDANOR.Drivers
{
    // Callback-Typen

    public delegate bool WartenfensterCallback(int Aktion, string Caption, string Text, double Prozent);
    public delegate int MeldungsfensterCallback(string Caption, string Text, int Typ, int Buttons, int HelpCtx);
    public delegate bool CallbackMesswerte(MesswertRec messwertRec, bool MitMesswert);
    public delegate bool CallbackMeldungen(MeldungRec meldungRec);
    public delegate bool CallbackSchreibeMesswerte(out MesswertRec messwertRec);
    public delegate bool CallbackSchreibeMeldungen(out MeldungRec meldungRec);
}
