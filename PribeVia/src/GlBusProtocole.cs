/*
 * Runs a framed request/reply protocol over either a serial port wrapper or a plain Stream; the
 * constructor chosen sets one of them and leaves the other null. send_frame encodes a telegram
 * (start byte, two address bytes, control byte, for long telegrams two length bytes and data, then
 * a CRC) and writes it through SetData. Wait reads bytes one at a time through GetData and feeds
 * them to the ProcessFrame state machine until a checksum-valid frame of the opposite direction
 * arrives or the deadline passes. send_and_reply combines the two with retries. The CRC is the
 * Modbus RTU CRC-16 calculation (start 0xFFFF, reflected polynomial 0xA001), but sent high byte
 * first.
 */
using System;
using System.IO;
using System.Threading;
using SELDANOR.SerialCommunication;

namespace PribeVia
{
    public class GlBusProtocole
    {
        private const int Delay = 1500;
        public const int DefMaxTelegramDataSize = 1024;
        /// <summary>
        /// Pause in ms used by WaitRs485, derived from the baud rate in the base constructor.
        /// </summary>
        private readonly int _rs485Waittime;

        private const int DefRepeats = 3;

        public GlBusProtocole(CommMode commMode, int address, uint baudrate, int repeats)
        {
            CommMode = commMode;
            Address = address;
            // Rounded up, so any normal baud rate gives at least 1 ms: 9600 baud gives 30000/9600
            // = 3.125, so 4 ms; 115200 gives about 0.26, so 1 ms. A baudrate of 0 makes the
            // quotient infinite and Convert.ToInt32 throws.
            _rs485Waittime = Convert.ToInt32(Math.Ceiling(30000.0 / baudrate));
            _repeats = repeats;
        }

        /// <summary>
        /// Serial variant: the wait time comes from the port's own baud rate, and Stream stays
        /// null, which sends every I/O method down the ComPort path.
        /// </summary>
        public GlBusProtocole(BaseCommunication comPort, CommMode commMode, int address, int repeats) : this(commMode,
            address, comPort.Baudrate, repeats)
        {
            ComPort = comPort;
            Stream = null;
        }

        public GlBusProtocole(BaseCommunication comPort, CommMode commMode, int address) : this(comPort, commMode,
            address, DefRepeats)
        {
        }

        /// <summary>
        /// Stream variant: a stream has no baud rate, so replaceBaudrate only sizes the RS485
        /// pause. ComPort stays null, so Modem and DataCarrierDetected report false.
        /// </summary>
        public GlBusProtocole(Stream stream, uint replaceBaudrate, CommMode commMode, int address, int repeats) : this(
            commMode, address, replaceBaudrate, repeats)
        {
            ComPort = null;
            Stream = stream;
        }

        public GlBusProtocole(Stream networkStream, uint replaceBaudrate, CommMode commMode, int address) : this(
            networkStream, replaceBaudrate, commMode, address, DefRepeats)
        {
        }

        /// <summary>
        /// IOException from either port flush is swallowed, so the send that follows in
        /// send_and_reply still goes ahead.
        /// </summary>
        public void DeleteBuffer()
        {
            if (ComPort != null)
            {
                try
                {
                    ComPort.FlushInBuffer();
                }
                catch (IOException)
                {
                }

                try
                {
                    ComPort.FlushOutBuffer();
                }
                catch (IOException)
                {
                }
            }
            else
            {
                // For a Stream only Flush is called, and its exceptions are not caught here.
                Stream.Flush();
            }
        }

        /// <summary>
        /// Called after every send_frame; for a serial port it does nothing.
        /// </summary>
        public void FlushOutBuffer()
        {
            if (ComPort == null)
            {
                Stream.Flush();
            }
        }

        private void LogData(BaseCommunication comPort, string prefix, byte[] data, int length)
        {
        }

        private void LogData(BaseCommunication comPort, string prefix, byte data)
        {
            var buf = new byte[1] {data};
            LogData(comPort, prefix, buf, buf.Length);
        }

