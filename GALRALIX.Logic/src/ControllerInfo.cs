/*
 * Describes one probe controller and its four measuring channels, and tracks which of those
 * channels a measurement should read. RequestInfo picks a fixed 36-character identification string
 * for the given ControllerTyp and checks its separators. It then cuts the string into identifier,
 * version, date, serial number and four two-character channel fields. FillKanalinfo turns each
 * channel field into a Kanalinfo with category, range, scale factor and units. Callers then clear
 * and set the per-channel Messen flags with DeleteRequests, SetAllValidRequests or Request, and
 * GetMaske packs those flags into a bit mask. Kanalinfos and Messen share the slot index, which is
 * the channel number minus one.
 */
using GALRALIX.Logic;
using GALRALIX.Resources;
using SELDANOR.Drivers;
using System;

namespace GALRALIX.Logic
{
    public class ControllerInfo
    {
        /// <summary>
        /// Probe type this object was built for; FillKanalinfo also uses its enum value as the bus
        /// address and as the base of every channel's Messkanal.
        /// </summary>
        public ControllerTyp Controller;
        /// <summary>
        /// Display text from ControllerToName, set once in the constructor.
        /// </summary>
        public string Name;
        /// <summary>
        /// First four characters of the identification string; for every entry in RequestInfo's
        /// table this is "DS" followed by two spaces.
        /// </summary>
        public string Kennung;
        /// <summary>
        /// Characters 5 to 9 of the identification string, such as "V1.00".
        /// </summary>
        public string Version;
        /// <summary>
        /// Characters 11 to 18 of the identification string.
        /// </summary>
        public string Datum;
        /// <summary>
        /// Last seven characters of the identification string.
        /// </summary>
        public string Seriennummer;
        public bool Seitblickadapter;

        /// <summary>
        /// One entry per channel slot, stored by FillKanalinfo at index Nr - 1; RequestInfo fills
        /// all four. SetAllValidRequests and Request read every slot, so the array must be filled
        /// before either is called.
        /// </summary>
        public Kanalinfo[] Kanalinfos = new Kanalinfo[4];
        /// <summary>
        /// Request flags parallel to Kanalinfos: Messen[i] true means slot i is to be measured, and
        /// GetMaske turns it into bit i.
        /// </summary>
        public bool[] Messen = new bool[4];

        /// <summary>
        /// Only sets the type and name; Kennung, Version, Datum, Seriennummer and the channel slots
        /// stay unset until RequestInfo or FillKanalinfo fills them.
        /// </summary>
        public ControllerInfo(ControllerTyp Controller)
        {
            this.Controller = Controller;
            Name = ControllerToName(Controller);
        }

        /// <summary>
        /// Builds a ControllerInfo from a fixed identification string chosen by Controller, with no
        /// bus traffic. Returns false with Info null when the type has no entry, because the string
        /// stays empty and fails the length test, or when the string breaks the layout. Otherwise
        /// returns true with all four channel slots filled.
        /// </summary>
        public static bool RequestInfo(ControllerTyp Controller, out ControllerInfo Info)
        {
            // Set first so that every false return leaves the out parameter null.
            Info = null;
            string info = "";
            switch (Controller)
            {
                case ControllerTyp.AB:
                    {
                        info = "DS   V1.00 00-00-00 A0B0.... DN10000"; break;
                    }
                case ControllerTyp.ABV:
                    {
                        info = "DS   V1.00 00-00-00 A0B0V0.. DN10001"; break; 
                    }
                case ControllerTyp.H:
                    {
                        info = "DS   V1.00 00-00-00 H0...... DN10002"; break;
                    }
                case ControllerTyp.HT:
                    {
                        info = "DS   V1.00 00-00-00 H0T0.... DN10003"; break;
                    }
                case ControllerTyp.HH:
                    {
                        info = "DS   V1.00 00-00-00 H0H0.... DN10004"; break;
                    }
                case ControllerTyp.STmm:
                    {
                        // STmm and STcm share letters and serial. Their channel 1 version
                        // characters differ, but FillKanalinfo keeps that character only as text;
                        // the Controller value alone chooses the scale.
                        info = "DS   V1.00 00-00-00 S1T0.... DN10005"; break;
                    }
                case ControllerTyp.STcm:
                    {
                        info = "DS   V1.00 00-00-00 S0T0.... DN10005"; break;
                    }
                case ControllerTyp.ABTF:
                    {
                        info = "DS   V1.00 00-00-00 A0B0T0F0 DN10000"; break;
                    }
                case ControllerTyp.HTF:
                    {
                        info = "DS   V1.00 00-00-00 H0T0F0.. DN10000"; break;
                    }
                case ControllerTyp.HBTF:
                    {
                        info = "DS   V1.00 00-00-00 H0B0T0F0 DN10000"; break;
                    }
            }
            // Layout is a 4-char identifier, space, 5-char version, space, 8-char date, space,
            // four 2-char channel fields, space and a 7-char serial, 36 characters in all; the
            // separators sit at indexes 4, 10, 19 and 28.
            if (info.Length != 36)
                return false;
            if (info[4] != ' ' || info[10] != ' ' || info[19] != ' ' || info[28] != ' ')
                return false;
            Info = new ControllerInfo(Controller);
            Info.Kennung = info.Substring(0, 4);
            Info.Version = info.Substring(5, 5);
            Info.Datum = info.Substring(11, 8);
            // Each channel field is a letter followed by a version character. For "A0B0...."
            // channel 1 gets ('A','0'), channel 2 gets ('B','0'), and channels 3 and 4 get
            // ('.','.'), which FillKanalinfo marks as switched off.
            Info.FillKanalinfo(1, info[20], info[21]);
            Info.FillKanalinfo(2, info[22], info[23]);
            Info.FillKanalinfo(3, info[24], info[25]);
            Info.FillKanalinfo(4, info[26], info[27]);
            // Substring(29, 7) reads exactly to the end of the string, which the length check
            // above guarantees.
            Info.Seriennummer = info.Substring(29, 7);
            return true;
        }

