/*
 * Connects probe detection, channel requests and reply decoding for one probe. Init runs
 * AnalyzeProbePrototocol, which fixes _probeProtocol once, and GetControllerTyp maps that result
 * to a ControllerTyp. The public ControllerInfo field must hold the probe's channel data before
 * Messen runs. Each Messen call resets and sets the request flags on that object, reports channels
 * it lacks, and lets RequestData decode either the ASCII reply or the V2 float reply into one
 * MesswertRec per requested channel. OpenCommunication and CloseCommunication only forward to the
 * BaseCommunication link, which Dispose releases.
 */
using GALRALIX.Resources;
using PribeVia;
using SELDANOR.Bluetooth;
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;
using System;
using System.Text;
using System.Threading.Tasks;

namespace GALRALIX.Logic
{
    /// <summary>
    /// Drives one probe over a BaseCommunication link. It detects the protocol once, then reads the
    /// requested channels and reports one MesswertRec per channel to the callback.
    /// SetBelrenexProtocol must run before Init, because detection always queries the bus through
    /// the GALRALIO V2 layer first.
    /// </summary>
    public class DSCommunication : IDisposable
    {
        /// <summary>
        /// Link used for the ASCII query; Dispose sets it to null.
        /// </summary>
        private BaseCommunication _baseCommunication;

        /// <summary>
        /// Error class for a requested Messkanal that no channel of this controller carries;
        /// errNoAnswer marks a channel whose reply failed or could not be parsed.
        /// </summary>
        public const short errMPNotAvailiable = 3301;
        public const short errNoAnswer = 3302;

        public ControllerInfo ControllerInfo;
        /// <summary>
        /// Stays Unknown until detection succeeds; RequestData and GetControllerTyp both branch on
        /// it.
        /// </summary>
        private ProbeProtocol _probeProtocol;

        /// <summary>
        /// Holds the variant last passed to GetControllerTyp.
        /// </summary>
        public Sondenvariante ProbeVariantGalralioHpgAscii;
        private ProbeVariantGalralioBelrenex _probeVariantGalralioBelrenex;
        private ProbeVariantHpgBelrenex _probeVariantHpgBelrenex;
        /// <summary>
        /// Created only by SetBelrenexProtocol and used both for detection and for V2 readings.
        /// </summary>
        private NMGDV2Communication _galralioV2Communication;

        public DSCommunication(BaseCommunication baseCommunication)
        {
            _baseCommunication = baseCommunication;
            _probeProtocol = ProbeProtocol.Unknown;
        }

        public void SetBelrenexProtocol(PribeVia.GlBusProtocole protocole, int timeOut)
        {
            _galralioV2Communication = new NMGDV2Communication(protocole, timeOut);
        }


        /// <summary>
        /// Returns s with every occurrence of ch removed, so Filter("12.34", '.') gives "1234".
        /// </summary>
        public string Filter(string s, char ch)
        {
            StringBuilder sb = new StringBuilder(10);
            for (int i = 0; i < s.Length; i++)
                if (s[i] != ch)
                    sb.Append(s[i]);
            return sb.ToString();
        }

        /// <summary>
        /// Flushes stale input, sends "Q\r", waits timeOut ms and then reads up to the next
        /// carriage return with the same timeout, so one query can take about twice timeOut. A
        /// failed send returns false with s left empty.
        /// </summary>
        private bool RequestDataGALRALIO_HPG_V1(int timeOut, out string s)
        {
            s = "";
            _baseCommunication.FlushInBuffer();
            if (!_baseCommunication.StringOut("Q\r"))
                return false;
            Task.Delay(timeOut).Wait();
            return _baseCommunication.ReadStrTo(out s,  "\r" , timeOut);
        }

