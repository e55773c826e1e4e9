using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;

namespace SELDANOR.SerialCommunication
{
    /// <summary>
    /// Die generelle Klasse für serielle Kommunikation.
    /// </summary>
	public abstract class BaseCommunication
	{
        /// <summary>
        /// Encoding für die serielle Kommunikation
        /// </summary>
        public Encoding ComPortEncoding;
        public BaseCommunication(IWaitBox WaitBox, ITimeProvider TimeProvider)
        {
            FOpen = false;
            this.WaitBox = WaitBox;
            this.TimeProvider = TimeProvider;
            FModem = false;
            Logging = false;
            LogFilename = "";
            ComPortEncoding = Encoding.GetEncoding(437);
        }

        private protected NLog.Logger Logger = NLog.LogManager.GetLogger("BaseCommunication");


        /// <summary>
        /// The code-pages provider is registered once per process, before any instance asks for
        /// code page 437 in the constructor; without it Encoding.GetEncoding(437) is not available
        /// on .NET.
        /// </summary>
        static BaseCommunication()
        {
            // otherwise we don't have Code-Page 437
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// The finalizer closes a port that is still open. Open = false calls the abstract
        /// CloseCommunication.
        /// </summary>
        ~BaseCommunication() {
            if (Open)
                Open = false;
        }

        /// <summary>
        /// Status der Verbindung --> geöffnet oder geschlossen
        /// </summary>
        public bool Open {
            get { return FOpen; }
            // The setter does not assign FOpen. The derived OpenCommunication and
            // CloseCommunication have to keep FOpen up to date. The error text from opening is
            // discarded here.
            set {
                if (value)	// Port öffnen
                {
                    string ErrorMessage;
                    OpenCommunication(out ErrorMessage);
                }
                else	// Port schließen
                    CloseCommunication();
            }
        }

        /// <summary>
        /// Setzen und Auslesen der übertragungsgeschwindigkeit (Baudrate)
        /// </summary>
        public uint Baudrate {
            get { return FBaudrate; }
            set 
            {
                // Changing the rate on an open connection closes it, stores the value, and reopens
                // it, so the new rate takes effect. Setting the same value does nothing.
                if (value != FBaudrate)
                {
                    bool OldOpen = Open;
                    if (OldOpen)
					    Open = false;

                    FBaudrate = value;

                    if (OldOpen)
					    Open = true;
                }
            }
        }

        /// <summary>
        /// Schreiben einzelner Character auf den Port
        /// </summary>
        /// <param name="Buffer">Das Ausgabe-Buffer</param>
        /// <param name="Offset">Offset der Buffers, ab dem geschrieben werden soll</param>
        /// <param name="Length">Länge des Buffers</param>
        /// <param name="DelayBetweenChars">Verzögerung bei den einzelnen Zeichen in ms</param>
        /// <returns></returns>
        public bool BytesOut(byte[] Buffer, int Offset, int Length, int DelayBetweenChars)
        {
            // A zero delay skips the per-byte loop and the RTS handling and writes the whole range
            // in one call.
            if (DelayBetweenChars == 0)
            {
                return BytesOut(Buffer, Offset, Length);
            }
            bool Handshaking = false;

            // RTS is raised only when per-time toggling is configured and RTS is currently low.
            // RTS is dropped again in the finally block only if it was raised here, so a line that
            // was already high stays high.
            if (this is SerialComPort && (this as SerialComPort).RTSControl==RTSControl.TogglePerTime && !(this as SerialComPort).RTS)
            {
                Handshaking = true;
                (this as SerialComPort).RTS = true;
            }

            try
            {   
                for (int i = 0; i < Length; i++)
                {
                    // Each byte is written as its own one-byte call so the sleep falls between
                    // characters. The first failed write ends the loop, and the finally block
                    // still restores RTS.
                    if (!BytesOut(Buffer, Offset + i, 1))
                        return false;
                    Thread.Sleep(DelayBetweenChars);
                }
            }
            finally
            {
                if (Handshaking)
                {
                    (this as SerialComPort).RTS = false;
                }
            }
            return true;
        }

        /// <summary>
        /// abstrakte Methode beim schreiben von Buffern auf die serielle Schnittstelle
        /// </summary>
        /// <param name="Buffer">Buffer der geschrieben werden soll</param>
        /// <param name="Offset">Offset des Ausgabe-Buffers, ab dem geschrieben werden soll</param>
        /// <param name="Length">Länge bzw. Größe des Output-Buffers</param>
        /// <returns></returns>
        public abstract bool BytesOut(byte[] Buffer, int Offset, int Length);
        public bool BytesOut(byte[] Buffer, int Length)
        {
            return BytesOut(Buffer, 0, Length, 0);
        }
        public bool StringOut(string s)
        {
            if (!FOpen)
                return false;
            byte[] buf = ComPortEncoding.GetBytes(s);
            return BytesOut(buf, s.Length);
        }

    
        /// <summary>
        /// Schreiben von Strings auf den Port
        /// </summary>
        /// <param name="s">String der geschrieben werden soll</param>
        /// <param name="DelayBetweenChar">Verzögerung bei den einzelnen Zeichen in ms</param>
        /// <returns></returns>
        public bool StringOut(string s, int DelayBetweenChar) 
		{
            bool Handshaking = false;

            if (this is SerialComPort && (this as SerialComPort).RTSControl == RTSControl.TogglePerTime && !(this as SerialComPort).RTS)
            {
                Handshaking = true;
                (this as SerialComPort).RTS = true;
            }

            bool Result = true;
            try
            {
                // The loop stops after the first failed write. No delay follows a failed
                // character.
                for (int i = 0; Result & i < s.Length; i++)
                {
                    // Each character goes through the plain StringOut, so it is encoded with
                    // ComPortEncoding on its own.
                    Result = StringOut(s.Substring(i, 1));
                    if (Result)
                        Thread.Sleep(DelayBetweenChar);
                }
            }
            finally
            {
                if (Handshaking)
                {
                    (this as SerialComPort).RTS = false;
                }

            }
            return Result;
		}

		/// <summary>
		/// Gibt die aktuelle Zeit als Integer zurück
		/// </summary>
		/// <returns></returns>
		public long GetTime() 
        {
            return Buffer.GetTime();
		}	

		/// <summary>
		/// Gibt true zurück, wenn ein oder mehrere Zeichen im Eingangsbuffer
		/// </summary>
		/// <returns></returns>
		public bool CharReady() 
        {
            return ByteReady();
        }

        /// <summary>
        /// Liest Bytes in den Buffer ein
        /// </summary>
        /// <param name="Buffer">Buffer der Eingelsen werden soll</param>
        /// <param name="LengthRead">Länge des gelesenen Buffers</param>
        /// <param name="Offset">Offset des Buffers, ab dem geschrieben werden soll</param>
        /// <param name="Length">Anzahl der zu lesenden Bytes</param>
        /// <param name="TimeOut">Zeitspanne bis abgebrochen wird</param>
        /// <returns></returns>
        public bool BytesIn(ref byte[] Buffer, out int LengthRead, int Offset, int Length, int TimeOut)
        {
            LengthRead = 0;
            if (!FOpen)
                return false;
            bool Done = false;

            // The deadline is fixed once at the start. Bytes already stored stay in Buffer and are
            // counted in LengthRead even when the call returns false on timeout.
            DateTime CurrentTime = Now();
            DateTime IOTime = CurrentTime.AddMilliseconds(TimeOut);
            int Compare;
            do
            {
                // While nothing is available, the loop polls every 5 ms instead of blocking, so
                // the timeout is only as precise as that interval.
                if (GetByte(out byte b))
                {
                    Buffer[Offset + LengthRead] = b;
                    LengthRead++;
                    // Done becomes true only on an exact match of Length. If Length is 0 or less,
                    // the loop runs until the deadline and returns false.
                    Done = LengthRead == Length;
                }
                else
                {
                    Thread.Sleep(5);
                }
                DateTime NewTime = Now();
                Compare = IOTime.CompareTo(NewTime);
            } while (!Done && Compare > 0);

            return Done;
        }

        public bool BytesIn(ref byte[] Buffer, out int LengthRead, int Length, int TimeOut)
        {
            return BytesIn(ref Buffer, out LengthRead, 0, Length, TimeOut);
        }

        /// <summary>
        /// Abstrakte Methode für das holen des Bytes
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public abstract bool GetByte(out byte b);


        public bool GetChar(out char c)
        {
            if (GetByte(out byte b))
            {
                byte[] buf = new byte[1];
                buf[0] = b;
                string s;
                try
                {
                    // One byte is decoded at a time. With code page 437, every byte value maps to
                    // exactly one char. If decoding throws, "?" stands in so c is always set when
                    // a byte was read.
                    s = ComPortEncoding.GetString(buf, 0, 1);
                }
                catch (Exception)
                {
                    s = "?";
                }
                c = s[0];
                return true;
            }
            c = '\0';
            return false;
        }

        public char GetChar()
        {
            GetChar(out char c);
            return c;
        }

        public string StringIn()
        {
            string s="";
            // Drains only what is available right now. It stops at the first moment GetByte
            // reports nothing and never waits.
            while (GetChar(out char c))
            {
                s = s + c;
            }
            return s;
        }

        public string StringIn(int TimeOut)
        {
            string Result;
            // An empty suffix never completes, so this reads until the timeout and returns
            // everything received in that time.
            ReadStrTo(out Result, "", TimeOut); 
            return Result;
        }




        public bool ReadStrTo(out string s, string[] suffixes, int timeOut) 
        {
            s = "";

            if (!FOpen)
                return false;

            bool Done = false;
            int suffixLength=0;

            DateTime IOTime = Now().AddMilliseconds(timeOut);
            do
            {
                if (GetChar(out char c))
                {
                    s = s + c;
                    // Suffixes are tested in array order, and the first one that matches ends the
                    // read. suffixLength then holds that suffix's length for the removal below.
                    for (int i = 0; !Done && i < suffixes.Length; i++)
                    {
                        suffixLength = suffixes[i].Length;
                        Done = s.Length >= suffixLength && s.EndsWith(suffixes[i], StringComparison.Ordinal);
                    }
                }
                else
                {
                    Thread.Sleep(5);
                }
            } while (!Done & IOTime > Now());

            if (Done)
                s = s.Remove(s.Length - suffixLength, suffixLength);
            return Done;
        }

        public bool ReadStrTo(out string s, string suffix, int timeOut) 
        {
            s = "";

            if (!FOpen)
                return false;

            bool Done = false;
            int SuffixLength = suffix.Length;

            DateTime IOTime = Now().AddMilliseconds(timeOut);
            do
            {
                if (GetChar(out char c))
                {
                    s = s + c;
                    // An empty suffix would match every string with EndsWith, so it is treated as
                    // "never done".
                    if (suffix != "")
                        Done = s.Length >= SuffixLength && s.EndsWith(suffix, StringComparison.Ordinal);
                    else
                        Done = false;
                }
                else
                {
                    Thread.Sleep(5);
                }
            } while (!Done && IOTime > Now());

            if (Done)
                s = s.Remove(s.Length - SuffixLength, SuffixLength);
            return Done;
        }



        /// <summary>
        /// Holt die aktuelle Zeit
        /// </summary>
        /// <returns></returns>
        public DateTime Now()
        {
            // An injected time provider replaces the wall clock for all timeouts, so tests can
            // control expiry.
            return TimeProvider == null ? DateTime.Now : TimeProvider.Now();
        }
		
		/// <summary>
		/// Setzt true und false, ob wir im Loggin-Modus sind
		/// </summary>
		/// <param name="Filename"></param>
		/// <returns></returns>
        public bool EnableLogging(string Filename)
        {
            // Returns false if logging is already on, and leaves the existing file name in place.
            if (Logging)
                return false;

            LogFilename = Filename;
            Logging = true;

            return true;
        }

        private bool DisableLogging()
        {
            if (!Logging)
                return false;

            Logging = false;
            return SaveLogging();
        }

        /// <summary>
        /// Times are written relative to the first item logged, so the first line shows 0. Each
        /// byte is printed as decimal, hex and its decoded character.
        /// </summary>
        private void WriteLogging(StreamWriter writer, BufferItem bi, ref bool First, ref long StartTime, bool Send)
        {
            if (First)
            {
                StartTime = bi.Time;
                First = false;
            }
            string s;
            byte[] buf = new byte[1];
            buf[0] = bi.Data;
            try
            {
                s = ComPortEncoding.GetString(buf, 0, 1);
            }
            catch (Exception)
            {
                // A byte that cannot be decoded leaves the character column empty instead of
                // stopping the log.
                s = "";
            }
            string sSendReceive = Send ? "Send      " : "Receive   ";
            writer.WriteLine($"{bi.Time - StartTime,8}: {sSendReceive}{bi.Data,3}  {bi.Data,2:X} {s}");
        }


		/// <summary>
		/// Speichern des Loggins (zur Zeit nicht genutzt)
		/// </summary>
		/// <returns></returns>
        private bool SaveLogging()
        {
            return false;
        }

        /// <summary>
        /// Set-Funktion ob wir als Modem arbeiten (true) oder nicht (false)
        /// </summary>
        public bool Modem
        {
            get { return FModem; }
            set
            {
                // Same close, change and reopen sequence as Baudrate, so the mode switch applies
                // to a fresh connection.
                if (value != FModem)
                {
                    bool OldOpen = Open;
                    if (OldOpen)
                        Open = false;

                    FModem = value;

                    if (OldOpen)
                        Open = true;
                }
            }
        }


        /// <summary>
        /// Struktur des Buffer's mit Zeit
        /// </summary>
        public struct BufferItem
        {
			/// <summary>
			/// Struktur der Zeit
			/// </summary>
			public long Time;
			/// <summary>
			/// Byte der Daten
			/// </summary>
			public byte Data;
			/// <summary>
			/// Clear-Funktion
			/// </summary>
            public void Clear()
            {
                Time = 0;
                Data = 0;
            }
        }

		
		/// <summary>
		/// Der generelle Buffer (BufferItem)
		/// </summary>
        public class Buffer
        {
            /// <summary>
            /// Größe des Buffers
            /// </summary>
            public int size;
            private BufferItem[]  buf;
			/// <summary>
			/// Kopf des Buffers
			/// </summary>
            private int head;
			/// <summary>
			/// Ende des Buffers
			/// </summary>
            private int tail;
			/// <summary>
			/// Anzahl der Daten im Buffer
			/// </summary>
            private int n;
			/// <summary>
			/// Buffer full? ja oder nein
			/// </summary>
            private bool BufferFull;

            public Buffer(int size)
            {
                this.size = size;
                buf = new BufferItem[size];
                head = 0;
                tail = 0;
                n = 0;
                BufferFull = false;
            }

            public void Clear()
            {
                lock (this)
                {
                    // Moving head to tail discards unread items but keeps their contents and the
                    // BufferFull flag, so SetArchiveMode still sees them.
                    head = tail;
                    n = 0;
                }
            }

            public int Count
            {
                get { lock (this) { return n; } }
            }

            /// <summary>
            /// Gibt die Millisekunden seit Systemstart zurück
            /// </summary>
            /// <returns></returns>
            public static long GetTime()
            {
                // Environment.TickCount is a 32-bit millisecond counter, widened to long here. It
                // wraps after about 24.9 days.
                return Environment.TickCount;
            }

            /// <summary>
            /// Callers must hold the lock on this Buffer. Both public Put variants take it before
            /// calling.
            /// </summary>
            private void PutByte(long Time, byte Data)
            {
                buf[tail].Time = Time;
                buf[tail].Data = Data;
                // The index wraps modulo size. When it comes back to 0, every slot has been
                // written at least once, and SetArchiveMode relies on that flag.
                tail = (tail + 1) % size;
                if (tail == 0)
                    BufferFull = true;
                n++;
            }

            public void Put(byte b)
            {
                lock (this)
                {
                    PutByte(GetTime(), b);
                }
            }

            /// <summary>
            /// Put Byte in den Buffer
            /// </summary>
            /// <param name="buf"></param>
            public void PutBytes(byte[] buf)
            {
                // The time is read once outside the lock, so every byte of one call carries the
                // same timestamp.
                long Time = GetTime();
                lock (this)
                {
                    foreach (byte s in buf) {
                        PutByte(Time, s);
                    }
                }
            }

            /// <summary>
            /// Put Byte in den Buffer bis maximal count-Anzahl Bytes.
            /// </summary>
            /// <param name="buf"></param>
            /// <param name="count">Maximal schreiben in den Puffer (maximaler Count ist buf.Length)</param>
            public void PutBytes(byte[] buf, int count)
            {
                long Time = GetTime();
                lock (this)
                {
                    for (int i = 0; i < count; i++)
                    {
                        PutByte(Time, buf[i]);
                    }
                }
            }

            /// <summary>
            /// Returns the item at head without checking Count, so callers should check Count
            /// first.
            /// </summary>
            public BufferItem Get()
            {
                lock (this)
                {
                    BufferItem res = buf[head];
                    head = (head + 1) % size;
                    n--;
                    return res;
                }
            }

            /// <summary>
            /// Rearranges the read position so that Get walks the whole recorded history, oldest
            /// item first, instead of only the unread items.
            /// </summary>
            public void SetArchiveMode()
            {
                lock (this)
                {
                    // Once the ring has wrapped, the oldest item sits at tail, and all size slots
                    // hold data. For example, with size 4 and tail 1 after wrapping, reading
                    // starts at slot 1 and yields 4 items.
                    if (BufferFull)
                    {
                        head = tail;
                        n = size;
                    }
                    else
                    {
                        // Before the first wrap, slots 0 to tail-1 are the only ones ever written,
                        // so tail equals the number of stored items.
                        head = 0;
                        n = tail;
                    }
                }
            }

        } // end of class buffer

        /// <summary>
        /// Abstrakte Methode für DCD (Data Carrier Detect) Status als bool
        /// </summary>
        public abstract bool DCD { get; }
        /// <summary>
        /// Abstrakte Methode für CTS (Clear To Send) Status als bool
        /// </summary>
        public abstract bool CTS { get; }
        /// <summary>
        /// Buffer in Zeichen groß (default = 100000)
        /// </summary>
        public int ReceiveBufferSize = 100000;
        public int SendBufferSize = 10000;

        private uint FBaudrate;
        /// <summary>
        /// Status ob Open oder gescholossen
        /// </summary>
        public bool FOpen;
        /// <summary>
        /// Status ob wir im Moddus (Modem) sind oder nicht
        /// </summary>
        public bool FModem;
        private bool Logging;
        private string LogFilename;

		/// <summary>
		/// Open-Communictions
		/// </summary>
		/// <param name="ErrorMessage"></param>
		/// <returns></returns>
        public abstract bool OpenCommunication(out string ErrorMessage);

		/// <summary>
		/// Close-Communications
		/// </summary>
		/// <returns></returns>
        public abstract bool CloseCommunication();
        /// <summary>
        /// Abstrakte Methode für Buffer löschen
        /// </summary>
        public abstract void FlushInBuffer();
        /// <summary>
        /// Abstrakte Methode für Out-Buffer löschen
        /// </summary>
        public abstract void FlushOutBuffer();
        /// <summary>
        /// Abastrakte Methode für ByteReady - Byte bereit
        /// </summary>
        /// <returns></returns>
        public abstract bool ByteReady();
        /// <summary>
        /// Holt die Anzahl der Zeichen des Eingangs-Buffers
        /// </summary>
        /// <returns>Anzahl der Zeichen im Eingangs-Buffer</returns>
        public abstract int InBufferCount();
        /// <summary>
        /// Abstrakt für BufferItem
        /// </summary>
        /// <param name="bi"></param>
        /// <returns></returns>
        public abstract bool GetBufferItem(out BufferItem bi);
        public IWaitBox WaitBox;
		/// <summary>
		/// Timeprovider für den Zeitserver zum Beispiel
		/// </summary>
		private ITimeProvider TimeProvider;
	}

