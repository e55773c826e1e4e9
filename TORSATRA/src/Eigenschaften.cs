using SELDANOR.Drivers;

namespace TORSATRA
{
    /// <summary>
    /// Property IDs asked through IEigenschaften.Eigenschaftvorhanden: the same IDs (Konstanten eg*)
    /// that MessanlageTORSATRA answers, 153 being the one it reports present.
    /// </summary>
    public enum Eigenschaften
    {
        Log = Konstanten.egLeseZeit,
        Gyrohelligkeit = Konstanten.egSetzeZeit,
        AmplitudeSchleppkurveEinstellen = Konstanten.egParametersicherung,
        FrequenbereichSchleppkurveEinstellen = Konstanten.egMessprojekteVorhanden,
        TeufenmeterVorhanden = Konstanten.egMeldungenVorhanden,
        PhotoVorhanden = Konstanten.egAutoLesenMoeglich,
        OptischerZollstockVorhanden = Konstanten.egLeseMesswerteDirekt,
        LasereinstellungVorhanden = Konstanten.egSchreibeMesswerte,
        GrubenfeuchteVorhanden = Konstanten.egLeseMesswerte,
        HuebnerfaktorVorhanden = Konstanten.egArchivziel,
        MesswertKorrekturVorhanden = Konstanten.egMWFehlerInMeldungen,
        SondensteuerungZeitlichVorhanden = Konstanten.egAlarmeInMeldungen,
        KanalanalyseVorhanden = Konstanten.egLoescheMesswerte
    }
}
