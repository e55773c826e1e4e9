/*
 * Describes one controller with four measurement channels and tracks which of those channels are
 * requested for measuring. RequestInfo picks a hard-coded info text for the given ControllerTyp
 * and checks its fixed layout. It then creates the instance, copies out the identifier, version,
 * date and serial number, and calls FillKanalinfo once for each channel 1 to 4. Each call gives
 * Kanalinfos[Nr - 1] a category, range, scaling and units that depend on the controller type and
 * the channel's code letter. Messen runs parallel to Kanalinfos: DeleteRequests clears it,
 * SetAllValidRequests and Request set entries only for channels whose category is not mkUnbekannt,
 * and GetMaske packs it into a bit mask, so Kanalinfos must be filled before any request method
 * runs.
 */
using GALRALIX.Resources;
using SELDANOR.Drivers;
using System;

namespace GALRALIX.Logic
{
    /// <summary>
    /// Will alle Informationen zu einem Controller sammeln.
    /// </summary>
    public class ControllerInfo
    {



        #region Felder

        /// <summary>
        /// Für welchen Sondentyp werden die Anforderungen geladen?
        /// </summary>
        public ControllerTyp Controller;

        /// <summary>
        /// Welcher Name gehört dazu?
        /// </summary>
        public string Name;

        /// <summary>
        /// Die Kennung aus der Info Response.
        /// </summary>
        public string Kennung;

        /// <summary>
        /// Die Versionsnummer aus der Info Response
        /// </summary>
        public string Version;

        /// <summary>
        /// Das Datum aus der Info Response
        /// </summary>
        public string Datum;

        /// <summary>
        /// Die Seriennummer aus der Info Response
        /// </summary>
        public string Seriennummer;

        /// <summary>
        /// Die Kanalinformationen aus der Info Response
        /// </summary>
        public Kanalinfo[] Kanalinfos = new Kanalinfo[4];

        /// <summary>
        /// Enthält true, wenn das Modul den jeweiligen Messkanal messen soll.
        /// </summary>
        public bool[] Messen = new bool[4];

        /// <summary>
        /// Wird gesetzt, wenn ein Seitblickadapter SBab erkannt wurde.
        /// </summary>
        public bool Seitblickadapter;



        #endregion

        #region Konstruktoren


        /// <summary>
        ///  Erzeugt eine Instanz der Klasse.
        /// </summary>
        public ControllerInfo(ControllerTyp Controller)
        {
            // Only Controller and Name are assigned here. Kennung, Version, Datum and Seriennummer
            // stay null, and the four Kanalinfos entries stay at their array defaults until
            // RequestInfo or FillKanalinfo sets them. All four Messen flags start false, and
            // nothing in this class assigns Seitblickadapter.
            this.Controller = Controller;
            // The name comes from ControllerToName, so an enum value without a case there gets
            // DSResources.Unbekannt rather than failing.
            Name = ControllerToName(Controller);

        }




        #endregion

        #region Methoden

