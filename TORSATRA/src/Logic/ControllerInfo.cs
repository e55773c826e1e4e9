/*
 * Describes one bus controller and its four channel slots, and tracks which of those channels
 * should be measured. After construction, FillKanalinfo is called for each channel number 1 to 4
 * with the identifier and version characters reported for it. It builds a Kanalinfo with scaling,
 * value range, units, display settings and reversal signs, chosen by controller type and
 * identifier, and stores it in Kanalinfos. DeleteRequests, SetAllValidRequests and Request then
 * set flags in Messen, the array parallel to Kanalinfos, and GetMaske packs those flags into a bit
 * mask. A channel whose category is Anzeige is never flagged by the request methods.
 */
using SELDANOR.Drivers;
using TORSATRA.Logic;
using TORSATRA.Resources;

namespace TORSATRA.Logic;

/// <summary>
/// Only the type and name are set at construction; the channel slots hold nothing meaningful until
/// FillKanalinfo has filled them.
/// </summary>
public class ControllerInfo
{
    /// <summary>
    /// Its integer value is used as the bus address of every channel and as the base of each
    /// channel's Messkanal number in FillKanalinfo.
    /// </summary>
    public ControllerTyp Controller;
    /// <summary>
    /// Set once in the constructor from the resource string for the controller type.
    /// </summary>
    public string Name;
    public string Kennung;
    public string Version;
    public string Datum;
    public string Seriennummer;
    /// <summary>
    /// FillKanalinfo sets this to true when a Video controller reports a channel with identifier
    /// 'S'; nothing in this class sets it back to false.
    /// </summary>
    public bool Seitblickadapter;


    /// <summary>
    /// Channel Nr is stored at index Nr - 1, so indices 0 to 3 hold channels 1 to 4.
    /// </summary>
    public Kanalinfo[] Kanalinfos = new Kanalinfo[4];
    /// <summary>
    /// Index i is the request flag for the channel in Kanalinfos[i] and becomes bit i of GetMaske.
    /// </summary>
    public bool[] Messen = new bool[4];


    public ControllerInfo(ControllerTyp Controller)
    {
        this.Controller = Controller;
        // The name comes from the static mapping below, so it follows the resource language in
        // effect at construction.
        Name = ControllerToName(Controller);
    }


    /// <summary>
    /// Controller types without their own case fall back to the 'unknown' resource text, including
    /// integer values outside the listed members.
    /// </summary>
    public static string ControllerToName(ControllerTyp Controller)
    {
        switch (Controller)
        {
            case ControllerTyp.Basis:
                return TORSATRAResources.ContrBasis;
            case ControllerTyp.XYVorlaeufer:
                return TORSATRAResources.ContrXYVorlaeufer;
            case ControllerTyp.Kompass:
                return TORSATRAResources.ContrKompass;
            case ControllerTyp.Streckenmesssonde:
                return TORSATRAResources.ContrStreckenmesssonde;
            case ControllerTyp.Kaliber8PktExt:
                return TORSATRAResources.Contr8PunktKaliberExtension;
            case ControllerTyp.Kaliber4Pkt:
                return TORSATRAResources.Contr4PunktKaliber;
            case ControllerTyp.Gleitdeformeter:
                return TORSATRAResources.ContrGleitdeformeter;
            case ControllerTyp.Video:
                return TORSATRAResources.ContrVideo;
            case ControllerTyp.BasisEx1:
                return TORSATRAResources.ContrBasisEx1;
            case ControllerTyp.BasisEx2:
                return TORSATRAResources.ContrBasisEx2;
            case ControllerTyp.Temperatursonde:
                return TORSATRAResources.ContrTemperatur;
            default:
                return TORSATRAResources.ContrUnbekannt;
        }
    }


