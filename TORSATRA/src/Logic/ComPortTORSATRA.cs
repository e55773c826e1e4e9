/*
 * Talks to TORSATRA controllers over a serial port with ASCII commands made of "#", a hex bus
 * address, a payload and a carriage return, and reads replies up to the next carriage return.
 * RequestInfos probes the known addresses and keeps each controller that gives a valid reply in
 * ControllerInfos. Messen then registers the wanted channels there and calls RequestData for each
 * listed controller, which parses the reply into measurement records handed to a callback. Because
 * Messen only queries controllers already in that list, RequestInfos must run first.
 */
using System;
using System.Threading;
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;

namespace TORSATRA.Logic
{
    /// <summary>
    /// ComPortTORSATRA aggregates information from all found TORSATRA Boxes in Ports
    /// </summary>
    public class ComPortTORSATRA : SerialComPort
    {
        public enum Kommando
        {
            Links = 0,
            Rechts = 1,
            Stopp = 2,
        }

        /// <summary>
        /// Error codes written into MesswertRec.Fehlerklasse when a channel cannot be reached,
        /// gives no answer, or returns a field that is malformed or missing.
        /// </summary>
        public const Int16 errMPNotAvailiable = 3301;
        public const Int16 errNoAnswer = 3302;
        public const Int16 errFormat = 3303;
        public const Int16 errAnswerTooShort = 3304;

        /// <summary>
        /// Filled by RequestInfos and walked by Messen; it is cleared at the start of each
        /// RequestInfos call.
        /// </summary>
        public ControllerInfos ControllerInfos = new ControllerInfos();
        private bool RequestInfo(ControllerTyp Controller, int TimeOut, out ControllerInfo Info)
		{
			Info = null;
			string s = "";
            // The query is "#", the controller address in hex and "?", so Kompass (2) sends
            // "#2?\r" and Video (0x0F) sends "#F?\r".
            if (StringOut("#" + ((int)Controller).ToString("X") + "?\r") == false) return false;
            if (ReadStrTo(out s, "\r", TimeOut) == false) return false;
            // A valid reply is exactly 36 characters with separating spaces at 4, 10, 19 and 28;
            // any other shape counts as no controller, and Info stays null.
            if (s.Length != 36) return false;
            if (s[4] != ' ') return false;
            if (s[10] != ' ') return false;
            if (s[19] != ' ') return false;
            if (s[28] != ' ') return false;
            Info = new ControllerInfo(Controller);
            Info.Kennung = s.Substring(0, 4);
            Info.Version = s.Substring(5, 5);
            Info.Datum = s.Substring(11, 8);
            // Characters 20 to 27 hold four two-character pairs, one for each of channels 1 to 4.
            Info.FillKanalinfo(1, s[20], s[21]);	
            Info.FillKanalinfo(2, s[22], s[23]);	
            Info.FillKanalinfo(3, s[24], s[25]);	
            Info.FillKanalinfo(4, s[26], s[27]);	
            Info.Seriennummer = s.Substring(29,7);
	        return true;
		}

		/// <summary>
		/// Get infos of all Controllers connected to this port
		/// </summary>
		/// <param name="SimpleWartenfenster">Callback, which refreshes exernal UI</param>
		/// <returns>true if at least one controller answered</returns>
        public bool RequestInfos(SimpleWartenfensterCallback SimpleWartenfenster)
        {
			ControllerInfos.Clear();
			// The external supply starts switched off, so the base controller at address 0 is
			// tried without it.
			SetExVersorgung(false);
            ControllerInfo Info;
			int TimeOut = 1500;
			int Schritt = 0;
			// The base phase always ends at step 3, whichever branch runs, and eight more probes
			// follow, so the last progress call reports 11*100/11 = 100.
			int Schritte = 3 + 8;
			bool B1 = RequestInfo(ControllerTyp.Basis,		TimeOut, out Info);Schritt++;
			if (B1 == true) 
			{
				ControllerInfos.Add(Info);
				// If the base controller answers, the two external-base probes are skipped and
				// their steps are counted as done; for example, 3*100/11 gives 27 percent.
				Schritt = 3;
			}
			else
			{
				SetExVersorgung(true);
				// The external supply stays on after this branch; the 2 s pause comes before the
				// first probe that needs it.
				Thread.Sleep(2000);
				bool B2 = RequestInfo(ControllerTyp.BasisEx1,	TimeOut, out Info);Schritt++;if  (B2 == true) ControllerInfos.Add(Info);
				SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
				bool B3 = RequestInfo(ControllerTyp.BasisEx2,	TimeOut, out Info);Schritt++;if  (B3 == true) ControllerInfos.Add(Info);
			}
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			bool B4 = RequestInfo(ControllerTyp.XYVorlaeufer,		TimeOut, out Info);Schritt++;if  (B4 == true) ControllerInfos.Add(Info);
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			// The remaining probes wait 1000 ms for a reply instead of 1500 ms.
			TimeOut = 1000;
			bool B5 = RequestInfo(ControllerTyp.Kompass,			TimeOut, out Info);Schritt++;if  (B5 == true) ControllerInfos.Add(Info);
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			bool B6 = RequestInfo(ControllerTyp.Streckenmesssonde,	TimeOut, out Info);Schritt++;if  (B6 == true) ControllerInfos.Add(Info);
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			bool B7 = RequestInfo(ControllerTyp.Kaliber8PktExt,	TimeOut, out Info);Schritt++;if  (B7 == true) ControllerInfos.Add(Info);
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			bool B8 = RequestInfo(ControllerTyp.Kaliber4Pkt,		TimeOut, out Info);Schritt++;if  (B8 == true) ControllerInfos.Add(Info);
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			bool B9 = RequestInfo(ControllerTyp.Gleitdeformeter,	TimeOut, out Info);Schritt++;if  (B9 == true) ControllerInfos.Add(Info);
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			bool B15 = RequestInfo(ControllerTyp.Video, TimeOut, out Info); Schritt++; if (B15 == true) ControllerInfos.Add(Info);
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			bool B16 = RequestInfo(ControllerTyp.Temperatursonde, TimeOut, out Info); Schritt++; if (B16 == true) ControllerInfos.Add(Info);
			SimpleWartenfenster(Konstanten.wfProzentSetzen, "", Schritt * 100 / Schritte);
			return (ControllerInfos.Count > 0);
		}

