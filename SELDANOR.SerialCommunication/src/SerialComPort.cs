using System;
using System.Threading;
using System.IO.Ports;
using NLog;

namespace SELDANOR.SerialCommunication
{
    /// <summary>
    /// Kommunikation über die serielle Schnittstelle
    /// </summary>
    public class SerialComPort : BaseCommunication
    {
        //	{===============} Private Deklarationen {=================}
        // Konstanten zur ModemKommunikation.

        // Wartezeit in Sekunden, bis die Verbindung aufgebaut sein muß.
        const int ConnectTime = 90;
        const string ModemStrConnect = "CONNECT";
        const string ModemStrCarrier = "CARRIER";
        const string ModemStrBusy = "BUSY";
        const string ModemStrNo = "NO ";
        const string ModemStrNoCarrier = "NO CARRIER";

        // Buffer in den kurzfristig alle zu sendenden und empfangenen Zeichen
        // eingetragen werden.

        Buffer SendBuffer;
        Buffer ReceiveBuffer;

        // Thread in der die Empfangszeichen von der SerCom angefordert bzw angenommen
        // werden. Ab Receivebuffer wird die Zeichen dann zum Programm
        // transportiert.
        public Thread ReceiveThread;
        private bool EndReceiveThread;
        private AutoResetEvent EndEvent;
        private IntPtr hComm;

        // private Eigenschaften  -------------------------------------
        private string
            FComPortName;
        private int
            FDataBits,
            FParity,
            FStopBits;
        private RTSControl
            FRTSControl;
        private bool
            FCTSHandshake;
        private DTRControl
            FDTRControl;
        private uint
            FInSize,
            FOutSize;
        private bool
            FDTR,
            FRTS;
        private bool
            FXONXOFF,
            FModemCheckResult;
        private string
            FModemInitSequence,
            FModemDoneSequence,
            FModemPhoneNumber;

        private object EndReceiveThreadObj = new object();

        private System.IO.Ports.SerialPort _serialPort;

        //	{===============} Öffentliche Methoden {==================}

        public SerialComPort() : this(null)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="WaitBox">Quittungsbox</param>
        public SerialComPort(IWaitBox WaitBox) : this(WaitBox, null)
        {
        }
        public SerialComPort(IWaitBox WaitBox, ITimeProvider TimeProvider):base(WaitBox, TimeProvider)
        {
            FComPortName = "COM1";
            Baudrate = 19200;
            FDataBits = 8;
            FParity = 0;
            FStopBits = 0;
            FRTSControl = RTSControl.Enable;
            FCTSHandshake = false;
            FDTRControl = DTRControl.Enable;
            FInSize = 2000;
            FOutSize = 1000;
            FDTR = false;
            FRTS = false;
            FXONXOFF = false;
            FModemCheckResult = true;
            FModemInitSequence = "ATE0Q0V1&C1&D2&S1";
            FModemDoneSequence = "ATZ";
            FModemPhoneNumber = "";
            SendBuffer = null;
            ReceiveBuffer = null;
        }