    /// <summary>
    /// Builds the description of channel Nr (1 to 4) and stores it in Kanalinfos[Nr - 1], replacing
    /// any earlier entry for that slot. If a controller type does not know the identifier, the
    /// channel gets category Anzeige, which keeps it out of every request.
    /// </summary>
    public void FillKanalinfo(int Nr, char Kennung, char Version)
    {
        // K is filled as a local value and written into the array only at the end; fields that no
        // branch below assigns keep the values of default(Kanalinfo).
        Kanalinfo K = default(Kanalinfo);
        K.Busadresse = (int)Controller;
        K.Kanalnr = Nr;
        // This number combines controller and channel. For a controller whose enum value is 2 and
        // Nr 3, it is 2 * 4 + 3 = 11. Request compares against it.
        K.Messkanal = (int)Controller * 4 + Nr;
        K.Offset = 0;
        // These are common starting values that branches may override. Channels no branch
        // configures, such as unknown identifiers, keep AnzeigeNachkommastellen -1, AnzeigeFaktor
        // 1 and offsets 0.
        K.AnzeigeNachkommastellen = -1;
        K.AnzeigeOffset = 0;
        K.AnzeigeFaktor = 1;
        // Only the compass 'H' and 'V' channels replace this orientation.
        K.Orientierung = Orientierung.VertikalOderHorizontal;

        // The identifier and the display name both start as the identifier character; several
        // branches below replace AnzeigeName.
        K.Kennung = Kennung.ToString();
        K.AnzeigeName = Kennung.ToString();
        // '.' is handled before the controller switch and gives the same display-only channel for
        // every controller type: version "0", range 0 to 0, factor 1 and an empty unit.
        if (Kennung == '.')
        {
            K.Version = "0";
            K.Kategorie = Kanalkategorie.Anzeige;
            K.Minimum = 0;
            K.Maximum = 0;
            K.Faktor = 1;
            K.Einheit = "";
        }
        else
        {
            // The version character is kept as text; for the tilt channels it also selects one of
            // two scalings below.
            K.Version = Version.ToString();

            // A controller type without a case here keeps only the common values set above and
            // leaves Kategorie at its default value.
            switch (Controller)
            {
                case ControllerTyp.Basis:

                    // On Basis, A, B and H are tilt channels with identical scaling and reversal
                    // signs that differ only in category. T is temperature, and any other
                    // identifier becomes display-only.
                    switch (Kennung)
                    {
                        case 'A':
                            K.Kategorie = Kanalkategorie.NeigungA;
                            // Version '1' gives Minimum and Maximum equal to -32768 and 32767
                            // times Faktor 1e-5, with AnzeigeFaktor 100000 as the reciprocal of
                            // Faktor. Any other version character gives ±1.0 with Faktor 1e-4 and
                            // AnzeigeFaktor 10000.
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            // The sign is +1 for the horizontal 180° and 90°-left cases, and -1
                            // for HorizUmschlagAnschlussvert and the vertical 180° case.
                            K.HorizUmschlag180GradVorzeichen = +1;
                            K.HorizUmschlag90GradlinksVorzeichen = +1;
                            K.HorizUmschlagAnschlussvertVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        // Same scaling and signs as 'A', with category NeigungB.
                        case 'B':
                            K.Kategorie = Kanalkategorie.NeigungB;
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            K.HorizUmschlag180GradVorzeichen = +1;
                            K.HorizUmschlag90GradlinksVorzeichen = +1;
                            K.HorizUmschlagAnschlussvertVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        // Same scaling and signs as 'A', with category Laengsneigung.
                        case 'H':
                            K.Kategorie = Kanalkategorie.Laengsneigung;
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            K.HorizUmschlag180GradVorzeichen = +1;
                            K.HorizUmschlag90GradlinksVorzeichen = +1;
                            K.HorizUmschlagAnschlussvertVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        // Temperature from -50 to +100 °C with Faktor 0.1 and one decimal, shown
                        // unscaled; all four reversal signs are +1.
                        case 'T':
                            K.Kategorie = Kanalkategorie.Temperatur;
                            K.Minimum = -50.0;
                            K.Maximum = +100.0;
                            K.Nachkommastellen = 1;
                            K.Faktor = 0.1;
                            K.Einheit = "°C";
                            K.AnzeigeNachkommastellen = 1;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "°C";
                            K.HorizUmschlag180GradVorzeichen = 1;
                            K.HorizUmschlag90GradlinksVorzeichen = 1;
                            K.HorizUmschlagAnschlussvertVorzeichen = 1;
                            K.VertUmschlag180GradVorzeichen = 1;
                            break;
                        // Unrecognized identifiers become display-only, and range, factor and unit
                        // stay at their default(Kanalinfo) values.
                        default:
                            K.Kategorie = Kanalkategorie.Anzeige;
                            break;
                    }
                    break;

                // X and Y share all settings except category. B is displayed as "BII" with
                // category Richtung and uses the version-dependent tilt scaling.
                case ControllerTyp.XYVorlaeufer:

                    switch (Kennung)
                    {
                        case 'X':
                            K.Kategorie = Kanalkategorie.X;
                            K.Minimum = -1.0;
                            K.Maximum = +1.0;
                            K.Nachkommastellen = 4;
                            K.Faktor = 1e-5;
                            K.Einheit = "1/10";
                            K.AnzeigeNachkommastellen = 0;
                            K.AnzeigeFaktor = 10000;
                            K.AnzeigeEinheit = "1/10";
                            // X and Y set only two reversal signs: -1 for horizontal 180° and +1
                            // for 90° left. The vertical and Anschlussvert sign fields keep their
                            // defaults.
                            K.HorizUmschlag180GradVorzeichen = -1;
                            K.HorizUmschlag90GradlinksVorzeichen = +1;
                            break;
                        case 'Y':
                            K.Kategorie = Kanalkategorie.Y;
                            K.Minimum = -1.0;
                            K.Maximum = +1.0;
                            K.Nachkommastellen = 4;
                            K.Faktor = 1e-5;
                            K.Einheit = "1/10";
                            K.AnzeigeNachkommastellen = 0;
                            K.AnzeigeFaktor = 10000;
                            K.AnzeigeEinheit = "1/10";
                            K.HorizUmschlag180GradVorzeichen = -1;
                            K.HorizUmschlag90GradlinksVorzeichen = +1;
                            break;
                        case 'B':
                            // Unlike the Basis tilt channels, this one gets a display name that
                            // differs from its identifier.
                            K.AnzeigeName = "BII";
                            K.Kategorie = Kanalkategorie.Richtung;
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            // Only the two horizontal signs are set, and both are +1, the opposite
                            // of X and Y for the 180° case.
                            K.HorizUmschlag180GradVorzeichen = +1;
                            K.HorizUmschlag90GradlinksVorzeichen = +1;
                            break;
                        default:
                            K.Kategorie = Kanalkategorie.Anzeige;
                            break;
                    }
                    break;

                // Two identifiers produce the heading channel displayed as "D": 'H' with
                // horizontal orientation and 'V' with vertical orientation. They also differ in
                // the vertical 180° sign (-1 versus 1). 'R' is the inclination channel displayed
                // as "I".
                case ControllerTyp.Kompass:

                    switch (Kennung)
                    {
                        case 'H':
                            K.AnzeigeName = "D";
                            K.Kategorie = Kanalkategorie.Schwenk;
                            // Heading from 0 to 360 degrees with Faktor 0.01, stored with two
                            // decimals and shown with one, using the unit text from resources.
                            K.Minimum = 0.0;
                            K.Maximum = +360.0;
                            K.Nachkommastellen = 2;
                            K.Faktor = 0.01;
                            K.Einheit = TORSATRAResources.Grad;
                            K.Orientierung = Orientierung.Horizontal;
                            K.AnzeigeNachkommastellen = 1;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "°";
                            K.HorizUmschlagAnschlussvertVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        case 'R':
                            K.AnzeigeName = "I";
                            K.Kategorie = Kanalkategorie.Inklination;
                            // Inclination spans -90° to +90°, with the same factor and decimals as
                            // the heading channel.
                            K.Minimum = -90.0;
                            K.Maximum = +90.0;
                            K.Nachkommastellen = 2;
                            K.Faktor = 0.01;
                            K.Einheit = TORSATRAResources.Grad;
                            K.AnzeigeNachkommastellen = 1;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "°";
                            // Both reversal signs are 0 here, unlike the ±1 of the heading
                            // channels; the horizontal 180° and 90°-left signs are not set.
                            K.HorizUmschlagAnschlussvertVorzeichen = 0;
                            K.VertUmschlag180GradVorzeichen = 0;
                            break;
                        default:
                            // 'V' is tested inside default instead of as its own case, with the
                            // same effect; every other identifier becomes display-only.
                            if (Kennung == 'V')
                            {
                                K.AnzeigeName = "D";
                                K.Kategorie = Kanalkategorie.Schwenk;
                                K.Minimum = 0.0;
                                K.Maximum = +360.0;
                                K.Nachkommastellen = 2;
                                K.Faktor = 0.01;
                                K.Einheit = TORSATRAResources.Grad;
                                K.Orientierung = Orientierung.Vertikal;
                                K.AnzeigeNachkommastellen = 1;
                                K.AnzeigeFaktor = 1;
                                K.AnzeigeEinheit = "°";
                                K.HorizUmschlagAnschlussvertVorzeichen = -1;
                                K.VertUmschlag180GradVorzeichen = 1;
                                break;
                            }
                            else
                            {
                                K.Kategorie = Kanalkategorie.Anzeige;
                                break;
                            }
                    }
                    break;

                // Only 'E' is measured here: a length change within ±0.0025 m, stored with 5
                // decimals and shown in millimetres. For example, 0.00123 m times AnzeigeFaktor
                // 1000 shows as 1.23 mm.
                case ControllerTyp.Streckenmesssonde:

                    if (Kennung == 'E')
                    {
                        K.AnzeigeName = "E";
                        K.Kategorie = Kanalkategorie.Streckenaenderung;
                        K.Minimum = -0.0025;
                        K.Maximum = +0.0025;
                        K.Nachkommastellen = 5;
                        K.Faktor = 1e-5;
                        K.Einheit = "m";
                        K.AnzeigeNachkommastellen = 2;
                        K.AnzeigeFaktor = 1000;
                        K.AnzeigeEinheit = "mm";
                        K.VertUmschlag180GradVorzeichen = 0;
                    }
                    else
                    {
                        K.Kategorie = Kanalkategorie.Anzeige;
                    }
                    break;

                case ControllerTyp.Kaliber8PktExt:

                    // For 'K', the channel number picks name and category: Nr 1 to 4 become K5 to
                    // K8 here, while Kaliber4Pkt maps the same numbers to K1 to K4.
                    if (Kennung == 'K')
                    {
                        switch (Nr)
                        {
                            case 1:
                                K.AnzeigeName = "K5";
                                K.Kategorie = Kanalkategorie.Kaliber5;
                                break;
                            case 2:
                                K.AnzeigeName = "K6";
                                K.Kategorie = Kanalkategorie.Kaliber6;
                                break;
                            case 3:
                                K.AnzeigeName = "K7";
                                K.Kategorie = Kanalkategorie.Kaliber7;
                                break;
                            case 4:
                                K.AnzeigeName = "K8";
                                K.Kategorie = Kanalkategorie.Kaliber8;
                                break;
                        }

                        // The range is 0.04 to 0.075 m, shown in mm: 0.0525 m times 1000 displays
                        // as 52.50. Any Nr other than 1 to 4 would keep the name "K", but the
                        // final store throws for such Nr anyway.
                        K.Minimum = 0.04;
                        K.Maximum = 0.075;
                        K.Nachkommastellen = 5;
                        K.Faktor = 1e-5;
                        K.Einheit = "m";
                        K.AnzeigeNachkommastellen = 2;
                        K.AnzeigeFaktor = 1000;
                        K.AnzeigeEinheit = "mm";
                        K.HorizUmschlagAnschlussvertVorzeichen = 0;
                        K.VertUmschlag180GradVorzeichen = 0;
                    }
                    else
                    {
                        K.Kategorie = Kanalkategorie.Anzeige;
                    }
                    break;

                case ControllerTyp.Kaliber4Pkt:

                    // Same settings as the 8-point caliber, with channels 1 to 4 named K1 to K4.
                    if (Kennung == 'K')
                    {
                        switch (Nr)
                        {
                            case 1:
                                K.AnzeigeName = "K1";
                                K.Kategorie = Kanalkategorie.Kaliber1;
                                break;
                            case 2:
                                K.AnzeigeName = "K2";
                                K.Kategorie = Kanalkategorie.Kaliber2;
                                break;
                            case 3:
                                K.AnzeigeName = "K3";
                                K.Kategorie = Kanalkategorie.Kaliber3;
                                break;
                            case 4:
                                K.AnzeigeName = "K4";
                                K.Kategorie = Kanalkategorie.Kaliber4;
                                break;
                        }

                        K.Minimum = 0.04;
                        K.Maximum = 0.075;
                        K.Nachkommastellen = 5;
                        K.Faktor = 1e-5;
                        K.Einheit = "m";
                        K.AnzeigeNachkommastellen = 2;
                        K.AnzeigeFaktor = 1000;
                        K.AnzeigeEinheit = "mm";
                        K.HorizUmschlagAnschlussvertVorzeichen = 0;
                        K.VertUmschlag180GradVorzeichen = 0;
                    }
                    else
                    {
                        K.Kategorie = Kanalkategorie.Anzeige;
                    }
                    break;

                // A and B are tilt channels with the version-dependent scaling. They set
                // VertUmschlag180GradSchrittwVorzeichen along with VertUmschlag180GradVorzeichen,
                // both -1. L is a length difference and T is temperature, and this controller sets
                // no horizontal reversal signs.
                case ControllerTyp.Gleitdeformeter:

                    switch (Kennung)
                    {
                        case 'A':
                            K.AnzeigeName = "A";
                            K.Kategorie = Kanalkategorie.NeigungA;
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            K.VertUmschlag180GradSchrittwVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        // Same as 'A' apart from name and category NeigungB.
                        case 'B':
                            K.AnzeigeName = "B";
                            K.Kategorie = Kanalkategorie.NeigungB;
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            K.VertUmschlag180GradSchrittwVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        case 'L':
                            K.AnzeigeName = "L";
                            K.Kategorie = Kanalkategorie.Laengsdifferenz;
                            // Length difference within ±0.03 m, stored with 6 decimals (Faktor
                            // 1e-6) and shown in mm with 3 decimals: 0.012345 m displays as
                            // 12.345.
                            K.Minimum = -0.03;
                            K.Maximum = +0.03;
                            K.Nachkommastellen = 6;
                            K.Faktor = 1e-6;
                            K.Einheit = "m";
                            K.AnzeigeNachkommastellen = 3;
                            K.AnzeigeFaktor = 1000;
                            K.AnzeigeEinheit = "mm";
                            K.VertUmschlag180GradSchrittwVorzeichen = 0;
                            K.VertUmschlag180GradVorzeichen = 0;
                            break;
                        case 'T':
                            K.AnzeigeName = "T";
                            K.Kategorie = Kanalkategorie.Temperatur;
                            // This temperature spans -100 to +100 °C, wider than the -50 to +100
                            // used on Basis and BasisEx2.
                            K.Minimum = -100.0;
                            K.Maximum = +100.0;
                            K.Nachkommastellen = 1;
                            K.Faktor = 0.1;
                            K.Einheit = "°C";
                            K.AnzeigeNachkommastellen = 1;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "°C";
                            K.VertUmschlag180GradSchrittwVorzeichen = 1;
                            K.VertUmschlag180GradVorzeichen = 1;
                            break;
                        default:
                            K.Kategorie = Kanalkategorie.Anzeige;
                            break;
                    }
                    break;

                case ControllerTyp.Video:

                    // An 'S' channel is display-only with version "0", like the '.' slot, and it
                    // also sets Seitblickadapter on this controller. Any other identifier is
                    // display-only without setting the flag.
                    if (Kennung == 'S')
                    {
                        K.Version = "0";
                        K.Kategorie = Kanalkategorie.Anzeige;
                        K.Minimum = 0;
                        K.Maximum = 0;
                        K.Faktor = 1;
                        K.Einheit = "";
                        Seitblickadapter = true;
                    }
                    else
                    {
                        K.Kategorie = Kanalkategorie.Anzeige;
                    }
                    break;

                // A and B are tilt channels with the version-dependent scaling and two reversal
                // signs, both -1. E is a voltage of 0 to 2 V with Faktor 1e-3, and K is a pressure
                // of 0 to 3 bar with Faktor 0.01.
                case ControllerTyp.BasisEx1:

                    switch (Kennung)
                    {
                        case 'A':
                            K.Kategorie = Kanalkategorie.NeigungA;
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            K.HorizUmschlagAnschlussvertVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        case 'B':
                            K.Kategorie = Kanalkategorie.NeigungB;
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            K.HorizUmschlagAnschlussvertVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        // Voltage and pressure set no reversal signs, so those fields keep their
                        // defaults.
                        case 'E':
                            K.Kategorie = Kanalkategorie.SpannungBasisEx1;
                            K.Offset = 0;
                            K.Faktor = 1e-3;
                            K.Minimum = 0;
                            K.Maximum = 2.0;
                            K.Nachkommastellen = 3;
                            K.Einheit = "V";
                            K.AnzeigeNachkommastellen = 2;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "V";
                            break;
                        case 'K':
                            K.Kategorie = Kanalkategorie.DruckBasisEx1;
                            K.Offset = 0;
                            K.Faktor = 0.01;
                            K.Minimum = 0;
                            K.Maximum = 3.0;
                            K.Nachkommastellen = 2;
                            K.Einheit = "bar";
                            K.AnzeigeNachkommastellen = 2;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "bar";
                            break;
                        default:
                            K.Kategorie = Kanalkategorie.Anzeige;
                            break;
                    }
                    break;

                // Same pattern as BasisEx1 but with H (Laengsneigung) and T (temperature) instead
                // of A and B, and with voltage and pressure categories of its own.
                case ControllerTyp.BasisEx2:

                    switch (Kennung)
                    {
                        case 'H':
                            K.Kategorie = Kanalkategorie.Laengsneigung;
                            if (Version == '1')
                            {
                                K.Minimum = -0.32768;
                                K.Maximum = +0.32767;
                                K.Nachkommastellen = 5;
                                K.Faktor = 1e-5;
                                K.Einheit = "1/100";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 100000;
                                K.AnzeigeEinheit = "1/100";
                            }
                            else
                            {
                                K.Minimum = -1.0;
                                K.Maximum = +1.0;
                                K.Nachkommastellen = 4;
                                K.Faktor = 1e-4;
                                K.Einheit = "1/10";
                                K.AnzeigeNachkommastellen = 0;
                                K.AnzeigeFaktor = 10000;
                                K.AnzeigeEinheit = "1/10";
                            }
                            K.HorizUmschlagAnschlussvertVorzeichen = -1;
                            K.VertUmschlag180GradVorzeichen = -1;
                            break;
                        // Unlike the Basis temperature channel, only the Anschlussvert and
                        // vertical 180° signs are set, both to 1.
                        case 'T':
                            K.Kategorie = Kanalkategorie.Temperatur;
                            K.Minimum = -50.0;
                            K.Maximum = +100.0;
                            K.Nachkommastellen = 1;
                            K.Faktor = 0.1;
                            K.Einheit = "°C";
                            K.AnzeigeNachkommastellen = 1;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "°C";
                            K.HorizUmschlagAnschlussvertVorzeichen = 1;
                            K.VertUmschlag180GradVorzeichen = 1;
                            break;
                        case 'E':
                            K.Kategorie = Kanalkategorie.SpannungBasisEx2;
                            K.Offset = 0;
                            K.Faktor = 1e-3;
                            K.Minimum = 0;
                            K.Maximum = 2.0;
                            K.Nachkommastellen = 3;
                            K.Einheit = "V";
                            K.AnzeigeNachkommastellen = 2;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "V";
                            break;
                        case 'K':
                            K.Kategorie = Kanalkategorie.DruckBasisEx2;
                            K.Offset = 0;
                            K.Faktor = 0.01;
                            K.Minimum = 0;
                            K.Maximum = 3.0;
                            K.Nachkommastellen = 2;
                            K.Einheit = "bar";
                            K.AnzeigeNachkommastellen = 2;
                            K.AnzeigeFaktor = 1;
                            K.AnzeigeEinheit = "bar";
                            break;
                        default:
                            K.Kategorie = Kanalkategorie.Anzeige;
                            break;
                    }
                    break;

                case ControllerTyp.Temperatursonde:
                    // For 'T', channel numbers 1 to 4 become T1 to T4 with categories Kanaeampfe1
                    // to Kanaeampfe4. All of them span -50 to +100 °C with Faktor 0.01 and two
                    // decimals shown.
                    if (Kennung == 'T')
                    {
                        switch (Nr)
                        {
                            case 1:
                                K.AnzeigeName = "T1";
                                K.Kategorie = Kanalkategorie.Kanaeampfe1;
                                break;
                            case 2:
                                K.AnzeigeName = "T2";
                                K.Kategorie = Kanalkategorie.Kanaeampfe2;
                                break;
                            case 3:
                                K.AnzeigeName = "T3";
                                K.Kategorie = Kanalkategorie.Kanaeampfe3;
                                break;
                            case 4:
                                K.AnzeigeName = "T4";
                                K.Kategorie = Kanalkategorie.Kanaeampfe4;
                                break;
                        }

                        K.Minimum = -50.0;
                        K.Maximum = +100.0;
                        K.Nachkommastellen = 2;
                        K.Faktor = 0.01;
                        K.Einheit = "°C";
                        K.AnzeigeNachkommastellen = 2;
                        K.AnzeigeFaktor = 1;
                        K.AnzeigeEinheit = "°C";
                    }
                    else
                    {
                        K.Kategorie = Kanalkategorie.Anzeige;
                    }
                    break;
            }
        }

        // A Nr of 0 or above 4 throws IndexOutOfRangeException here, after the whole value has
        // been built.
        Kanalinfos[Nr - 1] = K;
    }


