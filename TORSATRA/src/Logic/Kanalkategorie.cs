/*
 * Gives the probe controllers' channel kinds readable names for their Konstanten category codes.
 * Because these are public const fields, their values are copied into any assembly that reads them
 * when it is compiled, so a change here reaches other assemblies only after they are rebuilt.
 */
using SELDANOR.Drivers;

namespace TORSATRA.Logic;

/// <summary>
/// Channel categories (Kanalinfo.Kategorie) of the probe controllers, taken from the line-sensor
/// categories in Konstanten. Anzeige marks a slot that only shows and is never measured.
/// </summary>
public static class Kanalkategorie
{
    public const int Anzeige = Konstanten.KTUnbekannterLiniensensor;
    public const int NeigungA = Konstanten.KTA;
    public const int NeigungB = Konstanten.KTB;
    public const int Richtung = Konstanten.KTBII;
    public const int Laengsneigung = Konstanten.KTH;
    public const int Temperatur = Konstanten.KTT;
    public const int X = Konstanten.KTX;
    public const int Y = Konstanten.KTY;
    public const int Schwenk = Konstanten.KTD;
    public const int Inklination = Konstanten.KTI;
    public const int Streckenaenderung = Konstanten.KTE;
    public const int Laengsdifferenz = Konstanten.KTL;
    /// <summary>
    /// The four Kanaeampfe categories follow the KTT4Pkt_ constants ending in 0, 90, 180 and 270,
    /// in that order.
    /// </summary>
    public const int Kanaeampfe1 = Konstanten.KTT4Pkt_0;
    public const int Kanaeampfe2 = Konstanten.KTT4Pkt_90;
    public const int Kanaeampfe3 = Konstanten.KTT4Pkt_180;
    public const int Kanaeampfe4 = Konstanten.KTT4Pkt_270;
    public const int Kaliber1 = Konstanten.KTKaliber_1;
    public const int Kaliber2 = Konstanten.KTKaliber_2;
    public const int Kaliber3 = Konstanten.KTKaliber_3;
    public const int Kaliber4 = Konstanten.KTKaliber_4;
    public const int Kaliber5 = Konstanten.KTKaliber_5;
    public const int Kaliber6 = Konstanten.KTKaliber_6;
    public const int Kaliber7 = Konstanten.KTKaliber_7;
    public const int Kaliber8 = Konstanten.KTKaliber_8;
    /// <summary>
    /// DruckBasisEx and SpannungBasisEx take KTKI/KTKII and KTEI/KTEII, which are separate
    /// constants from the KTE that Streckenaenderung uses.
    /// </summary>
    public const int DruckBasisEx1 = Konstanten.KTKI;
    public const int DruckBasisEx2 = Konstanten.KTKII;
    public const int SpannungBasisEx1 = Konstanten.KTEI;
    public const int SpannungBasisEx2 = Konstanten.KTEII;
}
