/*
 * Produces probe-controller identification replies and measurement values from fixed strings and
 * random numbers, with delays, instead of port traffic. The Sondenvariante field decides which
 * controller types answer and what their replies contain. RequestInfos queries the types in a
 * fixed order through RequestInfo, which parses each reply into a ControllerInfo kept in
 * ControllerInfos. Messen then marks the requested channels on those entries and calls RequestData
 * for each one, which formats random raw values as six-character fields and parses them back into
 * MesswertRec records for the callback. Messen works on what RequestInfos collected, so
 * RequestInfos has to run first and again after Sondenvariante changes.
 */
using System;
using System.Threading;
using SELDANOR.Drivers;
using TORSATRA.Resources;

namespace TORSATRA.Logic
{
    public class ComPortTORSATRASimulation
    {
        /// <summary>
        /// Codes written into MesswertRec.Fehlerklasse; 0 marks a valid value, 3301 a channel no
        /// controller accepted, 3302 to 3304 per-channel failures in RequestData.
        /// </summary>
        public const short errMPNotAvailiable = 3301;
        public const short errNoAnswer = 3302;
        public const short errFormat = 3303;
        public const short errAnswerTooShort = 3304;
        
        /// <summary>
        /// Not initialised, so it starts at the enum's 0 value, Basis; read on every RequestInfo
        /// call, so a change applies to the next RequestInfos run.
        /// </summary>
        public Sondenvariante Sondenvariante;
        /// <summary>
        /// Cleared and refilled by RequestInfos, then read by Messen.
        /// </summary>
        public ControllerInfos ControllerInfos = new ControllerInfos();

        public ComPortTORSATRASimulation()
        {
        }