        /// <summary>
        /// Get values of all allowed Channels of the given controller
        /// </summary>
        /// <param name="Callback"></param>
        /// <returns>Okay</returns>
        public bool RequestData(ControllerInfo Info, CallbackMesswerte Callback)
        {
            int Maske = Info.GetMaske();
            // A zero mask means no channel of this controller is wanted, so nothing is sent and
            // the call counts as a success.
            if (Maske == 0) return true;
			bool Okay = true;

			// Any leftover input is discarded so that it cannot be parsed as the reply to this
			// request.
			FlushInBuffer();
			int TimeOut = 3000;

            if (StringOut("#" + ((int)Info.Controller).ToString("X") + Maske.ToString("X") + "\r") == false) return false;
			// The outcome of the read is kept rather than returned, so a silent controller still
			// yields one errNoAnswer record for each wanted channel.
			Okay = ReadStrTo(out string s, "\r", TimeOut);

            MesswertRec MR1;
            MR1 = new MesswertRec();

			bool Verwandeln;
			string Teilchen = "";
			int Position = 0;
			// Position counts only measured channels, so each measured channel takes the next
			// 6-character field. With Messen = {true,false,true,false}, channel 1 reads characters
			// 0 to 5 and channel 3 reads characters 6 to 11.
			for (int i = 0; i < 4; i++)
			{
				Verwandeln = true;
				if (Info.Messen[i] == true)
				{
                    Kanalinfo KI = Info.Kanalinfos[i];
                    MR1.Messzeit    = DateTime.Now;
                    MR1.Kategorie   = KI.Kategorie;
                    MR1.Messkanal   = KI.Messkanal;
                    MR1.Urwertformat   = 0;
                    MR1.UrwertEingangstyp = Konstanten.etRS485TORSATRA;
                    MR1.Einheit        = KI.Einheit;
					MR1.Status = string.Format("{0:X}/{1}", KI.Busadresse, KI.Kanalnr);
					if (Okay == true)
					{
						try
						{
							Teilchen = s.Substring(Position * 6, 6);
						}
						catch
						{
							MR1.Urwert = 0;
							MR1.Messwert = 0;
							MR1.Fehlerklasse = errAnswerTooShort;
							Verwandeln = false;
						}
					}
					if (Verwandeln == true)
					{
						if (Okay == true)
						{
							try
							{
								MR1.Urwert = Convert.ToInt32(Teilchen);
								// For example, Urwert 1234 with Faktor 0.01 and Offset -5 gives a
								// Messwert of 7.34.
								MR1.Messwert = MR1.Urwert * KI.Faktor + KI.Offset;
								MR1.Fehlerklasse = 0;
							}
							catch
							{
								MR1.Urwert = 0;
								MR1.Messwert = 0;
								MR1.Fehlerklasse = errFormat;
							}
						}
						else
						{
							MR1.Urwert = 0;
							MR1.Messwert = 0;
							MR1.Fehlerklasse = errNoAnswer;
						}
					}
                    Callback(MR1, true);
					Position++;
				}
			}
			// Returns false only when sending fails; reply errors are reported per channel through
			// Fehlerklasse instead.
			return true;
        }

