/*
 * Simulates a four-channel probe controller. RequestData builds an ASCII answer of random values,
 * and the same parser used for the "Q\r" device request turns each enabled channel into a
 * MesswertRec passed to the callback. Messen is the entry point: it registers the requested
 * channels on the ControllerInfo field, reports the refused ones as not available, then runs
 * RequestData. The ControllerInfo field must be assigned before Messen is called. Opening and
 * closing the link go to the injected BaseCommunication, and GetControllerTyp maps the current
 * protocol and probe variant to a controller type.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using GALRALIX.Resources;
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;
using System.Threading;

namespace GALRALIX.Logic
{


  public class DSCommunicationSimulation
  {
    /// <summary>
    /// Error classes written into Fehlerklasse: 3301 for channels the ControllerInfo refuses to
    /// request, 3302 when a channel value cannot be obtained or parsed.
    /// </summary>
    public const short errMPNotAvailiable = 3301;
    public const short errNoAnswer = 3302;

    public ControllerInfo ControllerInfo;

    public Sondenvariante ProbeVariantGalralioHpgAscii;
    ProbeVariantGalralioBelrenex probeVariantGalralioBelrenex;
    ProbeVariantHpgBelrenex probeVariantHpgBelrenex;

    private BaseCommunication _baseCommunication;
    private ProbeProtocol _probeProtocol;

    public DSCommunicationSimulation(BaseCommunication baseCommunication)
    {
      _baseCommunication = baseCommunication;
      // The protocol starts as the HPG ASCII variant, which selects the GetControllerTyp branch.
      _probeProtocol = ProbeProtocol.GALRALIO_HPG_ASCII;
    }

    /// <summary>
    /// Returns s with every occurrence of ch removed; the capacity of 10 only sizes the builder at
    /// first. E.g. Filter("+01.234", '.') gives "+01234".
    /// </summary>
    public string Filter(string s, char ch)
    {
      StringBuilder sb = new StringBuilder(10);
      for (int i = 0; i < s.Length; i++)
      {
        if (s[i] != ch)
        {
          sb.Append(s[i]);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Clears stale input, sends "Q\r", waits timeOut ms, then reads up to the next carriage return
    /// with the same timeout. It returns false if the send fails, otherwise the read result.
    /// </summary>
    private bool RequestDataGALRALIO_HPG_V1(int timeOut, out string s)
    {
      s = "";
      _baseCommunication.FlushInBuffer();
      if (!_baseCommunication.StringOut("Q\r"))
      {
        return false;
      }

      Task.Delay(timeOut).Wait();
      return _baseCommunication.ReadStrTo(out s, "\r", timeOut);
    }

    private bool EvaluateAnswerGALRALIO_HPG_V1(ControllerInfo Info, CallbackMesswerte Callback, bool ok, string s)
    {
      MesswertRec messwertRec = new MesswertRec();

      try
      {
        // With a limit of five parts, an answer starting with 'A' yields an empty values[0], so
        // channel i is found at values[i + 1].
        string[] values = s.Split(['A', 'B', 'C', 'D'], 5);
        string sValue = "";
        for (int i = 0; i < 4; ++i)
        {
          if (Info.Messen[i])
          {
            if (ok)
            {
              try
              {
                // Only the first six characters left after dropping dots are used, a sign plus
                // five digits: "+00500SIN " becomes "+00500". A segment shorter than six
                // characters throws here.
                string s1 = this.Filter(values[i + 1], '.').Substring(0, 6);
                sValue = this.Filter(s1, ' ');
              }
              catch
              {
                // Once ok is false it stays false, so this channel and every later enabled channel
                // is reported with errNoAnswer.
                ok = false;
              }
            }

            Kanalinfo kanalinfo = Info.Kanalinfos[i];
            messwertRec.Messzeit = DateTime.Now;
            messwertRec.Kategorie = kanalinfo.Kategorie;
            messwertRec.Messkanal = kanalinfo.Messkanal;
            messwertRec.Urwertformat = MRecUrwertformat.Longint;
            messwertRec.UrwertEingangstyp = 24;
            messwertRec.Einheit = kanalinfo.Einheit;
            messwertRec.Status = string.Format("{0:X}/{1}", kanalinfo.Busadresse, kanalinfo.Kanalnr);
            if (ok)
            {
              try
              {
                messwertRec.Urwert = Convert.ToInt32(sValue);
                // Scaling back to engineering units: raw 500 with Faktor 0.1 and Offset 0 gives
                // Messwert 50.
                messwertRec.Messwert = messwertRec.Urwert * kanalinfo.Faktor + kanalinfo.Offset;
                messwertRec.Fehlerklasse = MRecConst.OK;
              }
              catch
              {
                messwertRec.Urwert = 0.0;
                messwertRec.Messwert = 0.0;
                messwertRec.Fehlerklasse = errNoAnswer;
                ok = false;
              }
            }
            else
            {
              messwertRec.Urwert = 0.0;
              messwertRec.Messwert = 0.0;
              messwertRec.Fehlerklasse = errNoAnswer;
            }

            Callback(messwertRec, true);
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
    /// Reports like the ASCII parser, but raw values arrive as doubles in mvalues, which holds only
    /// the enabled channels in order. count advances per enabled channel, so with channels 0 and 2
    /// enabled, channel 2 reads mvalues[1].
    /// </summary>
    private bool EvaluateAnswerGALRALIO_V2(ControllerInfo Info, CallbackMesswerte Callback, bool ok, float[] mvalues)
    {
      MesswertRec messwertRec = new MesswertRec();

      try
      {
        int count = 0;
        for (int i = 0; i < 4; ++i)
        {
          if (Info.Messen[i])
          {
            Kanalinfo kanalinfo = Info.Kanalinfos[i];
            messwertRec.Messzeit = DateTime.Now;
            messwertRec.Kategorie = kanalinfo.Kategorie;
            messwertRec.Messkanal = kanalinfo.Messkanal;
            messwertRec.Urwertformat = MRecUrwertformat.Double;
            messwertRec.UrwertEingangstyp = 24;
            messwertRec.Einheit = kanalinfo.Einheit;
            messwertRec.Status = string.Format("{0:X}/{1}", kanalinfo.Busadresse, kanalinfo.Kanalnr);
            if (ok)
            {
              try
              {
                messwertRec.Urwert = mvalues[count];
                messwertRec.Messwert = messwertRec.Urwert * kanalinfo.Faktor + kanalinfo.Offset;
                messwertRec.Fehlerklasse = MRecConst.OK;
              }
              catch
              {
                messwertRec.Urwert = 0.0;
                messwertRec.Messwert = 0.0;
                messwertRec.Fehlerklasse = errNoAnswer;
                ok = false;
              }
            }
            else
            {
              messwertRec.Urwert = 0.0;
              messwertRec.Messwert = 0.0;
              messwertRec.Fehlerklasse = errNoAnswer;
            }

            Callback(messwertRec, true);
            ++count;
          }
        }

        return true;
      }
      catch
      {
        return false;
      }
    }

    public bool RequestData(ControllerInfo Info, CallbackMesswerte Callback)
    {
      // With no channel enabled, nothing is reported and the call counts as success.
      if (Info.GetMaske() == 0)
      {
        return true;
      }

      bool ok = true;
      string s;

      const int TIMEOUT = 350;
      s = "";
      var r = new Random();
      for (var i = 0; i < 4; i++)
      {
        if (!Info.Messen[i])
        {
          // An empty segment keeps one segment per channel, so the parser's channel index still matches.
          s += "A ";
          continue;
        }
        // Picks a value from the middle 30% of the channel range, then undoes Offset and Faktor so
        // the parser's scaling gives it back. E.g. Minimum 0, Maximum 100, Offset 0, Faktor 0.1:
        // randomResult lies in [35, 65); 50 becomes value 500 and segment "A+00500SIN ".
        var randomRange = 0.3;
        var minimum = Info.Kanalinfos[i].Minimum;
        var range = Info.Kanalinfos[i].Maximum - minimum;
        var randomResult =
          minimum + range * (1 - randomRange) / 2 +
          r.NextDouble() * range * randomRange - Info.Kanalinfos[i].Offset;
        var value = Convert.ToInt32(randomResult / Info.Kanalinfos[i].Faktor);
        // The format always writes a sign and at least five digits; zero becomes "+00000".
        s += $"A{value:+00000;-00000}SIN ";
        // Waits 350 ms per enabled channel to mimic the device's response time.
        Thread.Sleep(TIMEOUT);
      }

      // ok is still true here, and the parser's result is ignored, so RequestData returns true
      // whenever a mask is set.
      this.EvaluateAnswerGALRALIO_HPG_V1(Info, Callback, ok, s);
      return true;
    }

    /// <summary>
    /// Stores the passed variant in ProbeVariantGalralioHpgAscii. For the HPG ASCII protocol the
    /// variant is cast straight to ControllerTyp, so both enums must share numeric values. The
    /// Belrenex branch maps three variants explicitly; other cases throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public ControllerTyp GetControllerTyp(Sondenvariante sondenvariante_GALRALIO_HPG_v1)
    {
      ProbeVariantGalralioHpgAscii = sondenvariante_GALRALIO_HPG_v1;

      switch (_probeProtocol)
      {
        case ProbeProtocol.Unknown:
          return ControllerTyp.AB;

        case ProbeProtocol.GALRALIO_HPG_ASCII:
          return (ControllerTyp)sondenvariante_GALRALIO_HPG_v1;

        case ProbeProtocol.GALRALIO_Belrenex:
          return probeVariantGalralioBelrenex switch
          {
            ProbeVariantGalralioBelrenex.VerticalABTF => ControllerTyp.ABTF,
            ProbeVariantGalralioBelrenex.HorizontalHBTF => ControllerTyp.HBTF,
            ProbeVariantGalralioBelrenex.HorizontalHTF => ControllerTyp.HTF,
            _ => throw new ArgumentOutOfRangeException()
          };

        case ProbeProtocol.HPG_Belrenex:
          throw new ArgumentOutOfRangeException();

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public bool Messen(int[] Messkanaele, CallbackMesswerte Callback)
    {
      // Clears earlier requests so only the channels in Messkanaele are measured this round.
      this.ControllerInfo.DeleteRequests();
      MesswertRec messwertRec = new MesswertRec();
      for (int index = 0; index < Messkanaele.Length; ++index)
      {
        // A channel refused by Request gets an immediate errMPNotAvailiable record with category 0
        // and no unit, and is not measured.
        if (!this.ControllerInfo.Request(Messkanaele[index]))
        {
          messwertRec.Messzeit = DateTime.Now;
          messwertRec.Kategorie = 0;
          messwertRec.Messkanal = Messkanaele[index];
          messwertRec.Urwertformat = MRecUrwertformat.Longint;
          messwertRec.Urwert = 0.0;
          messwertRec.UrwertEingangstyp = 24;
          messwertRec.Einheit = "";
          messwertRec.Fehlerklasse = errMPNotAvailiable;
          Callback(messwertRec, true);
        }
      }

      if (!this.RequestData(this.ControllerInfo, Callback))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// The simulation has nothing to set up; it always succeeds with an empty message.
    /// </summary>
    internal bool Init(out string errorMessage)
    {
      errorMessage = "";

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

    /// <summary>
    /// Dispose(bool) releases nothing here; SuppressFinalize stops a finalizer from running after
    /// an explicit Dispose.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object)this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
  }
}