    /// <summary>
    /// Clears every request flag and leaves the channel descriptions in Kanalinfos as they are.
    /// </summary>
    public void DeleteRequests()
    {
        for (int i = 0; i < 4; i++)
        {
            Messen[i] = false;
        }
    }


    /// <summary>
    /// Flags each channel whose category is not Anzeige and leaves all other flags unchanged. Flags
    /// set earlier therefore stay set; call DeleteRequests first to get exactly the valid channels.
    /// </summary>
    public void SetAllValidRequests()
    {
        for (int i = 0; i < 4; i++)
        {
            if (Kanalinfos[i].Kategorie != Kanalkategorie.Anzeige)
            {
                Messen[i] = true;
            }
        }
    }

    //  False: Kanal für diese Messkanal nicht enthalten 
    public bool Request(int Messkanal)
    {
        // Every slot whose Messkanal matches and whose category is not Anzeige gets flagged. The
        // loop does not stop at the first match, and the result is true if any slot was flagged.
        // Because Messkanal includes the controller value, a number only matches channels of the
        // controller it was built for.
        bool Result = false;
        for (int i = 0; i < 4; i++)
        {
            if (Kanalinfos[i].Kategorie != Kanalkategorie.Anzeige && Kanalinfos[i].Messkanal == Messkanal)
            {
                Messen[i] = true;
                Result = true;
            }
        }

        return Result;
    }


    /// <summary>
    /// Bit i of the result mirrors Messen[i]: flags true, false, true, false give 1 + 4 = 5, and
    /// the result always lies between 0 and 15.
    /// </summary>
    public int GetMaske()
    {
        int Result = 0;
        int Bit = 1;
        for (int i = 0; i < 4; i++)
        {
            if (Messen[i])
            {
                Result += Bit;
            }
            // Bit doubles on each pass and takes the values 1, 2, 4 and 8.
            Bit *= 2;
        }

        return Result;
    }
}