        /// <summary>
        /// Liefert die simulierte Information des Controllers. Dabei werden die Kanäle mit den Kennungen versehen. Wenn die Information
        /// gültig war, dann wird true zurückgegeben.
        /// </summary>
        /// <returns></returns>
        public static bool RequestInfo(ControllerTyp Controller, out ControllerInfo Info)
        {
            // Info is null whenever false is returned, so callers must test the result before
            // touching Info.
            Info = null;

            // Starts empty so that a ControllerTyp without a case below fails the length check
            // instead of being parsed.
            string Information = "";
            // Each case supplies the raw text; whatever is chosen must pass the layout check that
            // follows before anything is extracted from it.
            switch (Controller)
            {
                case ControllerTyp.AB:
                    Information = "GALRALIX   V1.00 00-00-00 A0B0.... DN10000";
                    break;

                case ControllerTyp.ABV:
                    Information = "GALRALIX   V1.00 00-00-00 A0B0V0.. DN10001";
                    break;

                case ControllerTyp.H:
                    Information = "GALRALIX   V1.00 00-00-00 H0...... DN10002";
                    break;

                case ControllerTyp.HT:
                    Information = "GALRALIX   V1.00 00-00-00 H0T0.... DN10003";
                    break;

                case ControllerTyp.HH:
                    Information = "GALRALIX   V1.00 00-00-00 H0H0.... DN10004";
                    break;

                case ControllerTyp.STmm:
                    Information = "GALRALIX   V1.00 00-00-00 S1T0.... DN10005";
                    break;

                case ControllerTyp.STcm:
                    Information = "GALRALIX   V1.00 00-00-00 S0T0.... DN10005";
                    break;

                case ControllerTyp.ABTF:
                    Information = "GALRALIX   V1.00 00-00-00 A0B0T0F0 DN10000";
                    break;

                case ControllerTyp.HTF:
                    Information = "GALRALIX   V1.00 00-00-00 H0T0F0.. DN10000";
                    break;

                case ControllerTyp.HBTF:
                    Information = "GALRALIX   V1.00 00-00-00 H0B0T0F0 DN10000";
                    break;
            }
            // The text must be exactly 36 characters with spaces at positions 4, 10, 19 and 28.
            // These spaces separate five fields: identifier 0-3, version 5-9, date 11-18, four
            // two-character channel codes 20-27 and serial number 29-35. Checking before any
            // Substring call keeps the fixed offsets below from running past the end of the
            // string.
            if (Information.Length != 36 ||  Information[4] != ' ' || Information[10] != ' ' || Information[19] != ' ' || Information[28] != ' ')
            {
                // Leaves Info null, so a failed check produces no partially filled object.
                return false;
            }
            // The instance is created only after the layout check passes; its constructor already
            // sets Controller and Name.
            Info = new ControllerInfo(Controller);
            // Fixed offsets taken straight from the layout above: four characters of identifier,
            // five of version and eight of date.
            Info.Kennung = Information.Substring(0, 4);
            Info.Version = Information.Substring(5, 5);
            Info.Datum = Information.Substring(11, 8);
            // Each channel takes a code letter followed by a version character. If characters
            // 20-27 read H0T0...., channel 1 gets 'H' and '0', channel 2 gets 'T' and '0', and
            // channels 3 and 4 get '.' and are marked unused.
            Info.FillKanalinfo(1, Information[20], Information[21]);
            Info.FillKanalinfo(2, Information[22], Information[23]);
            Info.FillKanalinfo(3, Information[24], Information[25]);
            Info.FillKanalinfo(4, Information[26], Information[27]);
            // The serial number is the last seven characters, 29 to 35, which the length check
            // guarantees exist.
            Info.Seriennummer = Information.Substring(29, 7);
            return true;
        }




        /// <summary>
        /// Gibt den passenden Namen für den Sensortyp an
        /// </summary>
        /// <param name="Controller"></param>
        /// <returns></returns>
        public static string ControllerToName(ControllerTyp Controller)
        {
            // Types that have a resource entry return localized text from DSResources. ABTF, HTF
            // and HBTF return their literal type names, and any other value falls through to
            // DSResources.Unbekannt.
            switch (Controller)
            {
                case ControllerTyp.AB:
                    return DSResources.ABSonde;
                case ControllerTyp.ABV:
                    return DSResources.ABVSondeDrehwinkelsonde;
                case ControllerTyp.H:
                    return DSResources.HSonde;
                case ControllerTyp.HT:
                    return DSResources.HSondeMitTemperatur;
                case ControllerTyp.HH:
                    return DSResources.HHSonde;
                case ControllerTyp.STmm:
                    return DSResources.HPGmmSTSonde;
                case ControllerTyp.STcm:
                    return DSResources.HPGcmSTSonde;
                case ControllerTyp.ABTF:
                    return "ABTF";
                case ControllerTyp.HTF:
                    return "HTF";
                case ControllerTyp.HBTF:
                    return "HBTF";
                default:
                    return DSResources.Unbekannt;
            }
        }


