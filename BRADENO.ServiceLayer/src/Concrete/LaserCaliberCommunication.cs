/*
 * Drives a laser measuring device over a serial port using a frame format in which the first byte
 * carries the address with its top bit clear and every payload byte is split into two nibbles,
 * each sent in its own byte with the top bit set. Send writes such frames. Replies arrive as
 * two-byte bursts, which ReceiveDataBurst decodes and realigns by dropping bytes when a pair does
 * not match. Request/reply commands go through SendAndReceive with retries, and parameter writes
 * are checked by reading the value back. Streamed measurements are built from bursts into six-byte
 * DataItems and then into bunches of sixteen. OpenCommunication must run first, because the other
 * members use the port it creates.
 */
using BRADENO.ServiceLayer.Abstract;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace BRADENO.ServiceLayer.Concrete
{
    public class LaserCaliberCommunication
    {
        /// <summary>
        /// Null until OpenCommunication creates it; the members below dereference it with the
        /// null-forgiving operator and assume it exists.
        /// </summary>
        private SerialPort? _serialPort;
        /// <summary>
        /// Set by OpenCommunication and masked to seven bits as the first byte of every outgoing
        /// frame.
        /// </summary>
        private int _address;
        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("LaserCaliberCommunication");
        /// <summary>
        /// Time to transmit one byte on the wire, in microseconds, computed in OpenCommunication
        /// from the baud rate.
        /// </summary>
        private int _transferTimePerByte;

        /// <summary>
        /// Creates a new port configured for 8 data bits, even parity and one stop bit. It returns
        /// false and logs the exception if Open throws, so the caller only needs to check the
        /// result.
        /// </summary>
        public bool OpenCommunication(string portName, int baudRate, int address)
        {
            _address = address;
            // Start bit + 8 data bits + even parity bit + 1 stop bit = 11 bits per byte, matching
            // the port settings below.
            double bitsPerByte = 1.0 + 8 + 1 + 1;
            double bytesPerSecond = baudRate / bitsPerByte;
            // Example: 115200 baud / 11 = 10472.7 bytes/s, and 1,000,000 / 10472.7 = 95.49, which
            // rounds up to 96 µs per byte.
            _transferTimePerByte = Convert.ToInt32(Math.Ceiling(1000000.0 / bytesPerSecond));
            // With a 25 ms read timeout, a blocking Read in ReceiveDataBurst throws
            // TimeoutException after 25 ms of silence, and that method turns the exception into
            // false.
            _serialPort = new SerialPort()
            {
                PortName = portName,
                BaudRate = baudRate,
                DataBits = 8,
                Parity = Parity.Even,
                StopBits = StopBits.One,
                ReadTimeout = 25,
                // 728 messages at most per round with 6 byte Receive => 17280 bytes left
                ReadBufferSize = 17280,
            };

            try
            {
                _serialPort.Open();
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Laser diameter measurement system serial communication not opened!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any exception from Close is logged and reported as false.
        /// </summary>
        public bool CloseCommunication()
        {
            try
            {
                _serialPort!.Close();
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Laser diameter measurement system serial communication is not closed!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops unread input and unsent output. Send calls it before every write so that stale
        /// bytes cannot be taken for the reply, and any exception is reported as false.
        /// </summary>
        public bool DiscardBuffers()
        {
            try
            {
                _serialPort!.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Frames as [address, 0x80 + low nibble of command, then low nibble and high nibble of
        /// each payload byte, each with 0x80 added]. Only the command's low four bits reach the
        /// wire. Example: address 1 and payload {0x3A} give 0x01, 0x80|cmd, 0x8A, 0x83, so the
        /// frame length is 2 + 2 × payload length.
        /// </summary>
        private bool Send(Command command, byte[] message)
        {
            var sendBytes = new Byte[1 + 1 + message.Length * 2];
            sendBytes[0] = (byte)(_address & 0x7f); // MSB not set
            sendBytes[1] = (byte)(0x80 + (Convert.ToByte(command) & 0x0f)); // because of MSB
            var sendIdx = 2;
            foreach (var x in message)
            {
                sendBytes[sendIdx++] = (byte)(0x80 + (x & 0x0f));
                sendBytes[sendIdx++] = (byte)(0x80 + (x >> 4));
            }
            try
            {
                // Each send waits 10 ms first, so every retry in SendAndReceiveInternal and every
                // write-and-verify costs at least this much.
                System.Threading.Thread.Sleep(10);

                // Its result is ignored. Because it clears the input buffer, any measurement data
                // still unread is lost whenever a command is sent, including
                // Start/StopMeasurements.
                DiscardBuffers();
                _serialPort!.Write(sendBytes, 0, sendBytes.Length);
                return true;
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Error in sending message to the laser!");
                return false;
            }
        }

        /// <summary>
        /// One burst is two wire bytes, so this only tells whether one more decoded byte can be
        /// read.
        /// </summary>
        private bool ReceiveDataBurstAvailable()
        {
            return _serialPort!.BytesToRead >= 2;
        }

        /// <summary>
        /// Decodes one burst. In each byte, bit 7 must be set, bit 6 is SB, bits 5–4 are the
        /// counter (so 0..3) and bits 3–0 are a nibble, low nibble first. Example: 0xA5, 0xA3 → SB
        /// false, cnt 2, data 0x35. The shift flag tells the caller whether dropping one extra byte
        /// may realign the stream.
        /// </summary>
        private bool ReceiveDataBurstDoubleBytes(byte[] receiveData, int index,
            out bool sb, out byte cnt, out byte data, out bool probablyByteShiftNecessary)
        {
            sb = false; cnt = 0; data = 0; probablyByteShiftNecessary = false;
            // Get SB, Cnt and data
            var msbSet1 = (receiveData[index + 0] & 0x80) > 0;
            var msbSet2 = (receiveData[index + 1] & 0x80) > 0;
            // A byte with bit 7 clear cannot be part of a burst, so the pair is rejected without
            // suggesting a shift.
            if (!msbSet1 || !msbSet2)
            {
                _logger.Debug("MSB not set!");
                probablyByteShiftNecessary = false;
                return false;
            }
            var sb1 = (receiveData[index + 0] & 0x40) > 0;
            var sb2 = (receiveData[index + 1] & 0x40) > 0;
            // Differing SB or counter bits suggest the pair spans two bursts, which a one-byte
            // shift may fix.
            if (sb1 != sb2)
            {
                _logger.Debug("Different SB!");
                probablyByteShiftNecessary = true;
                return false;
            }
            var cnt1 = (byte)((receiveData[index + 0] & 0x30) >> 4);
            var cnt2 = (byte)((receiveData[index + 1] & 0x30) >> 4);
            if (cnt1 != cnt2)
            {
                _logger.Debug("Different Cnt!");
                probablyByteShiftNecessary = true;
                return false;
            }
            var data1 = receiveData[index + 0] & 0x0f;
            var data2 = receiveData[index + 1] & 0x0f;
            sb = sb1;
            cnt = cnt1;
            data = (byte)(data1 + (data2 << 4));
            return true;
        }

        /// <summary>
        /// Reads pairs until one decodes. A pair with a missing top bit drops two bytes. A
        /// mismatched pair drops three, which moves the next pair one byte along the stream. The
        /// loop ends only on success, a short read or an exception.
        /// </summary>
        public bool ReceiveDataBurst(out bool sb, out byte cnt, out byte data)
        {
            sb = false; cnt = 0; data = 0;
            var receiveData = new byte[2];

            try
            {
                bool ok;
                bool probablyByteShiftNecessary;
                do
                {
                    // SerialPort.Read may return fewer bytes than requested. A one-byte read is
                    // treated as failure, and that byte is consumed and lost.
                    if (_serialPort!.Read(receiveData, 0, 2) < 2)
                    {
                        _logger.Debug("At least two receive bytes are required!");
                        return false;
                    }

                    ok = ReceiveDataBurstDoubleBytes(receiveData, 0, out sb, out cnt, out data, out probablyByteShiftNecessary);
                    if (!ok)
                    {
                        if (probablyByteShiftNecessary)
                        {
                            if (_serialPort.Read(receiveData, 0, 1) < 1)
                            {
                                _logger.Debug("At least one receive bytes are required!");
                                return false;
                            }
                            _logger.Debug("Three bytes ignored!");
                        }
                        else
                        {
                            _logger.Debug("Two bytes ignored!");
                        }
                    }
                } while (!ok);
                return true;
            }
            catch (Exception e)
            {
                // A read timeout is the usual "no more data" case, so it returns false without
                // logging.
                if (e is TimeoutException)
                {
                    return false;
                }
                _logger.Debug(e, "Error in reading the answer from laser!");
                return false;
            }
        }

        /// <summary>
        /// Polls every 1 ms and collects decoded bytes until lenExpected bytes arrive or timeout ms
        /// pass, so it can return fewer bytes than expected. Callers check the length. The SB and
        /// counter of each burst are discarded. It returns false if no byte arrived or if a burst
        /// read fails.
        /// </summary>
        private bool Receive(int timeout, int lenExpected, out byte[]? receiveData)
        {
            receiveData = null;
            // The largest lenExpected passed in this file is 100, which fills this buffer exactly.
            // A larger value would throw IndexOutOfRangeException, which is caught below and
            // reported as false.
            var buffer = new byte[100]; // max expected = 12 of DataItem
            
            try
            {
                var idx = 0;
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                do
                {
                    if (ReceiveDataBurstAvailable())
                    {
                        bool sb; byte cnt;
                        if (!ReceiveDataBurst(out sb, out cnt, out buffer[idx]))
                        {
                            return false;
                        }
                        idx++;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                } while (idx < lenExpected && sw.ElapsedMilliseconds < timeout);
                if (idx == 0)
                {
                    return false;
                }
                receiveData = new byte[idx];
                Array.Copy(buffer, receiveData, idx);
                return true;
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Error in reading the answer from laser!");
                return false;
            }
        }

        /// <summary>
        /// Only a failed receive is retried, and each retry resends the whole request (which clears
        /// the input again). A failed send returns at once. Example: repetition 2 with a 500 ms
        /// timeout allows three attempts, roughly 1.5 s plus send delays in the worst case.
        /// </summary>
        private bool SendAndReceiveInternal(Command command, byte[] sendData, int timeout, int repetition, int lenExpected, out byte[]? receiveData)
        {
            receiveData = null;            
            if (!Send(command, sendData))
            {
                _logger.Debug("Send request with error!");
                return false;
            }
            if (!Receive(timeout, lenExpected, out receiveData))
            {
                if (repetition > 0)
                {
                    repetition--;
                    _logger.Debug("SendAndReceive with repetition {0}", repetition);
                    return SendAndReceiveInternal(command, sendData, timeout, repetition, lenExpected, out receiveData);
                }
                else
                {
                    _logger.Debug("Receive answer with error!");
                    return false;
                }
            }
            return true;
        }

        private bool SendAndReceive(Command command, byte[] sendData, int timeout, int lenExpected, out byte[]? receiveData)
        {
            // Repetition 2 means up to three attempts in total.
            return SendAndReceiveInternal(command, sendData, timeout, 2, lenExpected, out receiveData);
        }

        /// <summary>
        /// Sends the command with no payload and requires exactly 100 decoded bytes. Fields are
        /// taken from fixed offsets, and the 16-bit ones are assembled with BitConverter in host
        /// byte order.
        /// </summary>
        public bool DeviceIdentification(out DeviceIdentification deviceIdentification)
        {
            deviceIdentification = new DeviceIdentification();

            var sendData = new byte[0];
            var timeout = 500; // expected = 2.35 ms
            byte[]? receiveData;
            if (!SendAndReceive(Command.DeviceIdentification, sendData, timeout, 100, out receiveData))
            {
                return false;
            }
            // A reply cut short by the timeout is rejected, not partly parsed.
            if (receiveData!.Length != 100)
            {
                return false;
            }
            deviceIdentification.DeviceType = receiveData[0];
            deviceIdentification.SoftwareVersion = receiveData[1];
            deviceIdentification.DeviceSerialNumber = BitConverter.ToUInt16(receiveData, 2);
            deviceIdentification.AssemblyType = BitConverter.ToUInt16(receiveData, 4);
            deviceIdentification.NumberOfByteInResultRecord = receiveData[6];
            deviceIdentification.NumberOfRecordInBatch = receiveData[7];
            deviceIdentification.LaserSensorSerialNumber = BitConverter.ToUInt16(receiveData, 10);
            deviceIdentification.LaserSensorBaseDistance = BitConverter.ToUInt16(receiveData, 12);
            deviceIdentification.LaserSensorRange = BitConverter.ToUInt16(receiveData, 14);
            return true;
        }

        /// <summary>
        /// Sends the parameter code as one payload byte and requires exactly one decoded byte back,
        /// with the usual three attempts.
        /// </summary>
        private bool ReadParameter(ParamCode paramCode, out byte data)
        {
            data = 0;

            var sendData = new byte[] {Convert.ToByte(paramCode)};
            var timeout = 500; // expected = 2.35 ms
            byte[]? receiveData;
            if (!SendAndReceive(Command.ReadParameter, sendData, timeout, 1, out receiveData))
            {
                return false;
            }
            if (receiveData!.Length != 1)
            {
                return false;
            }
            data = receiveData[0];
            return true;
        }

        /// <summary>
        /// The write itself gets no reply. Success is decided by reading the parameter back, so it
        /// returns false when the device stores a different value.
        /// </summary>
        private bool WriteParameter(ParamCode paramCode, byte data)
        {
            var sendData = new byte[] { Convert.ToByte(paramCode), data };
            if (!Send(Command.WriteParameter, sendData))
            {
                return false;
            }
            if (!ReadParameter(paramCode, out var check))
            {
                return false;
            }
            if (data != check)
            {
                return false;
            }            
            return true;
        }

        /// <summary>
        /// Each byte is a separate round trip. The first failure aborts and discards the bytes read
        /// so far. BitConverter joins them in host byte order, with ScanStepsCountByte0 as the
        /// first array element.
        /// </summary>
        public bool ReadParameterScanStepsCount(out uint scanStepsCount)
        {
            scanStepsCount = 0;
            if (!ReadParameter(ParamCode.ScanStepsCountByte0, out byte b0))
            {
                return false;
            }
            if (!ReadParameter(ParamCode.ScanStepsCountByte1, out byte b1))
            {
                return false;
            }
            if (!ReadParameter(ParamCode.ScanStepsCountByte2, out byte b2))
            {
                return false;
            }
            if (!ReadParameter(ParamCode.ScanStepsCountByte3, out byte b3))
            {
                return false;
            }
            var u = new byte[] { b0, b1, b2, b3 };
            scanStepsCount = BitConverter.ToUInt32(u);
            return true;
        }

        /// <summary>
        /// Writes and verifies the bytes in order 0..3. If a later byte fails, the earlier ones
        /// remain written on the device.
        /// </summary>
        public bool WriteParameterScanStepsCount(uint scanStepsCount)
        {
            var d = BitConverter.GetBytes(scanStepsCount);
            if (!WriteParameter(ParamCode.ScanStepsCountByte0, d[0]))
            {
                return false;
            }
            if (!WriteParameter(ParamCode.ScanStepsCountByte1, d[1]))
            {
                return false;
            }
            if (!WriteParameter(ParamCode.ScanStepsCountByte2, d[2]))
            {
                return false;
            }
            if (!WriteParameter(ParamCode.ScanStepsCountByte3, d[3]))
            {
                return false;
            }
            return true;
        }

        public bool ReadParameterSensorOnOff(out bool on)
        {
            on = false;
            if (!ReadParameter(ParamCode.SensorOnOff, out byte data))
            {
                return false;
            }
            // Any nonzero value counts as on.
            on = data > 0;
            return true;
        }

        public bool WriteParameterSensorOnOff(bool on)
        {
            var data = (byte)(on ? 1 : 0);
            if (!WriteParameter(ParamCode.SensorOnOff, data))
            {
                return false;
            }            
            return true;
        }

        /// <summary>
        /// Twelve wire bytes are six bursts, which is one complete DataItem.
        /// </summary>
        public bool ReceiveDataItemAvailable()
        {
            return _serialPort!.BytesToRead >= 12;
        }

        /// <summary>
        /// cnt: 255 means not read, other values represent the real counter
        /// Special behaviour with return allways true to guarantee succesfull reading 
        /// or resynchronisation - reading in this case should be repeated too
        /// </summary>
        public bool ReceiveDataItem(out byte cnt, out DataItem dataItem)
        {
            // 255 works as the "not yet set" marker because a real counter is at most 3 (two
            // bits). Six decoded bytes become AngleCounter, TurnCounter and LaserSensor. All six
            // must share one counter, and any inconsistency or out-of-range value restarts the
            // item instead of returning.
            cnt = 255;
            dataItem = new DataItem();
            // The timestamp is taken when reading starts, not when the last byte arrives.
            dataItem.Time = DateTime.Now;
            try
            {
                var buffer = new byte[6];
                var countRecv = 0;
                while (countRecv < 6)
                {
                    // Waits at most about 1 ms for the next burst. Otherwise it returns false, and
                    // the partly built item is lost.
                    if (!ReceiveDataBurstAvailable())
                    {                        
                        System.Threading.Thread.Sleep(1);
                        if (!ReceiveDataBurstAvailable())
                        {
                            return false;
                        }
                    }

                    bool sb;
                    byte cntRead, recv;
                    if (!ReceiveDataBurst(out sb, out cntRead, out recv))
                    {
                        return false;
                    }

                    if (cnt == 255)
                    {
                        cnt = cntRead;
                    }
                    // A new counter means the earlier bytes belonged to another item. Example:
                    // bytes with cnt 1, 1, 1 and then cnt 2 → the index resets, and this burst
                    // becomes byte 0 of the new item.
                    if (cnt != cntRead)
                    {
                        cnt = cntRead;
                        countRecv = 0;
                        _logger.Debug("Fallback because of different counter!");
                    }
                    buffer[countRecv++] = recv;

                    if (countRecv == 2)
                    {
                        dataItem.AngleCounter = BitConverter.ToUInt16(buffer, 0);
                        // Valid angles are 0..728, which ReadData relies on to index its 730-slot
                        // array. On a larger value, the next burst becomes byte 0.
                        if (dataItem.AngleCounter > 728)
                        {
                            countRecv = 0;
                            _logger.Debug("Fallback because of angle counter out of range: {0}!", dataItem.AngleCounter);
                        }
                    }
                    if (countRecv == 4)
                    {
                        dataItem.TurnCounter = BitConverter.ToUInt16(buffer, 2);
                    }
                    if (countRecv == 6)
                    {
                        dataItem.LaserSensor = BitConverter.ToUInt16(buffer, 4);
                        // The replacement value 16500 is below the 17000 limit, so substituted
                        // readings are kept.
                        if (dataItem.LaserSensor == 0)
                        {
                            dataItem.LaserSensor = _maxLaserDistance; // MeasurementTimeout
                        }
                        else if (dataItem.LaserSensor > 17000) // No returning measurement lightsignal
                        {
                            // Dropping the whole item and starting over keeps the loop reading
                            // until a valid item completes or the data runs out.
                            countRecv = 0;
                            _logger.Debug("Fallback because of laser counter out of range: {0}!", dataItem.LaserSensor);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Error in reading the answer from laser!");
                return false;
            }
        }

        /// <summary>
        /// 16 * 12 - byte items in input buffer
        /// </summary>
        public bool ReceiveDataBunchAvailable()
        {
            try
            {
                // 16 items × 12 wire bytes = 192 bytes, enough for one ReceiveDataBunch without
                // waiting.
                return _serialPort!.BytesToRead >= 16 * 12;
            }
            catch // _serialPort!.Close() / CloseCommunication() 
            {
                return false;
            }
        }

        /// <summary>
        /// dataItemBunch[x].AngleCounter from 0..16 (one receivebunch - one part of 720 of the circle)
        /// Wraparound dependent of the dataItems
        /// </summary>
        public bool ReceiveDataBunch(out byte cnt, out DataItem[] dataBunch)
        {
            // Collects 16 items that share one counter. When the counter changes, the bunch
            // restarts with the new item at index 0. Any failed item read fails the whole bunch,
            // so the items read so far are dropped.
            dataBunch = new DataItem[16];
            cnt = 255;
            try
            {
                var bunchIdx = 0;
                while (bunchIdx < 16)
                {
                    if (!ReceiveDataItem(out byte cntIt, out DataItem dataItem))
                    {
                        return false;
                    }
                    if (cnt == 255)
                    {
                        cnt = cntIt;
                    }
                    if (cnt != cntIt)
                    {
                        cnt = cntIt;
                        bunchIdx = 0;
                        _logger.Debug("Fallback because of different counter!");
                    }
                    dataBunch[bunchIdx++] = dataItem;
                }
                return true;
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Error in reading the answer from laser!");
                return false;
            }
        }

        /// <summary>
        /// Only sends the command. No reply is awaited, and the send clears any unread input.
        /// </summary>
        public bool StartMeasurements()
        {
            var sendData = new byte[0];
            if (!Send(Command.StartMeasurements, sendData))
            {
                return false;
            }
            
            return true;
        }

        public bool StopMeasurements()
        {
            var sendData = new byte[0];
            if (!Send(Command.StopMeasurements, sendData))
            {
                return false;
            }

            // Every stop blocks the caller for one second, including the stops in Init, Done and
            // the service's Stop.
            System.Threading.Thread.Sleep(1000);

            return true;
        }

        /// <summary>
        /// Used by ReceiveDataItem in place of a zero distance reading.
        /// </summary>
        private UInt16 _maxLaserDistance = 16500;
    }
}