        /// <summary>
        /// Returns the port's own result for ComPort; for a Stream any exception from Write becomes
        /// false.
        /// </summary>
        public bool SetData(byte[] data, int length)
        {
            LogData(ComPort, "OUT", data, length);
            if (ComPort != null)
            {
                return ComPort.BytesOut(data, length);
            }

            try
            {
                Stream.Write(data, 0, length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A false return means no byte right now, end of stream or an exception, and Wait simply
        /// sleeps and polls again until its deadline. On the Stream path data is 0 whenever false
        /// is returned.
        /// </summary>
        public bool GetData(out byte data)
        {
            if (ComPort != null)
            {
                var retval = ComPort.GetByte(out data);
                if (retval)
                {
                    LogData(ComPort, "IN", data);
                }

                return retval;
            }

            try
            {
                var iData = Stream.ReadByte();
                if (iData == -1)
                {
                    data = 0;
                    return false;
                }

                data = Convert.ToByte(iData);
                LogData(ComPort, "IN", data);
                return true;
            }
            catch
            {
                data = 0;
                return false;
            }
        }

        public bool Modem()
        {
            return ComPort != null && ComPort.Modem;
        }

        public bool DataCarrierDetected()
        {
            return ComPort != null && ComPort.DCD;
        }

        /// <summary>
        /// Time source for Wait's deadline: the serial port supplies its own clock, otherwise local
        /// system time is used.
        /// </summary>
        public DateTime Now()
        {
            return ComPort != null ? ComPort.Now() : DateTime.Now;
        }

        /// <summary>
        /// Consumes one received byte and advances state. It returns Incomplete until the second
        /// checksum byte, then Ok or Error; Error also comes from an unknown start byte or a length
        /// above the frame's MaxTelegramDataSize. Every byte from the start byte through the data
        /// goes into the CRC; the two checksum bytes do not.
        /// </summary>
        private FrameResult ProcessFrame(GlBusFrame preadframe, ref State state, byte c)
        {
            switch (state.Status)
            {
                case Status.Start:
                    state.init_crc();
                    state.process_crc(c);
                    // The start byte picks the kind: 'h' and 'i' are long telegrams, 0x10 and 0x11
                    // short ones, master-to-slave listed first in each pair.
                    switch (c)
                    {
                        case (byte) 'h':
                            preadframe.GlBusFrameTyp = GlBusFrameTyp.LangtelegrammMasterToSlave;
                            break;
                        case (byte) 'i':
                            preadframe.GlBusFrameTyp = GlBusFrameTyp.LangtelegrammSlaveToMaster;
                            break;
                        case (byte) 0x10:
                            preadframe.GlBusFrameTyp = GlBusFrameTyp.KurztelegrammMasterToSlave;
                            break;
                        case (byte) 0x11:
                            preadframe.GlBusFrameTyp = GlBusFrameTyp.KurztelegrammSlaveToMaster;
                            break;
                        default:
                            return FrameResult.Error;
                    }

                    state.Status = Status.AFeld1;
                    break;
                case Status.AFeld1:
                    state.process_crc(c);
                    // The address arrives high byte first: bytes 0x01 then 0x2C give 0x0100 + 0x2C
                    // = 300.
                    preadframe.AFeld = Convert.ToUInt16(Convert.ToUInt16(c) * 256);
                    state.Status = Status.AFeld2;
                    break;
                case Status.AFeld2:
                    state.process_crc(c);
                    preadframe.AFeld = Convert.ToUInt16(Convert.ToUInt16(c) + preadframe.AFeld);
                    state.Status = Status.CFeld;
                    break;
                case Status.CFeld:
                    state.process_crc(c);
                    preadframe.CFeld = c;
                    // Short telegrams carry no length or data, so they go to the checksum right
                    // after the control byte.
                    if ((preadframe.GlBusFrameTyp == GlBusFrameTyp.KurztelegrammMasterToSlave) ||
                        (preadframe.GlBusFrameTyp == GlBusFrameTyp.KurztelegrammSlaveToMaster))
                    {
                        state.Status = Status.Checksum1;
                    }
                    else
                    {
                        state.Status = Status.Len1;
                    }

                    break;
                case Status.Len1:
                    state.process_crc(c);
                    preadframe.Len = Convert.ToUInt16(Convert.ToUInt16(c) * 256);
                    state.Status = Status.Len2;
                    break;
                case Status.Len2:
                    state.process_crc(c);
                    preadframe.Len = Convert.ToUInt16(Convert.ToUInt16(c) + preadframe.Len);
                    // Len counts data bytes only, high byte first, and must fit in Daten, which is
                    // sized to MaxTelegramDataSize. With the default 1024, bytes 0x04 0x01 give
                    // 1025 and are rejected.
                    if (preadframe.Len > preadframe.MaxTelegramDataSize)
                    {
                        return FrameResult.Error;
                    }

                    state.Status = preadframe.Len == 0 ? Status.Checksum1 : Status.Data;
                    state.Idx = 0;
                    break;
                // A long telegram with Len 0 skips this step and goes straight to the checksum.
                case Status.Data:
                    state.process_crc(c);
                    // Idx was reset to 0 in Len2, and the Len limit there keeps it inside Daten.
                    preadframe.Daten[state.Idx++] = c;
                    if (state.Idx >= preadframe.Len)
                    {
                        state.Status = Status.Checksum1;
                    }

                    break;
                case Status.Checksum1:
                    state.CrcHighbyte = Convert.ToUInt16(Convert.ToUInt16(c) * 256);
                    state.Status = Status.Checksum2;
                    break;
                case Status.Checksum2:
                    // The received checksum, high byte first, is compared with the register fed
                    // with all preceding bytes of the frame.
                    if (Convert.ToUInt16(state.CrcHighbyte + Convert.ToUInt16(c)) != state.get_crc())
                    {
                        return FrameResult.Error;
                    }

                    return FrameResult.Ok;
            }

            // States that break out of the switch have consumed their byte and need more.
            return FrameResult.Incomplete;
        }

        /// <summary>
        /// Parser position plus CRC register. Being a struct, it is passed by ref to ProcessFrame
        /// so the updates persist from one byte to the next.
        /// </summary>
        private struct State
        {
            public Status Status;

            public void Init()
            {
                Status = Status.Start;
                init_crc();
            }

            private uint _crcReg;

            public void init_crc()
            {
                _crcReg = 0xffff;
            }

            /// <summary>
            /// Bitwise CRC-16 step: XOR the byte into the low end, then shift right eight times,
            /// XOR-ing 0xA001 whenever a 1 bit drops out.
            /// </summary>
            public void process_crc(byte nc)
            {
                _crcReg ^= nc;

                for (byte i = 8; i > 0; i--)
                {
                    var wFlag = (byte)(_crcReg & 0x0001);
                    _crcReg >>= 1;
                    if (wFlag > 0)
                    {
                        _crcReg ^= 0xA001;
                    }
                }
            }

            /// <summary>
            /// The register starts at 0xFFFF and is only shifted right and XORed with values below
            /// 0x10000, so it stays within 16 bits and the conversion cannot overflow.
            /// </summary>
            public ushort get_crc()
            {
                return Convert.ToUInt16(_crcReg);
            }

            public uint Idx;
            public uint CrcHighbyte;
        }

        private enum FrameResult
        {
            Ok = 0,
            Incomplete = 1,
            Error = 2
        }

        private enum Status
        {
            Start = 0,
            AFeld1 = 1,
            AFeld2 = 2,
            CFeld = 3,
            Len1 = 4,
            Len2 = 5,
            Data = 6,
            Checksum1 = 7,
            Checksum2 = 8,
        }

        private object _icframeObj = new object();

        public SELDANOR.SerialCommunication.BaseCommunication ComPort;
        public Stream Stream;
        public CommMode CommMode;
        public bool ReceiverModem;

        /// <summary>
        /// Sizes the Daten of each received frame and caps the Len that ProcessFrame accepts;
        /// GlBusStream lowers it to 255.
        /// </summary>
        public int MaxTelegramDataSize = DefMaxTelegramDataSize;
        public int Address = 1;
        private readonly int _repeats = DefRepeats;

        /// <summary>
        /// timeoutMs is the total wait in ms from the call, not per byte; frames with the wrong direction
        /// or control field are dropped and the search continues.
        /// </summary>
        public bool Wait(int expectedCFeldFilter, out GlBusFrame inFrame, int timeoutMs)
        {
            byte data;
            // state and readframe live across loop turns, so a frame is assembled from bytes that
            // arrive over many turns.
            var state = new State();
            GlBusFrame readframe = null;
            var result = FrameResult.Incomplete;
            // The deadline is fixed once, so timeoutMs bounds the whole search, skipped frames
            // included.
            var endTime = Now().AddMilliseconds(timeoutMs);
            while (Now() < endTime)
            {
                // No byte yet: a short sleep keeps the poll from spinning.
                if (!GetData(out data))
                {
                    Thread.Sleep(3);
                    continue;
                }

                if (readframe != null)
                {
                    result = ProcessFrame(readframe, ref state, data);
                    switch (result)
                    {
                        case FrameResult.Ok:
                        {
                            // Only frames sent the other way are accepted: a master takes
                            // slave-to-master telegrams and a slave takes master-to-slave ones.
                            // AFeld is not compared.
                            switch (CommMode)
                            {
                                case CommMode.MasterToSlave:
                                    if (((readframe.GlBusFrameTyp == GlBusFrameTyp.KurztelegrammSlaveToMaster) ||
                                         (readframe.GlBusFrameTyp == GlBusFrameTyp.LangtelegrammSlaveToMaster)) &&
                                        ((expectedCFeldFilter == -1) || (readframe.CFeld == expectedCFeldFilter)))
                                    {
                                        inFrame = readframe;
                                        return true;
                                    }

                                    break;
                                case CommMode.SlaveToMaster:
                                    if (((readframe.GlBusFrameTyp == GlBusFrameTyp.KurztelegrammMasterToSlave) ||
                                         (readframe.GlBusFrameTyp == GlBusFrameTyp.LangtelegrammMasterToSlave)) &&
                                        ((expectedCFeldFilter == -1) || (readframe.CFeld == expectedCFeldFilter)))
                                    {
                                        inFrame = readframe;
                                        return true;
                                    }

                                    break;
                            }

                            // Valid frame but wrong direction or control field: it is dropped, and
                            // the next byte is treated as a possible start byte.
                            readframe = null;
                            break;
                        }
                        // The byte that caused the error is consumed and not retried as a start
                        // byte; resynchronisation begins with the next byte.
                        case FrameResult.Error:
                            readframe = null;
                            break;
                    }
                }
                else
                {
                    // Any byte opens a new frame; an invalid start byte returns Error at once, so
                    // junk is skipped one byte per turn. Ok cannot occur on the first byte.
                    state.Init();
                    readframe = new GlBusFrame(MaxTelegramDataSize);
                    result = ProcessFrame(readframe, ref state, data);
                    switch (result)
                    {
                        case FrameResult.Ok:
                            readframe = null;
                            break;
                        case FrameResult.Error:
                            readframe = null;
                            break;
                    }
                }
            }

            inFrame = null;
            return false;
        }

        /// <summary>
        /// Sendet eine Anfrage und wartet auf eine Antwort.
        /// Sendet notfalls mehrfach.
        /// </summary>
        /// <param name="outFrame">Anfrage-Telegramm.</param>
        /// <param name="inFrame">Antwort-Telegramm.</param>
        /// <param name="timeoutMs">Wartezeit in ms.</param>
        /// <returns>True wenn eine passende Antwort angekommen ist.</returns>
        public bool send_and_reply(GlBusFrame outFrame, out GlBusFrame inFrame, int timeoutMs)
        {
            inFrame = null;
            // One first try plus _repeats retries; the default 3 gives up to 4 sends, each with
            // the full timeoutMs timeout.
            for (var i = 0; i < _repeats + 1; i++)
            {
                // Old input is cleared before each try so a late reply to an earlier attempt is
                // not mixed into this one.
                DeleteBuffer();
                send_frame(outFrame);
                // The reply must carry the same control field as the request. The worst case is
                // (_repeats + 1) * timeoutMs, e.g. 4 * 500 = 2000 ms with the default repeats.
                if (Wait(outFrame.CFeld, out inFrame, timeoutMs))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Encodes psframe in the byte layout ProcessFrame expects and writes it. It returns false
        /// without sending when a modem is in use and no carrier is present; otherwise it returns
        /// SetData's result.
        /// </summary>
        public bool send_frame(GlBusFrame psframe)
        {
            // ReceiverModem is a public flag that forces the carrier check even when the port
            // itself does not report a modem.
            if ((Modem() || ReceiverModem) && !DataCarrierDetected())
            {
                return false;
            }

            // A long telegram needs Len + 8 bytes (start, two address, control, two length, data,
            // two CRC), so 16 spare bytes cover it while Len stays within MaxTelegramDataSize.
            var bSendBuffer = new byte[psframe.MaxTelegramDataSize + 16];
            uint wSendBufferLen = 0;
            var crc = new State();
            crc.Init();
            switch (psframe.GlBusFrameTyp)
            {
                case GlBusFrameTyp.KurztelegrammMasterToSlave:
                case GlBusFrameTyp.KurztelegrammSlaveToMaster:
                    if (psframe.GlBusFrameTyp == GlBusFrameTyp.KurztelegrammMasterToSlave)
                    {
                        bSendBuffer[wSendBufferLen++] = 0x10;
                    }
                    else
                    {
                        bSendBuffer[wSendBufferLen++] = 0x11;
                    }

                    bSendBuffer[wSendBufferLen++] = Convert.ToByte((psframe.AFeld >> 8) & 0xFF);
                    bSendBuffer[wSendBufferLen++] = Convert.ToByte(psframe.AFeld & 0xFF);
                    bSendBuffer[wSendBufferLen++] = psframe.CFeld;
                    // The CRC covers the start, address and control bytes, four in total, so a
                    // short telegram is 6 bytes on the wire.
                    for (var i = 0; i < wSendBufferLen; i++)
                    {
                        crc.process_crc(bSendBuffer[i]);
                    }

                    // High byte first, matching the order of Checksum1 and Checksum2 in
                    // ProcessFrame.
                    bSendBuffer[wSendBufferLen++] = Convert.ToByte(crc.get_crc() >> 8 & 0xFF);
                    bSendBuffer[wSendBufferLen++] = Convert.ToByte(crc.get_crc() & 0xFF);
                    break;

                case GlBusFrameTyp.LangtelegrammMasterToSlave:
                case GlBusFrameTyp.LangtelegrammSlaveToMaster:
                    if (psframe.GlBusFrameTyp == GlBusFrameTyp.LangtelegrammMasterToSlave)
                    {
                        bSendBuffer[wSendBufferLen++] = (byte) 'h';
                    }
                    else
                    {
                        bSendBuffer[wSendBufferLen++] = (byte) 'i';
                    }

                    bSendBuffer[wSendBufferLen++] = Convert.ToByte((psframe.AFeld >> 8) & 0xFF);
                    bSendBuffer[wSendBufferLen++] = Convert.ToByte(psframe.AFeld & 0xFF);
                    bSendBuffer[wSendBufferLen++] = psframe.CFeld;
                    bSendBuffer[wSendBufferLen++] = Convert.ToByte((psframe.Len >> 8) & 0xFF);
                    bSendBuffer[wSendBufferLen++] = Convert.ToByte(psframe.Len & 0xFF);
                    // Only the first Len bytes of Daten are sent. Example: Len 3 gives the start
                    // byte, two address bytes, control, 0x00 0x03, three data bytes and two CRC
                    // bytes, 11 bytes in all.
                    for (var i = 0; i < psframe.Len; i++)
                    {
                        bSendBuffer[wSendBufferLen++] = psframe.Daten[i];
                    }

                    for (var i = 0; i < wSendBufferLen; i++)
                    {
                        crc.process_crc(bSendBuffer[i]);
                    }

                    bSendBuffer[wSendBufferLen++] = Convert.ToByte((crc.get_crc() >> 8) & 0xFF);
                    bSendBuffer[wSendBufferLen++] = Convert.ToByte(crc.get_crc() & 0xFF);
                    break;
            }

            // Only the filled part of the buffer is written.
            var retval = SetData(bSendBuffer, Convert.ToInt32(wSendBufferLen));

            FlushOutBuffer();

            return retval;
        }

        /// <summary>
        /// Sleeps for the pause computed from the baud rate in the constructor, e.g. 4 ms at 9600
        /// baud.
        /// </summary>
        public void WaitRs485()
        {
            Thread.Sleep(_rs485Waittime);
        }
    }
}