        /// <summary>
        /// Maps a type to display text: a resource string for the older types, a literal for ABTF,
        /// HTF and HBTF, and DSResources.Unbekannt for any other value.
        /// </summary>
        public static string ControllerToName(ControllerTyp Controller)
        {
            switch (Controller)
            {
                case ControllerTyp.AB: return DSResources.ABSonde;
                case ControllerTyp.ABV: return DSResources.ABVSondeDrehwinkelsonde;
                case ControllerTyp.H: return DSResources.HSonde;
                case ControllerTyp.HT: return DSResources.HSondeMitTemperatur;
                case ControllerTyp.HH: return DSResources.HHSonde;
                case ControllerTyp.STmm: return DSResources.HPGmmSTSonde;
                case ControllerTyp.STcm: return DSResources.HPGcmSTSonde;
                case ControllerTyp.ABTF: return "ABTF";
                case ControllerTyp.HTF: return "HTF";
                case ControllerTyp.HBTF: return "HBTF";
                default: return DSResources.Unbekannt;
            }
        }

        /// <summary>
        /// Builds the Kanalinfo for channel Nr (1 to 4; any other value falls outside Kanalinfos)
        /// from its letter Kennung and its version character, and stores it in slot Nr - 1,
        /// replacing the previous entry. The meaning of the letter depends on the controller type:
        /// a letter the type does not list gets KAT_AUS, and '.' means the channel is not fitted.
        /// </summary>
        public void FillKanalinfo(int Nr, char Kennung, char Version)
        {
            Kanalinfo Info = new Kanalinfo();
            // Bus address and Messkanal both derive from the controller's enum value. If that
            // value were 5, channel 3 would get Messkanal 5 * 4 + 3 = 23, and channels 1 to 4
            // would get 21 to 24, so no two channels of any two types share a number.
            Info.Busadresse = (int)(Controller);
            Info.Kanalnr = Nr;
            Info.Messkanal = ((int)Controller) * 4 + Nr;
            Info.Offset = 0;
            // A starting value of -1 for display decimals; the cases below replace it for
            // recognised letters.
            Info.AnzeigeNachkommastellen = -1;
            Info.AnzeigeOffset = 0;
            Info.AnzeigeFaktor = 1;
            Info.Orientierung = Orientierung.VertikalOderHorizontal;
            Info.Kennung = Kennung.ToString();
            Info.AnzeigeName = Kennung.ToString();
            // '.' marks an unused channel: category KAT_AUS with a zero range, so
            // SetAllValidRequests and Request skip it.
            if (Kennung == '.')
            {
                Info.Version = "0";
                Info.Kategorie = MRecConst.KAT_AUS;
                Info.Minimum = 0;
                Info.Maximum = 0;
                Info.Faktor = 1;
                Info.Einheit = "";
            }
            else
            {
                // Each case sets category, value range, decimals and Faktor, which DSCommunication
                // applies as Messwert = Urwert * Faktor + Offset. It also sets the display
                // decimals, display factor and units. A letter the type does not list only gets
                // KAT_AUS and keeps the defaults set above.
                Info.Version = Version.ToString();
                switch (Controller)
                {
                    case ControllerTyp.AB:
                        switch (Kennung)
                        {
                            // Inclination channels of the integer types: a raw count of 1234
                            // becomes 1234 * 1.0E-04 = 0.1234, within the range -1 to 1.
                            // AnzeigeFaktor 10000 with no display decimals brings it back to 1234
                            // for display.
                            case 'A': Info.Kategorie = MRecConst.KAT_DS_A;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1.0E-04;
                                Info.Einheit = "1/10"; 
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10"; 
                               break;
                            case 'B': Info.Kategorie = MRecConst.KAT_DS_B;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1.0E-04;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            default: Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;
                    case ControllerTyp.ABV:
                        switch (Kennung)
                        {
                            case 'A':    Info.Kategorie = MRecConst.KAT_DS_A;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1.0E-04;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'B':    Info.Kategorie = MRecConst.KAT_DS_B;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1.0E-04;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            // Rotation channel: raw counts are tenths, so 1234 becomes 123.4 in
                            // DSResources.Grad, within -360 to 360.
                            case 'V':    Info.Kategorie = MRecConst.KAT_DSV_V;
                                Info.Minimum = -360;
                                Info.Maximum = 360;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 0.1;
                                Info.Einheit = DSResources.Grad;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = DSUnits.Grad;
                                break;
                            default:    Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;
                    case ControllerTyp.H:
                        switch (Kennung)
                        {
                            case 'H':    Info.Kategorie = MRecConst.KAT_DS_H;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1.0E-04;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            default:    Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;
                    case ControllerTyp.HT:
                        switch (Kennung)
                        {
                            case 'H':    Info.Kategorie = MRecConst.KAT_DS_H;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1.0E-04;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            // Temperature in tenths: a raw 235 becomes 23.5 degrees Celsius,
                            // within -50 to 100.
                            case 'T':    Info.Kategorie = MRecConst.KAT_DS_T;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 0.1;
                                Info.Einheit = ""+DSUnits.Grad_Celsius;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = DSUnits.Grad_Celsius;
                                break;
                            default:    Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;
                    case ControllerTyp.HH:
                        switch (Kennung)
                        {
                            // Only channel 1 gets KAT_DS_H. Any other H channel, such as channel 2
                            // in "H0H0....", gets KAT_DS_H_2, so the two gradients are kept apart.
                            case 'H':    if (Nr == 1) Info.Kategorie = MRecConst.KAT_DS_H;    // Gradient System 1 Richtung Norden
                                        else        Info.Kategorie = MRecConst.KAT_DS_H_2;  // Gradient System 1 Richtung Osten
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 1.0E-04;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 0;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            default:    Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;

                    case ControllerTyp.STmm:
                        switch (Kennung)
                        {
                            // STmm and STcm differ only in scale. The same raw 1234 is 1.234 m
                            // here (Faktor 0.001, three decimals) but 12.34 m for STcm (Faktor
                            // 0.01, two decimals). Both are limited to -20 to 20.
                            case 'S':    Info.Kategorie = MRecConst.KAT_DSbII_S;
                                Info.Minimum = -20;
                                Info.Maximum = +20;
                                Info.Nachkommastellen = 3;
                                Info.Faktor = 0.001;
                                Info.Einheit = ""+DSUnits.Meter;
                                Info.AnzeigeNachkommastellen = 3;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = ""+DSUnits.Meter;
                                break;
                            case 'T':    Info.Kategorie = MRecConst.KAT_DS_T;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 0.1;
                                Info.Einheit = "" + DSUnits.Grad_Celsius;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = DSUnits.Grad_Celsius;
                                break;
                            default:    Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;

                    case ControllerTyp.STcm:
                        switch (Kennung)
                        {
                            case 'S':    Info.Kategorie = MRecConst.KAT_DSbII_S;
                                Info.Minimum = -20;
                                Info.Maximum = +20;
                                Info.Nachkommastellen = 2;
                                Info.Faktor = 0.01;
                                Info.Einheit = ""+DSUnits.Meter;
                                Info.AnzeigeNachkommastellen = 2;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = ""+DSUnits.Meter;
                                break;
                            case 'T':    Info.Kategorie = MRecConst.KAT_DS_T;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 0.1;
                                Info.Einheit = "" + DSUnits.Grad_Celsius;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = DSUnits.Grad_Celsius;
                                break;
                            default:    Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;

                    //Belrenex
                    case ControllerTyp.ABTF:
                        switch (Kennung)
                        {
                            // Belrenex types receive floats from the V2 protocol. Faktor 1 takes
                            // the value as it is in sin units, and AnzeigeFaktor 10000 shows
                            // 0.00123 as 12.3.
                            case 'A':    Info.Kategorie = MRecConst.KAT_DS_A;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 5;
                                Info.Faktor = 1;
                                Info.Einheit = DSUnits.Sin;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'B':    Info.Kategorie = MRecConst.KAT_DS_B;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 5;
                                Info.Faktor = 1;
                                Info.Einheit = DSUnits.Sin;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            // Faktor 1 takes the float temperature reading unchanged, unlike the
                            // 0.1 used by the integer types.
                            case 'T':    Info.Kategorie = MRecConst.KAT_DS_T;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 1;
                                Info.Einheit = DSUnits.Grad_Celsius;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = DSUnits.Grad_Celsius;
                                break;
                            default: Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;
                    case ControllerTyp.HTF:
                        switch (Kennung)
                        {
                            // For HTF and HBTF, H and B show one decimal after AnzeigeFaktor
                            // 10000, while the AB types show none.
                            case 'H':    Info.Kategorie = MRecConst.KAT_DS_H;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 0.0001;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'T':    Info.Kategorie = MRecConst.KAT_DS_T;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 0.1;
                                Info.Einheit = DSUnits.Grad_Celsius;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = DSUnits.Grad_Celsius;
                                break;
                            default: Info.Kategorie = MRecConst.KAT_AUS; break;
                        }
                        break;
                    case ControllerTyp.HBTF:
                        switch (Kennung)
                        {
                            case 'H':
                                Info.Kategorie = MRecConst.KAT_DS_H;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 0.0001;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'B':
                                Info.Kategorie = MRecConst.KAT_DS_B;
                                Info.Minimum = -1;
                                Info.Maximum = 1;
                                Info.Nachkommastellen = 4;
                                Info.Faktor = 0.0001;
                                Info.Einheit = "1/10";
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 10000;
                                Info.AnzeigeEinheit = "1/10";
                                break;
                            case 'T':
                                Info.Kategorie = MRecConst.KAT_DS_T;
                                Info.Minimum = -50;
                                Info.Maximum = 100;
                                Info.Nachkommastellen = 1;
                                Info.Faktor = 0.1;
                                Info.Einheit = DSUnits.Grad_Celsius;
                                Info.AnzeigeNachkommastellen = 1;
                                Info.AnzeigeFaktor = 1;
                                Info.AnzeigeEinheit = DSUnits.Grad_Celsius;
                                break;
                            default:
                                Info.Kategorie = MRecConst.KAT_AUS;
                                break;
                        }
                        break;
                }

            }
            // Slot index is Nr - 1, so channel 1 is stored in Kanalinfos[0].
            Kanalinfos[Nr - 1] = Info;
        }

        /// <summary>
        /// Clears every request flag; DSCommunication.Messen calls this before it sets the channels
        /// of a new measurement.
        /// </summary>
        public void DeleteRequests()
        {
            for (int i = 0; i < 4; i++)
                Messen[i] = false;
        }

        /// <summary>
        /// Marks every channel whose category is not KAT_AUS. Flags that are already set stay set,
        /// so call DeleteRequests first to get an exact set.
        /// </summary>
        public void SetAllValidRequests()
        {
            for (int i = 0; i < 4; i++)
                if (Kanalinfos[i].Kategorie != MRecConst.KAT_AUS)
                    Messen[i] = true;
        }

        /// <summary>
        /// Flags each active slot whose Messkanal equals the argument and returns whether any slot
        /// matched. Messkanal is unique within a controller, so at most one slot matches. An
        /// unknown number or a switched-off channel returns false and changes nothing, and asking
        /// twice for the same channel has no further effect.
        /// </summary>
        public bool Request(int Messkanal)
        {
            bool ok = false;
            for (int i = 0; i < 4; i++)
                if (Kanalinfos[i].Kategorie != MRecConst.KAT_AUS &&
                          Kanalinfos[i].Messkanal == Messkanal)
                {
                    Messen[i] = true;
                    ok = true;
                }
            return ok;
        }

        /// <summary>
        /// Packs the flags into bits, with slot i as bit i: flags {true, false, true, false} give 1
        /// + 4 = 5. No flags give 0, which DSCommunication.RequestData treats as nothing to read.
        /// </summary>
        public int GetMaske()
        {
            int Maske = 0;
            int Bit = 1;
            for (int i = 0; i < 4; i++)
            {
                if (Messen[i]) Maske += Bit;
                Bit *= 2;
            }
            return Maske;
        }
    }
}