        /// <summary>
        /// Reports every requested slot, with errNoAnswer for all of them when ok is false on
        /// entry. The reply is split at the letters A to D into at most five parts: part 0 is the
        /// text before 'A', and part i + 1 belongs to slot i. Once a field fails, ok stays false,
        /// so that slot and every later requested slot are reported as errNoAnswer.
        /// </summary>
        private bool EvaluateAnswerGALRALIO_HPG_V1(ControllerInfo Info, CallbackMesswerte Callback, bool ok, string s)
        {
             // Werte auswerten
             MesswertRec RecMW = new MesswertRec();

             try
             {
                 // Daten auftrennen
                 var values = s.Split(new string[] { "A", "B", "C", "D"},5,StringSplitOptions.None);

                 int count = 0;

                 string sValue = "";
                 for (int i = 0; i < 4; i++)
                  {
                      if (Info.Messen[i])
                      {
                          if (ok)
                          {
                              try
                              {
                                  // Dots are removed, the first six characters kept and spaces
                                  // removed. A field "+0.1234" becomes "+01234", which
                                  // Convert.ToInt32 reads as 1234, and Faktor 1.0E-04 turns that
                                  // into 0.1234. A field shorter than six characters after dot
                                  // removal makes Substring throw.
                                  string x = Filter(values[i + 1], '.');
                                  x = x.Substring(0, 6);
                                  sValue = Filter(x, ' ');
                              }
                              catch
                              {
                                  ok = false;
                              }
                          }
                          // Messdaten zusammenstellen
                          Kanalinfo Kanalinfo = Info.Kanalinfos[i];
                          RecMW.Messzeit = DateTime.Now;
                          RecMW.Kategorie = Kanalinfo.Kategorie;
                          RecMW.Messkanal = Kanalinfo.Messkanal;
                          RecMW.Urwertformat = MRecUrwertformat.Longint;
                          RecMW.UrwertEingangstyp = MRecConst.EINGTYP_ANAEING;
                          RecMW.Einheit = Kanalinfo.Einheit;
                          // Status is the bus address in hexadecimal, a slash and the channel
                          // number; address 26 and channel 2 give "1A/2".
                          RecMW.Status = $"{Kanalinfo.Busadresse:X}/{Kanalinfo.Kanalnr}";
                          if (ok)
                          {
                              try
                              {
                                  RecMW.Urwert = System.Convert.ToInt32(sValue);
                                  RecMW.Messwert = (RecMW.Urwert * Kanalinfo.Faktor + Kanalinfo.Offset);
                                  RecMW.Fehlerklasse = MRecConst.OK;
                              }
                              catch
                              {
                                  RecMW.Urwert = 0;
                                  RecMW.Messwert = 0;
                                  RecMW.Fehlerklasse = errNoAnswer;
                                  ok = false;
                              }
                          }
                          else
                          {
                              RecMW.Urwert = 0;
                              RecMW.Messwert = 0;
                              RecMW.Fehlerklasse = errNoAnswer;
                          }
                          Callback(RecMW, true);
                          count++;
                      }
                  }

                 return true;
             }
             catch
             {
                 return false;
             }
        }

