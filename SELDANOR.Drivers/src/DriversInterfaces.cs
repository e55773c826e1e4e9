/*
 * Declares the capability interfaces a driver object may implement. DriverProxy probes each one by
 * its full name, so a driver can offer any subset of them. Every method reports success as a bool
 * and passes data through out or ref parameters, callbacks or DriverContainer arguments.
 */
using System;

namespace SELDANOR.Drivers
{
    // Interfacedeklarationen

    public interface IVersion
    {
        /// <summary>
        /// InsertDriver accepts only drivers that report DLL_SchnittstelleID.Messanlage with major
        /// interface version 16 here. The DLL version values are kept on the DriverProxy.
        /// </summary>
        bool DLL_Version_Belrenex(out DLL_SchnittstelleID SchnittstelleID, out int SchnittstelleHauptversion,
            out int SchnittstelleUnterversion, out int DLLHauptversion,
            out int DLLUnterversion, out DateTime DLLVersionsdatum);
    }

    public interface IMessanlagen
    {
        /// <summary>
        /// Called by the DriverProxy constructor to fill AnzeigeName.
        /// </summary>
        bool Messanlagenfamilie(out Messanlagenfamilieninfo messanlagenfamilieninfo);

        /// <summary>
        /// Supplies the name pairs used by DriverProxy's two version-name mapping methods.
        /// </summary>
        bool UnterstuetzteMessanlagen(out Messanlageversion[] Messanlageversionen);
    }

    public interface IVerbindung
    {
        /// <summary>
        /// Supplies the element names and defaults that MStationAccess uses to build default access
        /// parameters.
        /// </summary>
        bool LeseInitparameterstruktur(out Parameterstruktur parameterstruktur);

        bool Initialisierung(DriverContainer initparameter, DriverContainer programmparameter);

        bool Finalisierung(DriverContainer initparameter);

        bool AktuelleMessanlagename(out string Messanlagename);
    }

    /// <summary>
    /// Counterpart of IVerbindung that also receives a connection and a time provider, both typed
    /// only as object.
    /// </summary>
    public interface IVerbindungSharedConn
    {
        bool Initialisierung(object Connection, object TimeProvider, DriverContainer initparameter, DriverContainer programmparameter);

        bool Finalisierung(object Connection, DriverContainer initparameter);
    }

    public interface IEigenschaften
    {
        bool Eigenschaftvorhanden(string Messanlagename, int Eigenschaft, out bool vorhanden);
    }

    public interface ISprachen
    {
        bool UnterstuetzteSprachen(out uint[] Sprachen);

        bool SetzeSprache(uint Sprache);
    }

    public interface IParameters
    {
        bool LeseParameterarrays(string Messanlagename, out Parameterarray[] parameterarrays);

        bool LeseParameterstruktur(string Messanlagename, string Arrayname, out Parameterstruktur parameterstruktur);

        bool LeseParameterindizes(string Arrayname, out string Parameterindizes);

        bool TesteParameter(string Messanlagename, string Arrayname, string Index, DriverContainer Parameter, out bool Testergebnis, out string FehlerParameter);

        bool LeseParameter(string Arrayname, string Index, DriverContainer parameter);

        bool SchreibeParameter(string Arrayname, string Index, DriverContainer parameter);

        bool LoescheParameter(string Arrayname, string Index);

        bool KopiereParameter(string Arrayname, string Quellindex, string Zielindizes);
    }

    public interface IZeit
    {
        bool LeseZeit(out DateTime Zeit);

        bool SetzeZeit(DateTime Zeit);
    }

    public interface IMessprojekte
    {
        bool LeseMessprojekte(out Messprojekt[] Messprojekte);

        bool SetzeMessprojekt(string Projektname, string Messpegelname, string Messprojektname);
    }

    public interface IMesswerte
    {
        /// <summary>
        /// Measured values and messages arrive through the two callbacks, not as return values.
        /// </summary>
        bool LeseMesswerte(int[] Messkanaele, DriverContainer Parameter, CallbackMesswerte CallbackMV, CallbackMeldungen CallbackMsg);
    }

    public interface IMesswertspeicher
    {
        bool LeseAnzahlMesswerte(out long AnzahlUebertragen, out long Anzahl);

        /// <summary>
        /// Stored values are handed to Callback rather than returned.
        /// </summary>
        bool LeseMesswerte(long Start, long Anzahl, CallbackMesswerte Callback);

        /// <summary>
        /// The driver obtains each value to write by calling the out-parameter callback.
        /// </summary>
        bool SchreibeMesswerte(long Anzahl, CallbackSchreibeMesswerte Callback);

        bool LoescheMesswerte(long Anzahl);
    }

    public interface IMeldungsspeicher
    {
        bool LeseAnzahlMeldungen(out long Anzahl);

        bool LeseMeldungen(long Start, long Anzahl, CallbackMeldungen Callback);

        /// <summary>
        /// The driver obtains each message to write by calling the out-parameter callback.
        /// </summary>
        bool SchreibeMeldungen(long Anzahl, CallbackSchreibeMeldungen Callback);

        bool LoescheMeldungen(long Anzahl);
    }

    public interface IMenue
    {
        bool LeseMenue(out Menue[] menue);

        bool AktionAusfuehren(int AktionID);
    }

    public interface ITransaktion
    {
        bool Transaktion(int Zustand);
    }

    public interface IFehler
    {
        bool LetzterFehler(out int FunktionID, out string Fehlertext);

        bool LoescheFehler();
    }

    public interface IInitialisierung
    {
        /// <summary>
        /// First half of the initialization handshake. The number returned here is turned into a
        /// key by DriversHelp.KeyCoding, and that key must be given to DLLInit2.
        /// </summary>
        bool DLLInit1(int ProgramID, out long No);

        /// <summary>
        /// InsertDriver adds the driver to its list only when this returns true.
        /// </summary>
        bool DLLInit2(string Treiberverzeichnis, string Treiberdatenverzeichnis, bool Debugtreiber, WartenfensterCallback wartenfensterCallback, MeldungsfensterCallback meldungsfensterCallback, long Key);
    }

    public interface ISonde
    {
        bool LeseInfos(out Sondeninfo Sondeninfo, out Kanalinfo[] Kanalinfos);

        bool LeseSteuerelemente(out Steuerelement[] Steuerelemente);

        bool SteuerelementAusfuehren(int SteuerelementID, string Data);

        /// <summary>
        /// The ref parameters carry values into and out of the driver in one call.
        /// </summary>
        bool Befehl(int Busadresse, int Befehl, ref int ParamInt1, ref int ParamInt2, ref double ParamDouble, ref string ParamStr);
    }

    public interface ISync
    {
        bool MasterSyncStart(DriverContainer InParameters, DriverContainer OutParameters);

        bool MasterSyncEnd(DriverContainer InParameters, DriverContainer OutParameters);
    }

    public interface ITunnel
    {
        bool TunnelOpen(int DataSourceNo1, int DataSourceNo2, int DataSourceNo3, int DataSourceMainType, int DataSourceSubType, bool CancelTP, int CmdLang);

        bool TunnelClose(int DataSourceNo1, int DataSourceNo2, int DataSourceNo3);

        /// <summary>
        /// recdata is passed by ref, so the driver can replace the array with one of a different
        /// length.
        /// </summary>
        bool TunnelData(byte[] senddata, ref byte[] recdata);
    }

    public interface IHelp
    {
        bool GetHelp(int ContentID, string Messanlagename, string Arrayname, string Index, string Strukturelementname, out string HelpFilename, out string HelpIdx);
    }
}
