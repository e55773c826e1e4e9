using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using NLog;


namespace BRADENO.ServiceLayer.Concrete
{
    public class MotorCommunication
    {
        private readonly Logger _logger = LogManager.GetLogger("MotorCommunication");


        /// <summary>
        /// Private variables
        /// </summary>
        private SerialPort _serialPort;


        /// <summary>
        /// Firmware version of the communication module. 
        /// Attention: the firmware version is high byte: after division by 256 firmware version is returned. 
        /// </summary>
        private int _version;


        /// <summary>
        /// Opens the communication to a motor control board.
        /// </summary>
        /// <param name="portName">Serial port name like "COM1".</param>
        /// <param name="baudRate">Baud rate like BaudRate.Baud57600NMW.</param>
        /// <returns>True, if communication is opened; otherwise false.</returns>
        public bool OpenCommunication(string portName, int baudRate)
        {
            // Each call creates a new SerialPort; ReadTimeout and WriteTimeout bound only the
            // blocking calls, since ReceiveTMCL does its own timing.
            _serialPort = new SerialPort();
            _serialPort.PortName = portName;
            _serialPort.BaudRate = baudRate;
            _serialPort.ReadTimeout = 1000;
            _serialPort.WriteTimeout = 1000;

            try
            {
                _serialPort.Open();
            }
            catch (Exception e)
            {
                _logger.Debug(e, "OpenCommunication: Interface not opened");
                return false;
            }

            // The version read also checks that the link works; the port is closed again when it
            // fails.
            if (!GetVersion(out _version))
            {
                _serialPort.Close();
                _logger.Debug("OpenCommunication: GetVersion with error");
                return false;
            }

            _logger.Info("OpenCommunication: Version {0}", _version);
            return true;
        }

        /// <summary>
        /// Closes the communication to a motor control board.
        /// </summary>
        /// <returns>True, if communication is closed; otherwise false.</returns>
        public bool CloseCommunication()
        {
            try
            {
                // CloseCommunication needs OpenCommunication to have run first; before that
                // _serialPort is null and the exception is caught, so it returns false.
                _serialPort.Close();
            }
            catch (Exception e)
            {
                _logger.Debug(e, "CloseCommunication: Exception");
                return false;
            }
            return true;
        }