        /// <summary>
        /// Schnittstelle öffnen
        /// </summary>
        /// <returns>bool True bei Erfolg</returns>
        public override bool OpenCommunication(out string ErrorMessage)
        {
            ErrorMessage = "";
            // Buffer anlegen falls nicht bereits gemacht und dem Parameter stimmt
            if (SendBuffer == null || SendBuffer.size != SendBufferSize)
            {
                SendBuffer = new Buffer(SendBufferSize);
            }
            if (ReceiveBuffer == null || ReceiveBuffer.size != ReceiveBufferSize)
            {
                ReceiveBuffer = new Buffer(ReceiveBufferSize);
            }

            // A second call while open returns true without applying changed settings.
            if (FOpen)
            {
                return true;
            }

            int dataBits = FDataBits;
            Parity parity = Parity.None;
            // 0 to 4 follow the order of the Parity enum; any other value opens with no parity.
            switch (FParity)
            {
                case 0:
                    parity = Parity.None;
                    break;
                case 1:
                    parity = Parity.Odd;
                    break;
                case 2:
                    parity = Parity.Even;
                    break;
                case 3:
                    parity = Parity.Mark;
                    break;
                case 4:
                    parity = Parity.Space;
                    break;
            }

            StopBits stopBits = StopBits.One;
            // 1 opens with 1.5 stop bits, 2 with two, and any other value, including the default
            // 0, with one.
            switch (FStopBits)
            {
                case 1:
                    stopBits = StopBits.OnePointFive;
                    break;
                case 2:
                    stopBits = StopBits.Two;
                    break;
                default:
                    stopBits = StopBits.One;
                    break;
            }

            _serialPort = new SerialPort(ComPortName, (int)Baudrate, Enum.Parse<System.IO.Ports.Parity>(parity.ToString()), dataBits, Enum.Parse<System.IO.Ports.StopBits>(stopBits.ToString()));
            // The reader only calls Read when BytesToRead is positive, so this short timeout is
            // rarely reached.
            _serialPort.ReadTimeout = 1;
            _serialPort.WriteTimeout = 1000;
            // SerialPort only accepts buffer sizes before Open; setting them on an open port
            // throws InvalidOperationException.
            _serialPort.WriteBufferSize = (int)FOutSize;
            _serialPort.ReadBufferSize = (int)FInSize;

            // FOpen is still false here, so the RTS and DTR setters only store the value and do
            // not touch _serialPort.
            switch (FRTSControl)
            {
                case RTSControl.Enable:
                    _serialPort.Handshake = Handshake.None;
                    RTS = true;
                    break;
                case RTSControl.Disable:
                    _serialPort.Handshake = Handshake.None;
                    RTS = false;
                    break;
                case RTSControl.Handshake:
                    _serialPort.Handshake = Handshake.RequestToSend;
                    break;
                // In toggle mode RTS starts low; BytesOut raises it for each transmission.
                case RTSControl.TogglePerTime:
                    RTS = false;
                    break;
            }
            switch (FDTRControl)
            {
                case DTRControl.Enable:
                    DTR = true;
                    break;
                case DTRControl.Disable:
                    DTR = false;
                    break;
                case DTRControl.Handshake:
                    break;
            }
            if (FXONXOFF)
                _serialPort.Handshake = _serialPort.Handshake == Handshake.RequestToSend ? Handshake.RequestToSendXOnXOff : Handshake.XOnXOff;

            try
            {
                // On failure FOpen stays false and no reader thread is started.
                _serialPort.Open();
                FOpen = true;
            }
            catch
            {
                ErrorMessage = "Fehler beim Öffnen der Schnittstelle";
                return false;
            }

            // Schnittstelle ist nun offen!
            FlushInBuffer();    // Alle empfangenen Zeichen löschen
            FlushOutBuffer();   // Alle ausgehenden Zeichen löschen

            // Einen Autoeventzeiger besorgen
            // EndThread = true => Receive Thread endet
            EndEvent = new AutoResetEvent(false);
            EndReceiveThread = false;

            // Empfangsbuffer leeren
            ReceiveBuffer.Clear();

            // Empfangsthread erzeugen
            ReceiveThread = new Thread(ReceiveChars);
            // Raised priority so the polling reader keeps up with incoming data.
            ReceiveThread.Priority = ThreadPriority.AboveNormal;

            // Receive Thread starten
            ReceiveThread.Start();

            // Die Kommunikation kann nun aufgenommen werden.
            // Wenn ein Modem benutzt werden soll, das Modem initialisieren
            if (FModem && !InitHayesModem(out ErrorMessage))
            {
                // Also stops the reader and closes the port; DoneHayesModem sends nothing without
                // DCD.
                CloseCommunication();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Schnittstelle schließen
        /// </summary>
        /// <returns>bool, True bei Erfolg</returns>
        public override bool CloseCommunication()
        {
            // Closing a port that is not open does nothing and still reports success.
            if (FOpen)
            {
                // Wenn ein Modem benutzt wird, kommt es in den Befehlsmodus
                if (FModem)
                {
                    // Hang-up comes before the reader stops so that modem replies can still be
                    // read.
                    DoneHayesModem();
                }

                // Wenn die Schnittstelle nicht vorher gelöscht wurde...

                if (EndEvent != null)
                {
                    // EndeThread setzen
                    lock (EndReceiveThreadObj)
                    {
                        // Written under the same lock the reader uses to read it.
                        EndReceiveThread = true;
                    }

                    // warten bis Receive Thread beendet wurde
                    EndEvent.WaitOne();
                }

                // Closed only after the reader has stopped, so no Read runs against a closed port.
                _serialPort.Close();
                FOpen = false;
                return true;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Schnittstellennamen
        /// Hier können auch mehrere durch ; getrennt angegeben werden
        /// </summary>
        public string ComPortName
        {
            get
            {
                return FComPortName;
            }
            set
            {
                // Null or empty names are ignored. A change while open closes and reopens the port
                // through Open so the new value takes effect; the other settings below work the
                // same way.
                if (!(String.IsNullOrEmpty(value)) && value != FComPortName)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FComPortName = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// Anzahl Bits pro Zeichen
        /// </summary>
        public int DataBits
        {
            get
            {
                return FDataBits;
            }
            set
            {
                if (value != FDataBits)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FDataBits = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// Stopbits
        /// </summary>
        public StopBits StopBits
        {
            get
            {
                return (StopBits)FStopBits;
            }
            set
            {
                var intValue = (int)value;
                if (intValue != FStopBits)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FStopBits = intValue;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// Parität
        /// </summary>
        public Parity Parity
        {
            get
            {
                return (Parity)FParity;
            }
            set
            {
                if ((int)value != FParity)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FParity = (int)value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// XON/XOFF Handshake
        /// </summary>
        public bool XONXOFF
        {
            get
            {
                return FXONXOFF;
            }
            set
            {
                if (value != FXONXOFF)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FXONXOFF = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// RTS
        /// </summary>
        public RTSControl RTSControl
        {
            get
            {
                return FRTSControl;
            }
            set
            {
                if (value != FRTSControl)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FRTSControl = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// CTS Handshake
        /// </summary>
        public bool CTSHandshake
        {
            get
            {
                return FCTSHandshake;
            }
            set
            {
                if (value != FCTSHandshake)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FCTSHandshake = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// DTR
        /// </summary>
        public DTRControl DTRControl
        {
            get
            {
                return FDTRControl;
            }
            set
            {
                if (value != FDTRControl)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FDTRControl = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// DTR-Status
        /// </summary>
        public bool DTR
        {
            get
            {
                return FDTR;
            }
            set
            {
                FDTR = value;
                // The value is always stored but reaches the port only while it is open.
                if (FOpen)
                    ChangeDTR(FDTR);
            }
        }
        /// <summary>
        /// RTS-Status
        /// </summary>
        public bool RTS
        {
            get
            {
                return FRTS;
            }
            set
            {
                FRTS = value;
                if (FOpen)
                    ChangeRTS(FRTS);
            }
        }

        public virtual void ChangeDTR(bool ADTR)
        {
            _serialPort.DtrEnable = ADTR;
        }

        public virtual void ChangeRTS(bool ARTS)
        {
            _serialPort.RtsEnable = ARTS;
        }

        /// <summary>
        /// Empfang des DCD (bestehende Verbindung)
        /// </summary>
        public override bool DCD
        {
            // Reads _serialPort directly, so it throws NullReferenceException before the first
            // OpenCommunication.
            get { return _serialPort.CDHolding; }
        }

        /// <summary>
        /// Empfang des CTS-Signals
        /// </summary>
        public override bool CTS
        {
            get { return _serialPort.CtsHolding; }
        }

        /// <summary>
        /// Thread der die Zeichen aus dem Port in den Bffer bringt
        /// </summary>
        public void ReceiveChars()
        {
            int cnt = 0;
            bool bGet;

            bool end;

            // Byte Array zum vorübergehender Speicherung der Daten
            byte[] buf = new byte[10000];

            end = false;
            while (!end)
            {
                bGet = false;
                try
                {
                    // Reads only what is already waiting so Read does not block; a failed read
                    // stores nothing and is followed by a 1 ms pause.
                    if (_serialPort.BytesToRead > 0)
                    {
                        cnt = _serialPort.Read(buf, 0, _serialPort.BytesToRead);
                        bGet = true;
                    }
                }
                catch (Exception)
                {
                    // Fehler wird vom Hauptprogramm bemerkt
                }
                // Puffer füllen
                if (bGet == true)
                {
                    ReceiveBuffer.PutBytes(buf, cnt);
                }

                // The stop flag is checked after storing, so the last chunk read is kept before
                // the thread ends.
                lock(EndReceiveThreadObj)
                {
                    end = EndReceiveThread;
                }

                // Wenn kein Zeichen bekommen wurde, kurz warten
                if (!bGet)
                {
                    // Pauses only when idle, so continuous data is drained without delay.
                    Thread.Sleep(1);
                }
            }
            EndEvent.Set();
        }

        #region BaseCommunication Implementierung

        /// <summary>
        /// Alle eingegangenen Zeichen löschen
        /// </summary>
        public override void FlushInBuffer()
        {
            // Clears both the driver's input buffer and the bytes already moved into
            // ReceiveBuffer.
            _serialPort.DiscardInBuffer();
            ReceiveBuffer.Clear();
        }
        /// <summary>
        /// Alle Zeichen die noch übertragen werden müssen löschen
        /// </summary>
        public override void FlushOutBuffer()
        {
            _serialPort.DiscardOutBuffer();
            SendBuffer.Clear();
        }
        /// <summary>
        /// String wird direkt herausgeschickt
        /// </summary>
        /// <param name="Buffer">Sende-Buffer</param>
        /// <param name="Offset">Offset</param>
        /// <param name="Length">Zeichenzahl</param>
        /// <returns>bool</returns>
        public override bool BytesOut(byte[] Buffer, int Offset, int Length)
        {
            if (!FOpen || Buffer.Length == 0)
            {
                return false;
            }

            // A null Buffer throws here instead of returning false; Offset and Length are not
            // checked against it.
            DateTime startTime = DateTime.Now;

            bool RTSWasFalse = false;
            // Im RTS Toggle Modus wird das RTS gesetzt, dann wird
            // der String übertragen bis die Zeit abgelaufen ist
            // und danach wird RTS wieder zurückgesetzt

            if (RTSControl == RTSControl.TogglePerTime)
            {
                // RTS is raised only if low, and lowered again afterwards only if this call raised
                // it.
                if (!RTS)
                {
                    RTSWasFalse = true;
                    RTS = true;
                }
            }

            try
            {
                bool ok;
                ok = true;
                try
                {
                    // Startzeit des Sendens
                    startTime = DateTime.Now;

                    // Daten rausschreiben
                    _serialPort.Write(Buffer, Offset, Length);
                }
                catch
                {
                    ok = false;
                }
                // Returning here still runs the finally block first, so in toggle mode the caller
                // is blocked until the computed transmission time has passed.
                return ok;
            }
            finally
            {
                // RTS zurücksetzen falls im Togglemodus
                if (RTSControl == RTSControl.TogglePerTime)
                {
                    // Wartezeit einlegen
                    // Einloggrößen des Netzwerks in Hz/KBaud
                    int bitCount;

                    if (this.Parity != Parity.None)
                    {
                        bitCount = 11;
                    }
                    else
                    {
                        bitCount = 10;
                    }
                    // Time for Length characters plus one bit, counting 10 bits per character
                    // without parity and 11 with; DataBits and StopBits are not consulted.
                    // Example: 19200 baud, no parity, 5 bytes gives 1000*10/19200*(0.1+5) = 2.66,
                    // rounded up to 3 ms.
                    int sleepTime = Convert.ToInt32(Math.Ceiling((Convert.ToDouble(1000 * bitCount)) / Baudrate * ((1.0 / bitCount) + Length)));
                    // Time already spent in Write is subtracted, so RTS stays high for at least
                    // sleepTime counted from the start of the write, not from its return.
                    int diffSendTime = Convert.ToInt32((DateTime.Now - startTime).TotalMilliseconds);
                    if (diffSendTime < sleepTime)
                    {
                        sleepTime = sleepTime - diffSendTime;
                        Thread.Sleep(sleepTime);
                    }
                    else
                    {
                        // Even when Write took longer than the computed time, RTS is held at least
                        // 1 ms more before it drops.
                        Thread.Sleep(1);
                    }

                    // WennRTS bei Funktionsstart nicht gesetzt war, wird es
                    // wieder zurückgesetzt
                    if (RTSWasFalse)
                    {
                        RTS = false;
                    }
                }
            }
        }
        /// <summary>
        /// Gibt es noch Zeichen im Empfangspuffer
        /// </summary>
        /// <returns>bool</returns>
        public override bool ByteReady()
        {
            return ReceiveBuffer.Count > 0;
        }
        /// <summary>
        /// Empfangene Zeichen im Puffer
        /// </summary>
        /// <returns>int</returns>
        public override int InBufferCount()
        {
            return ReceiveBuffer.Count;
        }
        /// <summary>
        /// Anzahl der noch zu sendenden Zeichen
        /// </summary>
        /// <returns>int</returns>
        public int OutBufferCount()
        {
            return SendBuffer.Count;
        }
        /// <summary>
        /// Ein empfangenes Zeichen aus dem Puffer holen
        /// </summary>
        /// <param name="bi">Zeichen aus dem Puffer</param>
        /// <returns>BufferItem</returns>
        public override bool GetBufferItem(out BufferItem bi)
        {
            if(ReceiveBuffer.Count > 0)
            {
                bi = ReceiveBuffer.Get();
                return true;
            }
            else
            {
                bi = default;
                return false;
            }
        }

        /// <summary>
        /// ein Byte vom Rückkanal holen
        /// </summary>
        public override bool GetByte(out byte b)
        {
            BufferItem bi;

            if (GetBufferItem(out bi))
            {
                b = bi.Data;
                return true;
            }
            else
            {
                b = default;
                return false;
            }
        }
        #endregion

        #region Modem Implementierung

        /// <summary>
        /// Synchron mit Modem reden
        /// </summary>
        /// <returns>bool</returns>
        public bool ModemCheckResult
        {
            get
            {
                return FModemCheckResult;
            }
            set
            {
                if (value != FModemCheckResult)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FModemCheckResult = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// Modem-Initialisierung
        /// </summary>
        public string ModemInitSequence
        {
            get
            {
                return FModemInitSequence;
            }
            set
            {
                if (value != FModemInitSequence)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FModemInitSequence = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// Modem-Beendung der Verbindung
        /// </summary>
        public string ModemDoneSequence
        {
            get
            {
                return FModemDoneSequence;
            }
            set
            {
                if (value != FModemDoneSequence)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FModemDoneSequence = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }
        /// <summary>
        /// Modem-Telefonnummer
        /// </summary>
        public string ModemPhoneNumber
        {
            get
            {
                return FModemPhoneNumber;
            }
            set
            {
                if (value != FModemPhoneNumber)
                {
                    bool isOpen = Open;
                    if (isOpen)
                        Open = false;
                    FModemPhoneNumber = value;
                    if (isOpen)
                        Open = true;
                }
            }
        }

        /// <summary>
        /// Aufbau einer gehayeschen Modemverbindung
        /// </summary>
        /// <returns>bool, True bei Erfolg</returns>
        private bool InitHayesModem(out string ErrorMessage)
        {
            bool ok = false;
            bool TempOk = true;

            string s = "";
            string filtstr = "";

            ErrorMessage = "";

            // Quittungsbox initialisieren und öffnen
            WaitBox.Show("", "Initialisierung");

            try
            {
                // und Modem initialisieren  (mehrfach, da sonst trotz init nicht immer resultate kommen)
                StringOut("at\r");
                // A bare "at" goes first; its reply is overwritten unread and only the init
                // sequence reply is checked.
                s = StringIn(500);
                StringOut(FModemInitSequence + "\r");
                s = StringIn(1000);
                // im Terminalemulator mind. 3 Sek
                Thread.Sleep(1000);
            }
            finally
            {
                WaitBox.Hide();
            }

            // Er muß folgendes dabei zurückgegeben haben. Also überprüfen
            // Ich entferne die Zeichenumbrüche im empfangenen Text
            filtstr = StrUtil.Filter(s, '\n', '\r');
            // und vergleiche den Rest ohne Gross/Kleinschreibung
            TempOk = (filtstr.ToUpper().IndexOf("OK") >= 0);
            if (!TempOk)
            {
                ErrorMessage = "Ungültige Antwort bei Modeminitialisierung (" + filtstr + ")";
                return false;
            }
            // Melden mit welcher Telefonnummer er gerade telt.

            WaitBox.Show("", "Wähle " + ModemPhoneNumber + "...");

            // Wählen und Ausgabe des Ergebnisses im Fehlerstring.
            // aufgrund eventuell vorhandener Zeichen von der Init erst mal löschen.
            // ATDT aus dem Init Code raus

            try
            {
                StringOut("ATDT" + FModemPhoneNumber + "\r");
                s = StringIn(1000);
                // im Terminalemulator mind. 3 Sek
                Thread.Sleep(1000);
            }
            finally
            {
                WaitBox.Hide();
            }

            // Er muß folgendes dabei zurückgegeben haben. Also überprüfen
            filtstr = StrUtil.Filter(s, '\n', '\r');
            // After CR/LF are removed, the dial command must produce no text within the first
            // second; any early reply counts as a failed dial.
            TempOk = filtstr.Length == 0;
            if (!TempOk)
            {
                ErrorMessage = "Ungültige Antwort auf Wählsequenz (" + filtstr + ")";
                return false;
            }

            // bis zu Erreichen der Connect-Meldung oder Expirierung der Timeconst oder Fehlermeldung lies
            WaitBox.Show("", "");

            try
            {
                System.Text.StringBuilder resultText = new System.Text.StringBuilder();

                // Auswertung des Modemsignals oder des Modemstrings.
                DateTime aktDateTime = Now();
                // Timeout of ConnectTime seconds, measured with the same Now() used for the
                // elapsed time shown.
                DateTime endDateTime = aktDateTime.AddSeconds(ConnectTime);
                int CompareResult = 1;
                ok = false;

                // Einer von den 3 Zuständen muß erreicht werden
                while (!DCD && (CompareResult > 0) && !ok)
                {
                    WaitBox.SetText($"Verbindung wird aufgebaut ({ComPortName})\r\n{Math.Round((Now() - aktDateTime).TotalSeconds)} Sek.");

                    char ch;
                    // With ModemCheckResult false the modem text is ignored, and only DCD or the
                    // 90 second timeout ends the loop.
                    if (FModemCheckResult && GetChar(out ch))
                    {
                        resultText.Append(ch);
                        // Checked only at a carriage return, and always against all text gathered
                        // so far, so earlier lines still count.
                        if (ch == '\r')
                        {
                            // Der Kompletteste Text wird ausgelesen, das
                            // kann sonst durch Referenzen noch mehr werden,
                            // wenn die Leitung langsam oder überlastet ist
                            filtstr = resultText.ToString();

                            // Auswertung des Modemstring, damit erkannt wird,
                            // ob das Modem eine andere Meldung als Connect gemacht hat.
                            if ((filtstr.IndexOf(ModemStrConnect) >= 0) || (filtstr.IndexOf(ModemStrBusy) >= 0) || (filtstr.IndexOf(ModemStrNo) >= 0) || (filtstr.IndexOf(ModemStrCarrier) >= 0))
                            {
                                ok = true;
                            }
                        }
                    }
                    aktDateTime = Now();
                    CompareResult = endDateTime.CompareTo(aktDateTime);
                }
                // Das ok Flag wird auch nur in diesem Fall gesetzt
                if (!DCD && FModemCheckResult)
                {
                    // CONNECT or CARRIER counts as success only without NO CARRIER, because "NO
                    // CARRIER" itself contains "CARRIER". BUSY and other "NO " replies end the
                    // loop but fail here.
                    ok = ((filtstr.IndexOf(ModemStrConnect) >= 0) || (filtstr.IndexOf(ModemStrCarrier) >= 0)) && (filtstr.IndexOf(ModemStrNoCarrier) < 0);
                }
                // A raised DCD line is enough on its own, whatever text the modem sent.
                TempOk = DCD || ok;
            }
            finally
            {
                WaitBox.Hide();
            }

            // Resttexte dürfen nicht bei der nächsten Operation stören.
            // Also ignorieren.
            s = StringIn(1000);
            filtstr = StrUtil.Filter(filtstr + s, '\n', '\r');

            if (!TempOk)
            {
                // Sicherheitshalber den Verbindungsaufbau abbrechen
                StringOut("\r");
                // Fehlermessage
                ErrorMessage = "Verbindung konnte nicht aufgebaut werden (" + filtstr + ")!";
                return false;
            }

            // Ausgabe der Verbindungsmeldung im Timeout
            WaitBox.Show("", filtstr + "-Verbindung aufgebaut");
            Thread.Sleep(2000);
            // und ausschalten der Info-Box
            WaitBox.Hide();

            // Ok, die Verbindung ist hergestellt
            return true;
        }



        /// <summary>
        /// Verbindung abbauen
        /// </summary>
        public void DoneHayesModem()
        {
            // The whole hang-up, including ModemDoneSequence, runs only while DCD is raised;
            // otherwise nothing is sent.
            if (DCD)
            {
                // Quittungsbox initialisieren und öffnen
                WaitBox.Show("", "Verbindung abbauen...");

                try
                {
                    // Die Sequenz aus Höflichkeitsgründen unterstützen
                    // und etwas warten
                    Thread.Sleep(1100);
                    // Um wieder in den Kommandomodus zu kommen...
                    StringOut("+++");
                    // Genug warten. Damit der Befehl auch angenommen wird.
                    Thread.Sleep(1100);
                    // Verbindung abbauen
                    StringOut("ATH\r");

                    // Me DTR aufheben.
                    DTR = false;

                    // Zusätzliche Befehle, falls das Modem irgendwelche Kommandoparameter benötigt.

                    if (FModemDoneSequence != "")
                    {
                        // The reply to the done sequence is read only to drain it and is
                        // discarded.
                        StringOut(FModemDoneSequence + "\r");
                        StringIn(1000);
                    }
                    // Mit einem normalen Modem dauert es einige Sekunden
                    // bis der Abbau sicher erfolgt ist.
                    Thread.Sleep(1000);
                }
                finally
                {
                    WaitBox.Hide();
                }
            }
        }


        #endregion
    }
}