        /// <summary>
        /// Capture given channels and pass result to callback
        /// </summary>
        /// <param name="Messkanaele"></param>
        /// <param name="Callback"></param>
        /// <returns></returns>
        public bool Messen(int[] Messkanaele, CallbackMesswerte Callback)
        {
            ControllerInfos.DeleteRequests();
            for (int Start = 0; Start < Messkanaele.Length; Start++)
			{
				
				// Each requested channel that Request rejects is reported at once as an
				// errMPNotAvailiable record with Kategorie 0.
				if (ControllerInfos.Request(Messkanaele[Start]) == false) // ich will einen Messkanal, der nicht erreichbar ist
				{
                    MesswertRec MR1;
                    MR1 = new MesswertRec();
                    MR1.Messzeit = DateTime.Now;
                    MR1.Kategorie = 0;
                    MR1.Messkanal = Messkanaele[Start];
                    MR1.Urwertformat = 0;
                    MR1.Urwert = 0;
                    MR1.UrwertEingangstyp = Konstanten.etRS485TORSATRA;
                    MR1.Einheit = "";
                    MR1.Fehlerklasse = errMPNotAvailiable;
                    Callback(MR1, true);
				}
			}
			for (int i = 0; i < ControllerInfos.Count; i++)
			{
                ControllerInfo Info = (ControllerInfo)ControllerInfos[i];
				bool Okay = RequestData(Info, Callback);
				// The first controller whose command cannot be sent stops the loop, so later
				// controllers get no request.
				if (Okay == false) return false;
			}
			return true;
		}

		public bool SetVideoHelligkeit(int Helligkeitindex)
		{
			// Sends the brightness index as hex after address F without waiting for a reply; index
			// 10 becomes "#FA\r".
			if (StringOut("#" + ((int)ControllerTyp.Video).ToString("X") + Helligkeitindex.ToString("X") + "\r") == false) return false;
			return true;
		}

		/// <summary>
		/// Controls the fixed adapter for looking to the side
		/// </summary>
		/// <param name="Kommando">Select where probe should look</param>
		/// <returns></returns>
		public bool SetVideoSeitblickadpater(Kommando Kommando)
		{           
			char c;
			// Links sends 'A', Rechts sends 'B', and Stopp or any other value sends 'C'.
			switch (Kommando) {
			case Kommando.Links: 
				c = 'A'; 
				break;
			case Kommando.Rechts:
				c = 'B';
				break;
			default:
				c = 'C';
				break;
			}
			if (StringOut("#" + ((int)ControllerTyp.Video).ToString("X") + c + "\r") == false) return false;
			return true;
		}

		/// <summary>
		/// Controls the motorized T4-Adapter
		/// </summary>
		/// <param name="Diameter">Diameter according to the specification of the T4 Specifications (54...145mm)</param>
		/// <returns></returns>
		public bool SetT4Position(double Diameter)
		{
			bool okay = false;
			int adapterPosition = GetLinearizedDiameter(Diameter);
			int TimeOut = 3000;
			// Addresses bus 5 with "!T" and the position as two hex digits; a diameter of 100
			// gives position 33, so "#5!T21\r" is sent.
			okay = StringOut("#" + 5.ToString("X") + "!T" + adapterPosition.ToString("X2") + "\r");
			if (okay == true)
			{
                // The reply content is ignored; only whether a line arrived within 3 s decides the
                // result.
                okay = ReadStrTo(out string s, "\r", TimeOut);
			}
			return okay;
		}

		/// <summary>
		/// calculates the motor-driven adapter position for linear Diameter response
		/// </summary>
		/// <returns>T4 position</returns>
		/// <param name="diameter">wanted pipe diameter</param>
		private int GetLinearizedDiameter(double diameter)
		{
			// The diameter scale is a piecewise linear interpolation
			double[] T4Diameter = { 54, 63.5, 75, 81, 93, 98.5, 105.5, 122, 136, 145 };
			double[] T4Position = { 1, 6, 12, 15, 25, 32, 41, 69, 101, 126 };
			// Clamping keeps every finite diameter inside the table, so 40 is treated as 54
			// (position 1) and 200 as 145 (position 126).
			if (diameter < T4Diameter[0])
				diameter = T4Diameter[0];
			if (diameter > T4Diameter[9])
				diameter = T4Diameter[9];
			for (int index = 0; index < T4Diameter.Length - 1; index++)
			{
				if (diameter >= T4Diameter[index] && diameter <= T4Diameter[index + 1])
				{
					// Interpolates within the segment and truncates. For 100, the segment 98.5 to
					// 105.5 maps to 32 to 41, so 9/7*1.5 + 32 = 33.93 becomes 33.
					return (int)((T4Position[index + 1] - T4Position[index]) / (T4Diameter[index + 1] - T4Diameter[index]) * (diameter - T4Diameter[index]) + T4Position[index]);
				}
			}
			// Reached only when no segment matches, as with NaN, which fails every comparison.
			return -1;
		}

		/// <summary>
		/// Switches power for control lines of external controllers
		/// </summary>
		/// <param name="enabled">power on or off</param>
		/// <returns></returns>
		public bool SetExVersorgung(bool enabled)
		{
			// External power is carried on the port's DTR line, so setting it cannot fail here.
			DTR = enabled;
			return true;
		}
    }
}