        /// <summary>
        /// Reports the same way as the ASCII path, but with float readings. count advances only for
        /// requested slots, so the k-th requested slot takes mvalues[k]: with Messen {true, false,
        /// true, false}, slot 0 takes mvalues[0] and slot 2 takes mvalues[1]. A null or too short
        /// array throws inside the inner try, which reports errNoAnswer for that slot and every
        /// later one.
        /// </summary>
        private bool EvaluateAnswerGALRALIO_V2(ControllerInfo Info, CallbackMesswerte Callback, bool ok, float[] mvalues)
        {
            // Werte auswerten
            MesswertRec RecMW = new MesswertRec();

            try
            {
                int count = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (Info.Messen[i])
                    {
                        var Kanalinfo = Info.Kanalinfos[i];

                        RecMW.Messzeit = DateTime.Now;
                        RecMW.Kategorie = Kanalinfo.Kategorie;
                        RecMW.Messkanal = Kanalinfo.Messkanal;
                        RecMW.Urwertformat = MRecUrwertformat.Double;
                        RecMW.UrwertEingangstyp = MRecConst.EINGTYP_ANAEING;
                        RecMW.Einheit = Kanalinfo.Einheit;
                        RecMW.Status = $"{Kanalinfo.Busadresse:X}/{Kanalinfo.Kanalnr}";
                        if (ok)
                        {
                            try
                            {
                                RecMW.Urwert = (double)(mvalues[count]);
                                RecMW.Messwert = (RecMW.Urwert * Kanalinfo.Faktor + Kanalinfo.Offset);
                                RecMW.Fehlerklasse = MRecConst.OK;
                            }
                            catch
                            {
                                RecMW.Urwert = 0;
                                RecMW.Messwert = 0;
                                RecMW.Fehlerklasse = errNoAnswer;
                                ok = false;
                            }
                        }
                        else
                        {
                            RecMW.Urwert = 0;
                            RecMW.Messwert = 0;
                            RecMW.Fehlerklasse = errNoAnswer;
                        }
                        Callback(RecMW, true);
                        count++;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Probentyp und -variante anhand des Protokolls bestimmen
        /// </summary>

        private int AnalyzeProbePrototocol(out string driverName)
        {
            driverName = "";

            if (_probeProtocol == ProbeProtocol.Unknown)
            {
                byte family, version1, version2, version3;

                int k = _galralioV2Communication.GetVersion(1, out family, out version1, out version2, out version3);
                // Any GetVersion error, including no reply, is taken to mean an ASCII probe rather
                // than a failure.
                if (k != 0)
                {
                    _probeProtocol = ProbeProtocol.GALRALIO_HPG_ASCII;
                    return 0;
                }
                // Family 0x19 is handled as GALRALIO_Belrenex. The variant bits then choose between
                // vertical ABTF and horizontal HBTF or HTF.
                if (family == 0x19)
                {
                    // Returning before _probeProtocol is set keeps it Unknown when the variant
                    // cannot be read.
                    if (_galralioV2Communication.LeseSondenvariante(1, out bool horizontal, out bool horizontalB) != 0)
                        return -1;

                    _probeProtocol = ProbeProtocol.GALRALIO_Belrenex;
                    if (!horizontal)
                        _probeVariantGalralioBelrenex = ProbeVariantGalralioBelrenex.VerticalABTF;
                    else
                        _probeVariantGalralioBelrenex = horizontalB ? ProbeVariantGalralioBelrenex.HorizontalHBTF : ProbeVariantGalralioBelrenex.HorizontalHTF;
                    return 0;
                }

                switch (family)
                {
                    case 0x20:
                    case 0x26:
                        driverName = "GALRALIO-K2";
                        return 1;
                }

                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Reads the requested channels with the detected protocol and always returns true;
        /// failures appear only as error classes in the callback records. The mask test uses Info,
        /// but decoding uses the ControllerInfo field; Messen passes that same field, so the two
        /// agree on that path.
        /// </summary>
        public bool RequestData(ControllerInfo Info, CallbackMesswerte Callback)
        {
            // Bei leerer Maske sofort zurueck
            if (Info.GetMaske() == 0)
            {
                return true;
            }

            string s;
            bool ok = true;
            // Milliseconds for the ASCII query; RequestDataGALRALIO_HPG_V1 spends it twice.
            int timeOut = 350;

            switch (_probeProtocol)
            {
                case ProbeProtocol.GALRALIO_HPG_ASCII:
                {
                    ok = RequestDataGALRALIO_HPG_V1(timeOut, out s);
                    EvaluateAnswerGALRALIO_HPG_V1(ControllerInfo, Callback, ok, s);
                    break;
                }

                case ProbeProtocol.GALRALIO_Belrenex:
                {
                    // The reply is requested with the fixed channel mask 0x13, whatever GetMaske
                    // returns. A nonzero code passes ok as false, so every requested slot gets
                    // errNoAnswer.
                    int k = _galralioV2Communication.LeseMesswerte(1, 0x13, out var mvalues);
                    EvaluateAnswerGALRALIO_V2(ControllerInfo, Callback, k == 0, mvalues);
                    break;
                }

                // These protocols produce no readings and no callbacks, yet RequestData still
                // returns true.
                case ProbeProtocol.Unknown:
                case ProbeProtocol.HPG_Belrenex:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return true;
        }

        /// <summary>
        /// Stores the given variant and maps the detected protocol to a ControllerTyp. It returns
        /// AB while nothing was detected, the variant cast by its numeric value for the ASCII
        /// protocol, and ABTF, HBTF or HTF for the float variants. HPG_Belrenex always throws,
        /// because its inner switch has only a default case.
        /// </summary>
        public ControllerTyp GetControllerTyp(Sondenvariante sondenvariante_GALRALIO_HPG_v1)
        {
            ProbeVariantGalralioHpgAscii = sondenvariante_GALRALIO_HPG_v1;

            switch (_probeProtocol)
            {
                case ProbeProtocol.Unknown:
                    return ControllerTyp.AB;

                case ProbeProtocol.GALRALIO_HPG_ASCII:
                {
                    return (ControllerTyp) sondenvariante_GALRALIO_HPG_v1;
                }

                case ProbeProtocol.GALRALIO_Belrenex:
                    switch (_probeVariantGalralioBelrenex)
                    {
                        case ProbeVariantGalralioBelrenex.VerticalABTF:     return ControllerTyp.ABTF;
                        case ProbeVariantGalralioBelrenex.HorizontalHBTF:   return ControllerTyp.HBTF;
                        case ProbeVariantGalralioBelrenex.HorizontalHTF:    return ControllerTyp.HTF;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                case ProbeProtocol.HPG_Belrenex:
                    switch (_probeVariantHpgBelrenex)
                    {
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Clears all request flags, sets one flag for each entry of Messkanaele, and reports each
        /// number that no active channel carries as a record with Kategorie 0 and
        /// errMPNotAvailiable. It then reads the remaining channels. A duplicate number sets the
        /// same flag again and yields one reading.
        /// </summary>
        public bool Messen(int[] Messkanaele, CallbackMesswerte Callback)
        {
            // Alle loeschen
            ControllerInfo.DeleteRequests();
            // angeforderte Messgroessen setzen
            for (int i = 0; i < Messkanaele.Length; i++)
            {
                if (!ControllerInfo.Request(Messkanaele[i]))
                {
                    // Messkanal an RecMw liefern, dass der Messkanal an diesem MP nicht verfügbar ist
                    MesswertRec RecMW = new MesswertRec();;
                    RecMW.Messzeit = DateTime.Now;
                    RecMW.Kategorie = 0;
                    RecMW.Messkanal = Messkanaele[i];
                    RecMW.Urwertformat = MRecUrwertformat.Longint;
                    RecMW.Urwert = 0;
                    RecMW.UrwertEingangstyp = MRecConst.EINGTYP_ANAEING;
                    RecMW.Einheit = "";
                    RecMW.Fehlerklasse = errMPNotAvailiable;
                    Callback(RecMW, true);
                }
            }
            if (!RequestData(ControllerInfo, Callback))
                return false;
            return true;
        }

        /// <summary>
        /// Succeeds unless detection returns a negative code. errorMessage is always empty and
        /// driverName is discarded, so a family reported with code 1 also passes while the protocol
        /// stays Unknown.
        /// </summary>
        internal bool Init(out string errorMessage)
        {
            errorMessage = "";
            if (AnalyzeProbePrototocol(out var driverName)<0)
                return false;
            return true;
        }

        internal bool OpenCommunication(out string errorMessage)
        {
            return _baseCommunication.OpenCommunication(out errorMessage);
        }

        internal void CloseCommunication()
        {
            _baseCommunication.CloseCommunication();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// GetMethod looks up a public method named Dispose on the link's runtime type, and Invoke
        /// calls it with no arguments; a type without such a method is skipped. Setting the field
        /// to null makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _baseCommunication != null)
            {
                var mtd = _baseCommunication.GetType().GetMethod("Dispose");
                if (mtd != null)
                    mtd.Invoke(_baseCommunication, null);
                _baseCommunication = null;
            }
        }
    }
}
