using SELDANOR.Drivers;

namespace TORSATRA
{
    /// <summary>
    /// Property IDs asked through IEigenschaften.Eigenschaftvorhanden: the same IDs (Konstanten eg*)
    /// that MessanlageTORSATRA answers, 153 being the one it reports present.
    /// </summary>
    public enum Eigenschaften
    {
        LeseZeit = Konstanten.egLeseZeit,
        SetzeZeit = Konstanten.egSetzeZeit,
        Parametersicherung = Konstanten.egParametersicherung,
        MessprojekteVorhanden = Konstanten.egMessprojekteVorhanden,
        MeldungenVorhanden = Konstanten.egMeldungenVorhanden,
        AutoLesenMoeglich = Konstanten.egAutoLesenMoeglich,
        LeseMesswerteDirekt = Konstanten.egLeseMesswerteDirekt,
        SchreibeMesswerte = Konstanten.egSchreibeMesswerte,
        LeseMesswerte = Konstanten.egLeseMesswerte,
        Archivziel = Konstanten.egArchivziel,
        MWFehlerInMeldungen = Konstanten.egMWFehlerInMeldungen,
        AlarmeInMeldungen = Konstanten.egAlarmeInMeldungen,
        LoescheMesswerte = Konstanten.egLoescheMesswerte
    }
}