    /// <summary>
    /// Exception Handling für Modem Init Exceptions
    /// </summary>
    public class ModemInitException : ApplicationException
    {
        public ModemInitException()
        {
        }
    }

    /// <summary>
    /// Exception Handling für Modem Anwählen Exceptions
    /// </summary>
    public class ModemDialException : ApplicationException
    {
        public ModemDialException()
        {
        }
    }


    /// <summary>
    /// Stream über eine serielle Verbindung
    /// </summary>
    public class SerialStream : Stream
    {

        private BaseCommunication ComPort;
        private int TimeOut;

        private long WritePosition;

        public SerialStream(BaseCommunication ComPort, int TimeOut)
        {
            this.ComPort = ComPort;
            this.TimeOut = TimeOut;

            WritePosition = 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Returns however many bytes arrived before the timeout, which may be fewer than
            // count, including 0.
            ComPort.BytesIn(ref buffer, out int LengthRead, offset, count, TimeOut);
            return LengthRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A failed BytesOut throws, and the position advances by count only on success.
            if (!ComPort.BytesOut(buffer,offset,count))
                throw new IOException("Writing to the serial port failed.");
            WritePosition += count;
        }

        public override bool CanRead => true;

        public override bool CanWrite => true;

        public override bool CanSeek => false;

