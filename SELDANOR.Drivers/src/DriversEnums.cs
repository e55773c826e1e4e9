/*
 * Shared enums used by the driver structs and interfaces. Each one starts at 0 and counts up in
 * declaration order, so reordering or inserting members changes the numbers they carry.
 */
namespace SELDANOR.Drivers
{
    // Allgemeine Enum-Typen

    public enum Orientierung                { VertikalOderHorizontal, Vertikal, Horizontal };
    /// <summary>
    /// Nine members, from Jahre = 0 to Millisekunden = 8.
    /// </summary>
    public enum Zeitaufloesung              { Jahre, Monate, Tage, Stunden, Minuten, Sekunden, Zehntelsekunden, Hundertstelsekunden, Millisekunden };
    public enum MenueModus                  { OhneVerbindung, MitVerbindung };
    public enum MenueSichtbar               { Immer, NurImDebugModus };
    public enum ParameterIndextyp           { IntegerStatisch, StringDynamisch };
    public enum Steuerelementtyp            { ComboBox, Buttonlist };
    public enum Strukturelementtyp          { String, Float, Integer, Boolean, DateTime, Time, Interval, Enum };

    /// <summary>
    /// InsertDriver accepts only Messanlage, which has the value 2 here; moving it would make every
    /// driver fail that check.
    /// </summary>
    public enum DLL_SchnittstelleID         { GLAAuswertemodul, Interbaseerweiterung, Messanlage, Sensoren, Rohdaten, Messablaufsteuerung };

    public enum MPMessprojektStatus         { msUnbekannt, msUnveraendert, msVeraendert };
    public enum MPUmschlagtyp               { usKeiner, us180Grad, usAnschlussvert, us90Gradlinks, us180GradSchrittw };
    public enum MPNullmessung               { nmBeginn, nmEnde, nmBeginnEnde };
    public enum MPDatentyp                  { Datalogger, Linienmessprogramm, LinienmessprogrammSchlitzwand, LinienmessprogrammHPG };
    /// <summary>
    /// Fourteen members, numbered 0 (mf01) to 13 (mf10u10_01u01).
    /// </summary>
    public enum MPMessfolge                 { mf01, mf01u01, mf01u10, mf10, mf10u10, mf10u01, mf0101u0101, mf0110u0110, mf1010u1010, mf1001u1001, mf01u01_01u01, mf01u01_10u10, mf10u10_10u10, mf10u10_01u01 };
}