        /// <summary>
        /// Maps the current variant to the controller types that exist on it. Ex variants use
        /// BasisEx1 and BasisEx2 in place of Basis, and Trivec has only the Gleitdeformeter. For
        /// example, BasisKal8PktKompass accepts Basis, Kaliber4Pkt, Kaliber8PktExt and Kompass. A
        /// variant without a case falls to default and rejects every type.
        /// </summary>
        private bool ControllerInSondenvariante(ControllerTyp Controller)
        {
            switch (Sondenvariante)
            {
                case Sondenvariante.Basis:
                    return Controller == ControllerTyp.Basis;
                case Sondenvariante.BasisXYohneBII:
                case Sondenvariante.BasisXYmitBII:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.XYVorlaeufer;
                case Sondenvariante.BasisKompass:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kompass;
                case Sondenvariante.BasisKal4Pkt:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kaliber4Pkt;
                case Sondenvariante.BasisKal4PktKompass:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kaliber4Pkt || 
                        Controller == ControllerTyp.Kompass;
                case Sondenvariante.BasisKal4PktVideo:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kaliber4Pkt || 
                        Controller == ControllerTyp.Video;
                case Sondenvariante.BasisKal4PktVideoSeitblick:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kaliber4Pkt || 
                        Controller == ControllerTyp.Video;
                case Sondenvariante.BasisKal8Pkt:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kaliber4Pkt || 
                        Controller == ControllerTyp.Kaliber8PktExt;
                case Sondenvariante.BasisKal8PktKompass:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kaliber4Pkt || 
                        Controller == ControllerTyp.Kaliber8PktExt || Controller == ControllerTyp.Kompass;
                case Sondenvariante.BasisKal8PktVideo:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kaliber4Pkt || 
                        Controller == ControllerTyp.Kaliber8PktExt || Controller == ControllerTyp.Video;
                case Sondenvariante.BasisKal8PktVideoSeitblick:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Kaliber4Pkt || 
                        Controller == ControllerTyp.Kaliber8PktExt || Controller == ControllerTyp.Video;
                case Sondenvariante.Trivec:
                    return Controller == ControllerTyp.Gleitdeformeter;
                case Sondenvariante.BasisStreckenmesssonde:
                case Sondenvariante.BasisStreckenmesssondemitH1_100:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Streckenmesssonde;
                case Sondenvariante.BasisVideo:
                case Sondenvariante.BasisVideoSeitblick:
                case Sondenvariante.Videofuehrungssonde:
                case Sondenvariante.VideofuehrungssondeMitSeitblickadapter:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Video;
                case Sondenvariante.BasisT4Punkt:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Temperatursonde;
                case Sondenvariante.BasisT4PunktKompass:
                    return Controller == ControllerTyp.Basis || Controller == ControllerTyp.Temperatursonde || 
                        Controller == ControllerTyp.Kompass;
                case Sondenvariante.BasisEx:
                    return Controller == ControllerTyp.BasisEx1 || Controller == ControllerTyp.BasisEx2;
                case Sondenvariante.BasisExXYVorlaeuferMitB:
                case Sondenvariante.BasisExXYVorlaeuferOhneB:
                    return Controller == ControllerTyp.BasisEx1 || Controller == ControllerTyp.BasisEx2 || 
                        Controller == ControllerTyp.XYVorlaeufer;
                case Sondenvariante.BasisExKompass:
                    return Controller == ControllerTyp.BasisEx1 || Controller == ControllerTyp.BasisEx2 || 
                        Controller == ControllerTyp.Kompass;
                case Sondenvariante.BasisExVideo:
                case Sondenvariante.BasisExVideoMitSeitblickadapter:
                case Sondenvariante.VideofuehrungssondeEx:
                case Sondenvariante.VideofuehrungssondeExMitSeitblickadapter:
                    return Controller == ControllerTyp.BasisEx1 || Controller == ControllerTyp.BasisEx2 || 
                        Controller == ControllerTyp.Video;
                case Sondenvariante.BasisExT4Punkt:
                    return Controller == ControllerTyp.BasisEx1 || Controller == ControllerTyp.BasisEx2 || 
                        Controller == ControllerTyp.Temperatursonde;
                case Sondenvariante.BasisExT4PunktKompass:
                    return Controller == ControllerTyp.BasisEx1 || Controller == ControllerTyp.BasisEx2 ||
                        Controller == ControllerTyp.Temperatursonde || Controller == ControllerTyp.Kompass;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for exactly the six variants that carry a side-view adapter; RequestInfo uses it to
        /// choose the Video reply.
        /// </summary>
        private bool SeitblickadapterInSondenvariante()
        {
            switch (Sondenvariante)
            {
                case Sondenvariante.BasisKal4PktVideoSeitblick:
                case Sondenvariante.BasisKal8PktVideoSeitblick:
                case Sondenvariante.BasisVideoSeitblick:
                case Sondenvariante.VideofuehrungssondeMitSeitblickadapter:
                case Sondenvariante.BasisExVideoMitSeitblickadapter:
                case Sondenvariante.VideofuehrungssondeExMitSeitblickadapter:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns false with Info null when the type is absent from the variant or the reply fails
        /// the layout check; otherwise fills Info from the reply. TimeOut is not read here.
        /// </summary>
        private bool RequestInfo(ControllerTyp Controller, int TimeOut, out ControllerInfo Info)
        {
            Info = null;
            string answer = "";

            // The 300 ms delay is paid for every type, including types the variant lacks, so a
            // full RequestInfos run takes several seconds.
            Thread.Sleep(300);

            // RequestInfos reads false as no reply and adds nothing.
            if (!ControllerInSondenvariante(Controller))
                return false;
            
            switch (Controller)
            {
                case ControllerTyp.Basis:
                    // Only this variant puts H1 instead of H0 in the third channel field.
                    if (Sondenvariante == Sondenvariante.BasisStreckenmesssondemitH1_100)
                        answer = "MUFU V1.00 13-01-97 A0B0H1T0 DN10000";
                    else
                        answer = "MUFU V1.00 13-01-97 A0B0H0T0 DN10000";
                    break;
                case ControllerTyp.XYVorlaeufer:
                    // Without the B field, channel fields 3 and 4 hold dots.
                    if (Sondenvariante == Sondenvariante.BasisXYohneBII)
                        answer = "MUFU V1.00 13-01-97 X0Y0.... DN10001";
                    else
                        answer = "MUFU V1.00 13-01-97 X0Y0B0.. DN10001";
                    break;
                 case ControllerTyp.Kompass:
                    answer = "MUFU V1.00 13-01-97 V0H0R0T0 DN10002";
                    break;
                case ControllerTyp.Streckenmesssonde:
                    answer = "MUFU V1.00 13-01-97 ....E0.. DN10003";
                    break;
                // Both Kaliber types give the same reply; the resulting ControllerInfo differs
                // only by the ControllerTyp passed to its constructor.
                case ControllerTyp.Kaliber8PktExt:
                    answer = "MUFU V1.00 13-01-97 K0K0K0K0 DN10008";
                    break;
                case ControllerTyp.Kaliber4Pkt:
                    answer = "MUFU V1.00 13-01-97 K0K0K0K0 DN10008";
                    break;

                case ControllerTyp.Gleitdeformeter:
                    answer = "MUFU V1.00 13-01-97 A0B0L0T0 DN10009";
                    break;

                case ControllerTyp.Video:
                    // S0 in channel field 1 appears only with a side-view adapter; otherwise all
                    // four channel fields are dots.
                    if (SeitblickadapterInSondenvariante())
                        answer = "MUFU V1.00 13-01-97 S0...... DN10007";
                    else
                        answer = "MUFU V1.00 13-01-97 ........ DN10007";
                    break;

                case ControllerTyp.BasisEx1:
                    answer = "MUFU V1.00 18-04-11 A0B0E0K0 DN10010";
                    break;
                case ControllerTyp.BasisEx2:
                    answer = "MUFU V1.00 18-04-11 H0T0E0K0 DN10010";
                    break;
                case ControllerTyp.Temperatursonde:
                    answer = "MUFU V1.00 20-04-11 T0T0T0T0 DN10011";
                    break;
            }

            //
            // Parsen der Antwort
            //
            if (answer.Length != 36 || answer[4] != ' ' || answer[10] != ' ' || answer[19] != ' ' || answer[28] != ' ')
                return false;

            // The reply has fixed columns: four-character Kennung at 0, five-character Version at
            // 5, eight characters at 11, four two-character channel fields from 20 to 27, and the
            // seven-character serial at 29. A type with no case in the switch leaves answer empty
            // and fails the length check.
            Info = new ControllerInfo(Controller);
            Info.Kennung = answer.Substring(0, 4);
            Info.Version = answer.Substring(5, 5);
            Info.Datum = answer.Substring(11, 8);

            // Each channel number 1 to 4 gets a letter and a digit; in "A0B0H0T0", channel 1 gets
            // 'A','0' and channel 3 gets 'H','0'.
            Info.FillKanalinfo(1, answer[20], answer[21]);
            Info.FillKanalinfo(2, answer[22], answer[23]);
            Info.FillKanalinfo(3, answer[24], answer[25]);
            Info.FillKanalinfo(4, answer[26], answer[27]);
            
            Info.Seriennummer = answer.Substring(29, 7);
            
            return true;
        }
        
        /// <summary>
        /// Asks every controller type once, in a fixed order, and reports progress through the
        /// callback. Returns true when at least one controller answered.
        /// </summary>
        public bool RequestInfos(SimpleWartenfensterCallback SimpleWartenfenster)
        {
            ControllerInfo Info;
            // progMax 11 counts three steps for the Basis or Ex block plus eight single types.
            // TimeOut is 1500 for the first block and XY, then 1000.
            int TimeOut = 1500, prog = 0, progMax = 11;

            // Without clearing, a second run would add every controller again.
            ControllerInfos.Clear();
            // The Ex supply is switched off before Basis is tried and on only when Basis gives no
            // reply; both calls here return true and do nothing else.
            SetExVersorgung(false);
            
            // Basis
            if (RequestInfo(ControllerTyp.Basis, TimeOut, out Info))
            {
                ControllerInfos.Add(Info);
                // Counts the Basis step and the two skipped Ex steps, so the bar shows 3 * 100 /
                // 11 = 27 percent, the same as after the Ex path.
                prog = 3;
            }
            else
            {
                prog++;

                // Basis-Ex
                SetExVersorgung(true);
                // Waits two seconds after switching on the Ex supply before the Ex controllers are
                // queried.
                Thread.Sleep(2000);
                
                if (RequestInfo(ControllerTyp.BasisEx1, TimeOut, out Info))
                    ControllerInfos.Add(Info);
                prog++;
                SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);
                
                if (RequestInfo(ControllerTyp.BasisEx2, TimeOut, out Info))
                    ControllerInfos.Add(Info);
                prog++;
            }
            
            // Integer division: a prog value of 3 gives 27 and the final 11 gives 100.
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            // XY-Vorläufer
            if (RequestInfo(ControllerTyp.XYVorlaeufer, TimeOut, out Info))
                ControllerInfos.Add(Info);
            prog++;
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            TimeOut = 1000;
            
            // Kompass
            if (RequestInfo(ControllerTyp.Kompass, TimeOut, out Info))
                ControllerInfos.Add(Info);
            prog++;
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            // Streckenmesssonde
            if (RequestInfo(ControllerTyp.Streckenmesssonde, TimeOut, out Info))
                ControllerInfos.Add(Info);
            prog++;
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            // Kaliber 8 Punkt extern
            if (RequestInfo(ControllerTyp.Kaliber8PktExt, TimeOut, out Info))
                ControllerInfos.Add(Info);
            prog++;
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            // Kaliber
            if (RequestInfo(ControllerTyp.Kaliber4Pkt, TimeOut, out Info))
                ControllerInfos.Add(Info);
            prog++;
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            // Gleitdeformeter
            if (RequestInfo(ControllerTyp.Gleitdeformeter, TimeOut, out Info))
                ControllerInfos.Add(Info);
            prog++;
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            // Videokamera
            if (RequestInfo(ControllerTyp.Video, TimeOut, out Info))
                ControllerInfos.Add(Info);
            prog++;
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            // Temperatursonde
            if (RequestInfo(ControllerTyp.Temperatursonde, TimeOut, out Info))
                ControllerInfos.Add(Info);
            prog++;
            SimpleWartenfenster(Konstanten.wfProzentSetzen, "", (prog * 100) / progMax);

            // With a variant that matches no case, every query fails and this returns false.
            return ControllerInfos.Count > 0;
        }
        
        /// <summary>
        /// Builds one six-character signed field per measured channel, then reads the fields back
        /// in the same order and passes one record per measured channel to Callback. Returns true
        /// without any callback when GetMaske returns 0.
        /// </summary>
        public bool RequestData(ControllerInfo Info, CallbackMesswerte Callback)
        {
            if (Info.GetMaske() == 0)
                return true;

            bool ok = true;
            string data = "";
            int i, d;
            MesswertRec m;

            //
            // Test-Version
            //
            System.Random rnd = new System.Random();
            // Each raw value comes from a point in the middle 10 percent of the channel range,
            // shifted by Offset and divided by Faktor. With Minimum 0, Maximum 100, Offset 0 and
            // Faktor 0.01, the value lies between 45 and 55, for example 50, which gives d = 5000
            // and the field "+05000".
            for (i = 0; i < 4; i++)
            {
                if (Info.Messen[i])
                {
                    double backoff = 0.1; // Anteil des Messbereichs um die Mitte, in dem Zufallswerte liegen
                    double minimum = Info.Kanalinfos[i].Minimum;
                    double delta = Info.Kanalinfos[i].Maximum - minimum;
                    d = Convert.ToInt32((minimum + delta * (1.0 - backoff) / 2.0 + 
                        rnd.NextDouble() * delta * backoff -
                        Info.Kanalinfos[i].Offset) / Info.Kanalinfos[i].Faktor);
                    // The two-part format puts a sign before five digits, and zero uses the first
                    // part, giving "+00000", so each field is six characters for values from
                    // -99999 to 99999.
                    data += d.ToString("+00000;-00000");
                }
            }
            // Adds a fixed 100 ms to every RequestData call.
            Thread.Sleep(100);
            
            // Parameter fürs Callback vorbereiten
            m = new MesswertRec();
            // start counts measured channels only, so fields are packed without gaps; with Messen
            // {true, false, true, false}, channel 1 reads characters 0 to 5 and channel 3 reads 6
            // to 11.
            int start = 0;
            string t = "";
            for (i = 0; i < 4; i++)
            {
                bool m_ok = true;

                if (Info.Messen[i])
                {
                    Kanalinfo k = Info.Kanalinfos[i];
                    m.Messzeit = DateTime.Now;
                    m.Kategorie = k.Kategorie;
                    m.Messkanal = k.Messkanal;
                    m.Urwertformat = MRecUrwertformat.Longint;
                    m.UrwertEingangstyp = Konstanten.etRS485TORSATRA;
                    m.Einheit = k.Einheit;
                    // Bus address in hex, then the channel number; address 26 and channel 2 give
                    // "1A/2".
                    m.Status = string.Format("{0:X}/{1}", k.Busadresse, k.Kanalnr);

                    if (ok)
                    {
                        try
                        {
                            // Substring throws when data is shorter than the field position, which
                            // then marks the channel errAnswerTooShort with zero values.
                            t = data.Substring(start * 6, 6);
                        }
                        catch
                        {
                            m.Urwert = 0;
                            m.Messwert = 0;
                            m.Fehlerklasse = errAnswerTooShort;
                            m_ok = false;
                        }
                    }

                    if (m_ok)
                    {
                        if (ok)
                        {
                            try
                            {
                                // Convert.ToInt32 accepts the leading plus sign, and the scaling
                                // reverses the generation step, so "+05000" with Faktor 0.01 and
                                // Offset 0 gives 50.
                                m.Urwert = Convert.ToInt32(t);
                                m.Messwert = m.Urwert * k.Faktor + k.Offset;
                                m.Fehlerklasse = 0;
                            }
                            catch
                            {
                                m.Urwert = 0;
                                m.Messwert = 0;
                                // A field that is not a valid integer gives zero values with
                                // errFormat.
                                m.Fehlerklasse = errFormat;
                            }
                        }
                        else
                        {
                            m.Urwert = 0;
                            m.Messwert = 0;
                            // The ok flag covers the whole reply, so when it is false every
                            // measured channel gets errNoAnswer.
                            m.Fehlerklasse = errNoAnswer;
                        }
                    }
                    // Called once per measured channel, whether or not it has an error.
                    Callback(m, true);
                    start++;
                }
            }
            return true;
        }

        /// <summary>
        /// Marks each requested channel on the controller that handles it, reports rejected
        /// channels at once, then collects values from every controller in ControllerInfos. Returns
        /// false as soon as one RequestData call fails.
        /// </summary>
        public bool Messen(int[] Messkanaele, CallbackMesswerte Callback)
        {
            // Clears earlier marks so that only the channels from this call are measured.
            ControllerInfos.DeleteRequests();

            for (int i = 0; i < Messkanaele.Length; i++)
            {
                // Angefragte Kanäle beim jeweils zuständigen Sensor vormerken
                if (!ControllerInfos.Request(Messkanaele[i]))
                {
                    // Messkanal von keinem Sensor unterstützt
                    MesswertRec m = new MesswertRec();
                    // Rejected channels get a record with Kategorie 0, an empty unit, no Messwert
                    // assignment and errMPNotAvailiable, sent before any measured value.
                    m.Messzeit = DateTime.Now;
                    m.Kategorie = 0;
                    m.Messkanal = Messkanaele[i];
                    m.Urwertformat = MRecUrwertformat.Longint;
                    m.Urwert = 0;
                    m.UrwertEingangstyp = Konstanten.etRS485TORSATRA;
                    m.Einheit = "";
                    m.Fehlerklasse = errMPNotAvailiable;
                    Callback(m, true);
                }
            }

            // Werte der verbundenen Sensoren abfragen
            for (int i = 0; i < ControllerInfos.Count; i++)
            {
                // The indexer result is cast, so any entry that is not a ControllerInfo throws
                // here.
                ControllerInfo Info = (ControllerInfo)ControllerInfos[i];
                if (!RequestData(Info, Callback))
                    return false;
            }
            
            return true;
        }

        public bool SetVideoHelligkeit(int Helligkeitindex)
        {
            // No device action; reports success.
            return true;
        }

        public bool SetVideoSeitblickadpater(Kommando Kommando)
        {
            // No device action; reports success.
            return true;
        }

        public bool SetT4Position(double Diameter)
        {
            // No device action; reports success.
            return true;
        }

        /// <summary>
        /// Converts a diameter into a control step by linear interpolation between the pairs of the
        /// two tables. Input is first clamped to 54 to 145. For example, 100 lies between 98.5 and
        /// 105.5, which map to 32 and 41, so the result is (41 - 32) / 7 * 1.5 + 32 = 33.93, which
        /// the cast truncates to 33. NaN skips the clamps and every range test, so it returns -1.
        /// </summary>
        private int GetLinearizedDiameter(double diameter)
        {
            double[] Durchmesser = new double[10] { 54.0, 63.5, 75.0, 81.0, 93.0, 98.5, 105.5, 122.0, 136.0, 145.0 };
            double[] Ansteuerung = new double[10] { 1, 6.0, 12.0, 15.0, 25.0, 32.0, 41.0, 69.0, 101.0, 126.0 };
            if (diameter < Durchmesser[0]) 
                diameter = Durchmesser[0];
            if (diameter > Durchmesser[9]) 
                diameter = Durchmesser[9];

            for (int i = 0; i < Durchmesser.Length - 1; i++)
            {
                if (diameter >= Durchmesser[i] && diameter <= Durchmesser[i + 1])
                    return (int) ((Ansteuerung[i + 1] - Ansteuerung[i]) / 
                        (Durchmesser[i + 1] - Durchmesser[i]) * (diameter - Durchmesser[i]) + Ansteuerung[i]);
            }
            return -1;
        }

        public bool SetExVersorgung(bool enabled)
        {
            // No device action; RequestInfos calls it only for ordering.
            return true;
        }

        /// <summary>
        /// Argument type of SetVideoSeitblickadpater.
        /// </summary>
        public enum Kommando { Links, Rechts, Stopp }
    }
}