        /// <summary>
        /// initialisation settings must be done with this function
        /// </summary>
        /// <param name="maxVelocity">maximum motor velocity [rpm]</param>
        /// <param name="maxCurrent">maximum motor current [A]</param>
        /// <returns>True, if a response signals a success an no error ; otherwise false.</returns>
        public bool Initialization(int maxVelocity, double maxCurrent)
        {
            // the units are not according to the psi-unit numbers. Changes are made in the methodes
            var maxCurrent_mA = Convert.ToInt32(maxCurrent * 1000);
            // The order is current, velocity, ramp, then acceleration; the first failure stops the
            // sequence, so the later parameters keep their earlier values on the board.
            if (!SetMaxCurrent(maxCurrent_mA))
            {
                return false;
            }
            if (!SetMaxVelocity(maxVelocity))
            {
                return false;
            }
            if (!SetVelocityRamp(1))
            {
                return false;
            }
            // Acceleration is half the maximum velocity in the same units, for example 460 for a
            // maximum of 920.
            var acceleration = maxVelocity / 2;
            if (!SetAcceleration(acceleration))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// sends a TMCL command.
        /// </summary>
        /// <param name="moduleAddress">module address</param>
        /// <param name="commandNumber">command number</param>
        /// <param name="typeNumber">type number</param>
        /// <param name="motorNumber">motor number</param>
        /// <param name="value">value for command</param>
        /// <returns>True, if a response signals a success an no error ; otherwise false.</returns>
        private bool SendTMCL(byte moduleAddress, byte commandNumber, byte typeNumber, byte motorNumber, int value)
        {
            // A TMCL frame is always nine bytes: address, command, type, motor or bank, four value
            // bytes and one checksum byte.
            var buffer = new byte[9];



            buffer[0] = moduleAddress;
            buffer[1] = commandNumber;
            buffer[2] = typeNumber;
            buffer[3] = motorNumber;
            // The value is sent big-endian: BitConverter gives little-endian bytes on the usual
            // platforms, so they are written in reverse order, and 1000 (0x000003E8) goes out as
            // 00 00 03 E8.
            var bytes = BitConverter.GetBytes(value);
            buffer[4] = bytes[3];
            buffer[5] = bytes[2];
            buffer[6] = bytes[1];
            buffer[7] = bytes[0];

            // The checksum is the low byte of the sum of the first eight bytes; for example bytes
            // summing to 0x1A3 give a checksum of 0xA3.
            var checksum = 0;
            for (var i = 0; i < 8; i++)
            {
                checksum += buffer[i];
            }

            buffer[8] = Convert.ToByte(checksum & 0xFF);

            try
            {
                _serialPort.Write(buffer, 0, buffer.Length);
                return true;
            }
            catch (Exception e)
            {
                _logger.Debug(e, "SendTMCL: Exception");
                return false;
            }
        }


        /// <summary>
        /// Receives a TMCL reply.
        /// </summary>
        /// <param name="timeout">time to wait for each byte [ms]</param>
        /// <param name="replyAddress">reply address (should be 2)</param>
        /// <param name="moduleAddress">module address (should be 1)</param>
        /// <param name="status">status (error code [0..255])</param>
        /// <param name="commandNumber">command number (should be the command that was sent)</param>
        /// <param name="value">value of the reply (not all commands return a value)</param>
        /// <returns>True, if a response signals a success an no error ; otherwise false.</returns>
        private bool ReceiveTMCL(int timeout, out byte replyAddress, out byte moduleAddress, out byte status, out byte commandNumber, out int value)
        {
            replyAddress = 0;
            moduleAddress = 0;
            status = 0;
            commandNumber = 0;
            value = 0;

            var length = 9;

            var buffer = new byte[length];
            try
            {
                var i = 0;
                var sw = new Stopwatch();
                sw.Start();
                // This loop polls instead of blocking on Read, so the timeout covers the whole
                // frame and not each byte; with 100 ms, a frame that is still partial after 100 ms
                // fails even if the port's ReadTimeout would have allowed more time.
                do
                {
                    if (_serialPort.BytesToRead > 0)
                    {
                        _serialPort.Read(buffer, i++, 1);
                    }
                } while ((i < length) && (sw.ElapsedMilliseconds < timeout));

                // A short frame is rejected before any field is parsed, so the out values stay
                // zero when this returns false.
                if (i != length)
                {
                    _logger.Debug("Receive TMCL error: wrong length");
                    return false;
                }

                var checksum = 0;
                for (var j = 0; j < 8; j++)
                {
                    checksum += buffer[j];
                }

                if (Convert.ToByte(checksum & 0xFF) != buffer[8])
                {
                    _logger.Debug("Receive TMCL error: wrong checksum!");
                    return false;
                }

                replyAddress = buffer[0];
                moduleAddress = buffer[1];
                status = buffer[2];
                commandNumber = buffer[3];
                // The reply value is big-endian like the request and is reversed back before it is
                // converted, so 00 00 03 E8 becomes 1000.
                var bytes = new byte[4];
                bytes[0] = buffer[7];
                bytes[1] = buffer[6];
                bytes[2] = buffer[5];
                bytes[3] = buffer[4];
                value = BitConverter.ToInt32(bytes, 0);

                // Only status 100 and 101 count as success; every other code, including ones not
                // listed below, makes this return false after it is logged.
                if ((status != 100) && (status != 101))
                {
                    switch (status)
                    {
                        case 1:
                            _logger.Debug("Receive TMCL error: wrong checksum!");
                            break;
                        case 2:
                            _logger.Debug("Receive TMCL error: invalid command!");
                            break;
                        case 3:
                            _logger.Debug("Receive TMCL error: wrong type!");
                            break;
                        case 4:
                            _logger.Debug("Receive TMCL error: invalid value!");
                            break;
                        case 5:
                            _logger.Debug("Receive TMCL error: Configuration EEPROM locked!");
                            break;
                        case 6:
                            _logger.Debug("Receive TMCL error: Command not available!");
                            break;
                    }

                    _logger.Debug("ReceiveTMCL: Error {0}", status);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Debug(e, "ReceiveTMCL: Exception");
                return false;
            }
        }


        /// <summary>
        /// Only called internally, sends a TMCL command and receives a TMCL reply.
        /// </summary>
        /// <param name="sendCommandNumber">TMCL command number</param>
        /// <param name="sendTypeNumber">TMCL type number</param>
        /// <param name="sendMotorNumber">TMCL motor or bank number</param>
        /// <param name="sendValue">TMCL value</param>
        /// <param name="receiveValue">TMCL return value</param>
        /// <returns>True, if a response signals a success an no error; otherwise false.</returns>
        private bool SendAndReceiveTMCLInternal(
            byte sendCommandNumber,
            byte sendTypeNumber,
            byte sendMotorNumber,
            int sendValue,
            out int receiveValue)
        {
            receiveValue = 0;

            try
            {
                // Both buffers are cleared first so that a late or stray reply from an earlier
                // exchange is not read as the answer to this command.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                // The result of SendTMCL is ignored; a failed write shows up as a receive timeout,
                // which the caller then retries.
                SendTMCL(1, sendCommandNumber, sendTypeNumber, sendMotorNumber, sendValue);
                if (!ReceiveTMCL(
                   100,
                   out var receiveReplyAddress,
                   out var receiveModuleAddress,
                   out var receiveStatus,
                   out var receiveCommandNumber,
                   out receiveValue))
                {
                    return false;
                }

                // The module address is always 1 on send and must match on reply; a reply from any
                // other module is treated as a failure and retried.
                if (receiveModuleAddress != 1)
                {
                    _logger.Debug("SendAndReceiveTMCLInternal: Moduladresse der Antwort passt nicht zur Anfrage!");
                    return false;
                }

                // A command-number mismatch is the case the retry wrapper exists for; returning
                // false here sends the whole exchange again.
                if (sendCommandNumber != receiveCommandNumber)
                {
                    _logger.Debug("SendAndReceiveTMCLInternal: Der Befehl der Antwort passt nicht zur Anfrage!");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Debug(e, "Fehler bei der Kommunikation mit dem Motor!");
                return false;
            }
        }


        /// <summary>
        /// Only called internally, sends a TMCL command and receives a TMCL reply with error workaround
        /// Attention: It was found that one error check in ReceiveTMCL returns on error ("wrong checksum")!
        /// The error status 1 only occurs in combination with a wrong received command number.
        /// Workaround: That means if the received command number does not match the sent command number, then
        /// the whole communication will be repeated max. three times.
        /// </summary>
        /// <param name="sendCommandNumber">TMCL command number</param>
        /// <param name="sendTypeNumber">TMCL type number</param>
        /// <param name="sendMotorNumber">TMCL motor or bank number</param>
        /// <param name="sendValue">TMCL value</param>
        /// <param name="receiveValue">TMCL return value</param>
        /// <returns>True, if a response signals a success an no error; otherwise false.</returns>
        private bool SendAndReceiveTMCL(
            byte sendCommandNumber,
            byte sendTypeNumber,
            byte sendMotorNumber,
            int sendValue,
            out int receiveValue)
        {
            // Three attempts in all, with 100 ms between them, so a command that never succeeds
            // blocks for about 3 × (100 ms receive timeout + 100 ms sleep) minus the last sleep,
            // roughly 500 ms.
            var repetitions = 3;

            while (!SendAndReceiveTMCLInternal(
                      sendCommandNumber,
                      sendTypeNumber,
                      sendMotorNumber,
                      sendValue,
                      out receiveValue))
            {
                repetitions--;
                if (repetitions == 0)
                {
                    _logger.Debug("SendAndReceiveTMCL: Maximum repetitions reached!");
                    return false;
                }

                // The pause gives the board time to finish any pending output before both buffers
                // are cleared on the next attempt.
                Thread.Sleep(100);
            }

            return true;
        }



        /// <summary>
        /// Reads the firmware version of a motor control board.
        /// </summary>
        /// <param name="version">Firmware version as integer.</param>
        /// <returns>True, if success; otherwise false.</returns>
        public bool GetVersion(out int version)
        {
            // Command 136, type 1; the reply value is what is stored as the version.
            return SendAndReceiveTMCL(136, 1, 0, 0, out version);
        }

        /// <summary>
        /// Reads the value of an axis parameter.
        /// </summary>
        /// <param name="type">Axis parameter to read.</param>
        /// <param name="value">Value to read.</param>
        /// <returns>True, if success; otherwise false.</returns>
        public bool GetAxisParameter(byte type, out int value)
        {
            return SendAndReceiveTMCL(6, type, 0, 0, out value);
        }

        /// <summary>
        /// Writes the value of an axis parameter.
        /// </summary>
        /// <param name="type">Axis parameter to set.</param>
        /// <param name="value">Value to set.</param>
        /// <returns>True, if success; otherwise false.</returns>
        public bool SetAxisParameter(byte type, int value)
        {
            return SendAndReceiveTMCL(5, type, 0, value, out _);
        }

        /// <summary>
        /// Reads the value of a user variable.
        /// </summary>
        /// <param name="type">User variable to read.</param>
        /// <param name="value">Value to read.</param>
        /// <returns>True, if success; otherwise false.</returns>
        public bool GetUserVariable(byte type, out int value)
        {
            // User variables use command 10 to read and 9 to write, with bank 2 in the motor
            // field; axis parameters use 6 and 5 with motor 0.
            return SendAndReceiveTMCL(10, type, 2, 0, out value);
        }

        /// <summary>
        /// Writes the value of a user variable.
        /// </summary>
        /// <param name="type">User variable to write.</param>
        /// <param name="value">Value to set.</param>
        /// <returns>True, if success; otherwise false.</returns>
        public bool SetUserVariable(byte type, int value)
        {
            return SendAndReceiveTMCL(9, type, 2, value, out _);
        }

        /// <summary>
        /// Set the motor to run to a specified relative or absolute position using the on-board ramp generator.
        /// The trapezodial speed ramp as well as the direction is calculated automatically.
        /// The maximum velocity and acceleration parameters are taken into account.
        /// </summary>
        /// <param name="type">position type 0 ... absolute position, 1 ... relative position</param>
        /// <param name="value">absolute encoder position to move to</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool MovePosition(byte type, int value)
        {
            // Command 4; type 0 is absolute and 1 is relative, as documented above.
            return SendAndReceiveTMCL(4, type, 0, value, out _);
        }

        /// <summary>
        /// stops the motor using an abrupt or soft stop as configured
        /// before with softstop flag
        /// </summary>
        /// <returns>true if SUCCESS else false</returns>
        public bool MotorStop()
        {
            return SendAndReceiveTMCL(3, 0, 0, 0, out _);
        }

        /// <summary>
        /// Command 15 reads an input of the given type from the given bank; GetNTCTemperature uses
        /// bank 1 with the ADC channel as type.
        /// </summary>
        public bool GIO(byte type, byte bank, out int value)
        {
            return SendAndReceiveTMCL(15, type, bank, 0, out value);
        }

        /// <summary>
        /// Sets the current available to the motor params 6,7 and 140
        /// </summary>
        /// <param name="maxCurrent">maximum available current set for motor operation  in [mA]</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool SetMaxCurrent(int maxCurrent)
        {
            byte maxCurrent_id = 11;
            // Axis parameter 11 takes the current in mA, so Initialization multiplies amperes by
            // 1000 before calling this.
            return SetAxisParameter(maxCurrent_id, maxCurrent);
        }

        /// <summary>
        /// Sets the torque for axis parameter nr. 30
        /// </summary>
        /// <param name="targetTorque">desired torque value to be set</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool SetTorque(int targetTorque)
        {
            byte targetTorque_id = 30;
            return SetAxisParameter(targetTorque_id, targetTorque);
        }

        /// <summary>
        /// updates the velocity information of actual velocity
        /// </summary>
        /// <param name="actualVelocity">actual velocity set in [pps]</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool GetVelocity(out int actualVelocity)
        {
            byte actualVelocity_id = 42;
            return GetAxisParameter(actualVelocity_id, out actualVelocity);
        }

        /// <summary>
        /// sets the velocity information of target velocity
        /// </summary>
        /// <param name="targetVelocity">target velocity set in [pps]</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool SetVelocity(int targetVelocity)
        {
            byte targetVelocity_id = 40;
            return SetAxisParameter(targetVelocity_id, targetVelocity);
        }

        /// <summary>
        /// Sets the maximum velocity information for the motor
        /// </summary>
        /// <param name="maxVelocity">maximum velocity set in [pps]</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool SetMaxVelocity(int maxVelocity)
        {
            byte maxVelocity_id = 43;
            return SetAxisParameter(maxVelocity_id, maxVelocity);
        }

        /// <summary>
        /// Sets the acceleration for the motor
        /// </summary>
        /// <param name="acceleration">acceleration set in [pps^2]</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool SetAcceleration(int acceleration)
        {
            byte maxAcceleration_id = 44;
            return SetAxisParameter(maxAcceleration_id, acceleration);
        }

        /// <summary>
        /// Enables or disables the velocity ramp of the motor
        /// </summary>
        /// <param name="enableVelocityRamp">false or 0 ... velocity ramp disabled, true or 1 ... velocity ramp enabled</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool SetVelocityRamp(int enableVelocityRamp)
        {
            byte maxVelocityRamp_id = 45;
            return SetAxisParameter(maxVelocityRamp_id, enableVelocityRamp);
        }

        /// <summary>
        /// updates the information of actual position
        /// </summary>
        /// <param name="value">actual position in [steps]</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool GetActualPosition(out int value)
        {
            byte getActualPosition_id = 52;
            return GetAxisParameter(getActualPosition_id, out value);
        }

        /// <summary>
        /// sets the information of actual position
        /// </summary>
        /// <param name="value">actual position in [steps]</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool SetActualPosition(int value)
        {
            byte actualPosition_id = 52;
            // Writing parameter 52 redefines the current position without moving the motor, which
            // is how a zero point is set.
            return SetAxisParameter(actualPosition_id, value);
        }

        /// <summary>
        /// updates the state information
        /// </summary>
        public bool GetStateByte(out int state)
        {
            // User variable 0 holds the bit-coded state that MotorService.EvaluationStatusFlag
            // decodes.
            return GetUserVariable(0, out state);
        }

        /// <summary>
        /// sets the state information
        /// </summary>
        /// <param name="state">state byte</param>
        /// <returns>true if SUCCESS else false</returns>
        public bool SetStateByte(int state)
        {
            return SetUserVariable(0, state);
        }
    }
}