        /// <summary>
        /// Füllt ein Kanalinfo Objekt auf.
        /// </summary>
        /// <param name="Nr"></param>
        /// <param name="Kennung"></param>
        /// <param name="Version"></param>
        public void FillKanalinfo(int Nr, char Kennung, char Version)
        {
            // Nr is expected to be 1 to 4. It serves as the channel number and, at the end, as the
            // index Nr - 1 into the four-element Kanalinfos array, so any other value ends in an
            // IndexOutOfRangeException.
            Kanalinfo Info = new();

            Info.Busadresse = (int)Controller;  // Achtung: so direkt passt das nur bei nur einem Controller!!!
            Info.Kanalnr = Nr;
            // The global channel number is the controller's enum value times four plus Nr. For an
            // enum value of 2 and Nr 3 this gives 2 * 4 + 3 = 11, which is the number Request
            // later compares against. Because Nr stays within 1 to 4, channels of different enum
            // values never share a number.
            Info.Messkanal = (int)Controller * 4 + Nr;
            Info.Offset = 0;
            // These display defaults apply to every channel. The -1 for decimals stays in effect
            // for '.' slots and for unrecognised letters, because only the known-letter branches
            // below overwrite it.
            Info.AnzeigeNachkommastellen = -1;
            Info.AnzeigeOffset = 0;
            Info.AnzeigeFaktor = 1;
            Info.Orientierung = new();
            // The code letter doubles as the display name, so for an unused channel both are '.'.
            Info.Kennung = Kennung.ToString();
            Info.AnzeigeName = Kennung.ToString();

            // '.' marks an unused slot. Category mkUnbekannt keeps it out of SetAllValidRequests
            // and Request, and the range collapses to 0..0 with a neutral factor of 1.
            if (Kennung == '.')
            {
                Info.Version = "0";
                Info.Kategorie = (int)Messkategorien.mkUnbekannt; // Kanal möchte ich nicht Messen
                Info.Minimum = 0;
                Info.Maximum = 0;
                Info.Faktor = 1;
                Info.Einheit = "";
            }
            else
            {
                // For a used slot the second character becomes the channel version. Category and
                // scaling then depend on both the controller type and the letter. A letter that
                // the type does not list only gets mkUnbekannt, leaving range, factor and units at
                // whatever a new Kanalinfo holds.
                Info.Version = Version.ToString();
                // A ControllerTyp without a case here reaches the empty default, and this method
                // then assigns no Kategorie for the channel.
                switch (Controller)
                {
                    #region AB-Sonden
                    case ControllerTyp.AB:
                        switch (Kennung)
                        {
                            case 'A':
                                // Tilt channels span -1 to 1 with four decimals and Faktor 1E-4,
                                // in unit 1/10. The display uses factor 10000 and no decimals, so
                                // by arithmetic a value of 0.0123 scaled by 10000 gives 123.
                                Info.Kategorie = (int)Messkategorien.mkNeigung1;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'B':
                                // Same settings as 'A'; only the category differs, mkNeigung2
                                // instead of mkNeigung1, which lets the two tilt axes be told
                                // apart.
                                Info.Kategorie = (int)Messkategorien.mkNeigung2;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;
                    #endregion

                    #region ABV-Sonden
                    // ABV has the same two tilt channels as AB plus a rotation channel 'V'.
                    case ControllerTyp.ABV:
                        switch (Kennung)
                        {
                            case 'A':
                                Info.Kategorie = (int)Messkategorien.mkNeigung1;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'B':
                                Info.Kategorie = (int)Messkategorien.mkNeigung2;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'V':
                                // The rotation channel spans -360 to 360 with one decimal and
                                // Faktor 1E-1. Its stored unit comes from the resources, while the
                                // display unit is the plain degree sign.
                                Info.Kategorie = (int)Messkategorien.mkDrehwinkel;
                                Info.Minimum = -360;
                                Info.Maximum = 360;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 1E-1;
                                Info.Einheit = DSResources.Grad;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "°";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;
                    #endregion

                    #region H-Sonden
                    // H types have a single tilt letter 'H', set up like the AB tilt channels but
                    // with category mkNeigungH.
                    case ControllerTyp.H:
                        switch (Kennung)
                        {
                            case 'H':
                                Info.Kategorie = (int)Messkategorien.mkNeigungH;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;
                    #endregion

                    #region HT-Sonden
                    case ControllerTyp.HT:
                        switch (Kennung)
                        {
                            case 'H':
                                Info.Kategorie = (int)Messkategorien.mkNeigungH;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'T':
                                // Temperature channels are set up identically for HT, STmm, STcm,
                                // HTF and HBTF: -50 to 100 °C, one decimal and Faktor 1E-1, shown
                                // unscaled.
                                Info.Kategorie = (int)Messkategorien.mkTemperaturen;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 1E-1;
                                Info.Einheit = "°C";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "°C";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;
                    #endregion

                    #region HH-Sonden
                    case ControllerTyp.HH:
                        switch (Kennung)
                        {
                            case 'H':
                                // HH carries two 'H' channels. Only channel 1 gets mkNeigungH, and
                                // an 'H' on any other channel number gets mkNeigungH2, so the two
                                // tilts stay distinguishable by category.
                                if (Nr == 1)
                                    Info.Kategorie = (int)Messkategorien.mkNeigungH;
                                else
                                    Info.Kategorie = (int)Messkategorien.mkNeigungH2;
                                // The remaining settings match the single-H tilt regardless of
                                // which category was chosen above.
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;
                    #endregion

                    #region STmm-Sonden
                    case ControllerTyp.STmm:
                        switch (Kennung)
                        {
                            case 'S':
                                // STmm and STcm differ only in the precision of the settlement
                                // channel: three decimals with Faktor 1E-3 here, two with 1E-2 for
                                // STcm. Both span -20 to 20 in metres and display in metres
                                // unscaled.
                                Info.Kategorie = (int)Messkategorien.mkSetzungenStext;
                                Info.Minimum = -20;
                                Info.Maximum = 20;
                                Info.Nachkommastellen = 3;
                                Info.Faktor = 1E-3;
                                Info.Einheit = "m";
                                Info.AnzeigeNachkommastellen = 3;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "m";
                                break;
                            case 'T':
                                Info.Kategorie = (int)Messkategorien.mkTemperaturen;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 1E-1;
                                Info.Einheit = "°C";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "°C";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;
                    #endregion

                    #region STcm-Sonden
                    case ControllerTyp.STcm:
                        switch (Kennung)
                        {
                            case 'S':
                                Info.Kategorie = (int)Messkategorien.mkSetzungenStext;
                                Info.Minimum = -20;
                                Info.Maximum = 20;
                                Info.Nachkommastellen = 2;
                                Info.Faktor = 1E-2;
                                Info.Einheit = "m";
                                Info.AnzeigeNachkommastellen = 2;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "m";
                                break;
                            case 'T':
                                Info.Kategorie = (int)Messkategorien.mkTemperaturen;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 1E-1;
                                Info.Einheit = "°C";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "°C";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;

                    #endregion

                    #region TF bzw. BTF
                    // The ABTF tilt channels differ from the other types: Faktor 1.0 with five
                    // decimals and unit sin. The display still uses factor 10000 in 1/10, but with
                    // one decimal instead of none.
                    case ControllerTyp.ABTF:
                        switch (Kennung)
                        {
                            case 'A':
                                Info.Kategorie = (int)Messkategorien.mkNeigung1;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 5;
                                Info.Faktor = 1.0;
                                Info.Einheit = "sin";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'B':
                                Info.Kategorie = (int)Messkategorien.mkNeigung2;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 5;
                                Info.Faktor = 1.0;
                                Info.Einheit = "sin";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'T':
                                Info.Kategorie = (int)Messkategorien.mkTemperaturen;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 1.0;
                                Info.Einheit = "°C";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "°C";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;
                    // HTF keeps the H-type tilt scaling of four decimals and Faktor 1E-4, but
                    // shows one display decimal instead of none.
                    case ControllerTyp.HTF:
                        switch (Kennung)
                        {
                            case 'H':
                                Info.Kategorie = (int)Messkategorien.mkNeigungH;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'T':
                                Info.Kategorie = (int)Messkategorien.mkTemperaturen;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 1E-1;
                                Info.Einheit = "°C";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "°C";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;

                    // HBTF combines an 'H' tilt with mkNeigungH, a 'B' tilt with mkNeigung2 and a
                    // temperature channel. Both tilts use Faktor 1E-4 and one display decimal.
                    case ControllerTyp.HBTF:
                        switch (Kennung)
                        {
                            case 'H':
                                Info.Kategorie = (int)Messkategorien.mkNeigungH;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'B':
                                Info.Kategorie = (int)Messkategorien.mkNeigung2;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1E-4;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'T':
                                Info.Kategorie = (int)Messkategorien.mkTemperaturen;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 1E-1;
                                Info.Einheit = "°C";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = "°C";
                                break;
                            default:
                                Info.Kategorie = (int)Messkategorien.mkUnbekannt;
                                break;
                        }
                        break;
                    #endregion

                    // An unlisted ControllerTyp keeps only the common settings made at the top of
                    // the method.
                    default:
                        break;

                }
            }
            // Stores the result at index Nr - 1, replacing any earlier entry for that channel, so
            // calling again with the same Nr discards the previous settings.
            this.Kanalinfos[Nr - 1] = Info;
        }


        /// <summary>
        /// Löscht alle Messanforderungen.
        /// </summary>
        public void DeleteRequests()
        {
            // Clears every flag. SetAllValidRequests and Request only ever set flags to true, so
            // this is the only method here that withdraws a request.
            for (int i = 0; i < 4; i++)
            {
                Messen[i] = false;
            }
        }


        /// <summary>
        /// Markiert alle gültigen Kanäle für die Messung.
        /// </summary>
        public void SetAllValidRequests()
        {
            // Flags each channel whose category is known and leaves the others untouched, so a
            // flag set earlier stays set. Calling DeleteRequests first yields exactly the set of
            // valid channels.
            for (int i = 0; i < 4; i++)
            {
                // Reads every Kanalinfos entry, so FillKanalinfo must have filled all four slots
                // before this runs.
                if (Kanalinfos[i].Kategorie != (int)Messkategorien.mkUnbekannt)
                {
                    Messen[i] = true;
                }
            }
        }


        /// <summary>
        /// Setzt die Messanforderungen für einen Messkanal des Controller. Gibt true zurück, wenn es gültig ist
        /// und der Messkanal existiert.
        /// </summary>
        public bool Request(int Messkanal)
        {
            // Stays false if nothing matches, for example when Messkanal belongs to another
            // controller or points at a '.' slot.
            bool Antwort = false;

            // The loop does not stop at the first match, so every slot carrying this number is
            // flagged; flags of non-matching slots are left unchanged.
            for (int i = 0; i < 4; i++)
            {
                // Both conditions are required: a slot with an unknown category is never
                // requested, even when its Messkanal matches.
                if (Kanalinfos[i].Kategorie != (int)Messkategorien.mkUnbekannt 
                    && Kanalinfos[i].Messkanal == Messkanal)
                {
                    Messen[i] = true;
                    Antwort = true;
                }

            }
            return Antwort;
        }






        /// <summary>
        /// Ermittelt die Maske der Kanalanforderungen
        /// </summary>
        /// <returns></returns>
        public int GetMaske()
        {
            // Channel index i contributes bit value 2^i: Wert runs 1, 2, 4, 8 as i runs from 0 to
            // 3.
            int Maske = 0;
            int Wert = 1;
            for (int i = 0; i < 4; i++)
            {
                // With Messen = {true, false, true, false} the mask is 1 + 4 = 5; with all four
                // set it is 15, and with none set it is 0.
                if (Messen[i]) Maske += Wert;
                Wert *= 2;
            }
            // The result only reflects the Messen flags, not whether the flagged channels are
            // valid.
            return Maske;
        }





        #endregion

    }


}