        public override long Length
        {
            get { throw new NotSupportedException("Length isn't supported on serial ports."); }
        }

        public override long Position
        {
            get { return WritePosition; }
            set
            {
                // Only forward moves are allowed. The gap is filled by sending zero bytes. For
                // example, Position 10 with WritePosition 4 sends 6 zero bytes.
                if (value < WritePosition)
                    throw new NotSupportedException("Position movements backwards aren't supported on serial ports.");
                // Convert.ToInt32 throws OverflowException if the gap exceeds int.MaxValue.
                int NrFillBytes = Convert.ToInt32(value - WritePosition);
                if (NrFillBytes > 0) { 
                    byte[] buf = new byte[NrFillBytes];
                    for (int i = 0; i < NrFillBytes; i++)
                        buf[i] = 0;
                    Write(buf, 0, NrFillBytes);
                }
            }
        }

        public override void Flush()
        {
        }

        public override void SetLength(long nLength)
        {
            throw new NotSupportedException("SetLength isn't supported on serial ports.");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seek isn't supported on serial ports.");
        }
    }


    /// <summary>
    /// String-Utility
    /// </summary>
    public class StrUtil 
    {
        public StrUtil()
        {
        }

        /// <summary>
        /// Filter aus dem String alle Zeichen in FilterChars heraus.
        /// </summary>
        public static string Filter(string s, params char[] FilterChars)
        {
            int j;
            bool Found;

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < s.Length; i++)
            {
                Found = false;
                // The inner loop keeps scanning after a match. Every char of s that appears in
                // FilterChars is dropped, and the order of the rest is kept.
                for (j = 0; j < FilterChars.Length; j++)
                {
                    if (s[i] == FilterChars[j])
                        Found = true;
                }
                if (!Found)
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }
    } 

}
