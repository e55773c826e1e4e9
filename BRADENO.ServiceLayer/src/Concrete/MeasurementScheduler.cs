/*
 * Decides on each call which measurement channels to read, so that some sensor types are read
 * every cycle and others only every few cycles. One of the two SetSensorPriorities overloads fills
 * the static priority and mode fields. GetMeasurementChannels then reads those fields together
 * with a static cycle counter that runs from 1 to 10. A sensor is picked when the counter modulo
 * its type's priority is zero, or, for KI, KII, EI and EII, when it equals that type's mode value.
 * All state is static, so every caller shares one schedule, and a priority overload must run first
 * because the fields start at zero.
 */
using BRADENO.BusinessObjects;
using SELDANOR.Drivers;

namespace BRADENO.ServiceLayer.Concrete
{
    internal class MeasurementScheduler
    {

        /// <summary>
        /// Resets every priority to 1 and every mode to 0, so each sensor type handled below is
        /// picked on every cycle: counter % 1 is always 0, which also matches the zero modes of KI,
        /// KII, EI and EII.
        /// </summary>
        public static void SetSensorPriorities()
        {
            _prioA = 1;
            _prioB = 1;
            _prioBII = 1;
            _prioH = 1;
            _prioHII = 1;
            _prioX = 1;
            _prioY = 1;
            _prioD = 1;
            _prioI = 1;
            _prioT = 1;
            _prioE = 1;
            _prioK = 1;
            _prioT4Pkt = 1;
            _prioKal = 1;
            _prioEnc = 1;
            _prioV = 1;
            _prioKal4Pkt = 1;
            _prioL = 1;
            _prioS = 1;
            _prioKI = 1;
            _prioKII = 1;
            _prioSincaX = 1;
            _prioSincaY = 1;
            _prioSincaZ = 1;
            _prioSincmX = 1;
            _prioSincmY = 1;
            _prioSincmZ = 1;
            _prioSincAz = 1;
            _prioSincEl = 1;
            _prioSincRo = 1;
            _prioQ = 1;
            _prioU = 1;
            _modeKI = 0;
            _modeKII = 0;
            _prioEI = 1;
            _prioEII = 1;
            _modeEI = 0;
            _modeEII = 0;
        }

        /// <summary>
        /// Builds the probe-dependent schedule: it starts from 1 for most types, 3 for E and 2 for
        /// KI, KII, EI and EII, then raises some types according to orientation and exMode. The
        /// cycle counter is left untouched, so the new priorities take effect at whatever point of
        /// the 1 to 10 round it has reached.
        /// </summary>
        public static void SetSensorPriorities(Sondeninfo probeInfo, Orientierung probeOrientation, bool exMode)
        {
            _prioA = 1;
            _prioB = 1;
            _prioBII = 1;
            _prioH = 1;
            _prioHII = 1;
            _prioX = 1;
            _prioY = 1;
            _prioD = 1;
            _prioI = 1;
            _prioT = 1;
            // With the counter running 1 to 10, a priority of 3 picks E at counts 3, 6 and 9, so
            // the gap from 9 to the next 3 is four calls rather than three.
            _prioE = 3;
            _prioK = 1;
            _prioT4Pkt = 1;
            _prioKal = 1;
            _prioEnc = 1;
            _prioV = 1;
            _prioKal4Pkt = 1;
            _prioL = 1;
            _prioS = 1;
            // A priority of 2, together with the modes set at the end, makes KI and EI read on
            // even counts and KII and EII on odd counts, so each pair alternates.
            _prioKI = 2;
            _prioKII = 2;
            _prioEI = 2;
            _prioEII = 2;
            _prioSincaX = 1;
            _prioSincaY = 1;
            _prioSincaZ = 1;
            _prioSincmX = 1;
            _prioSincmY = 1;
            _prioSincmZ = 1;
            _prioSincAz = 1;
            _prioSincEl = 1;
            _prioSincRo = 1;
            _prioQ = 1;
            _prioU = 1;
            switch (probeOrientation)
            {
                case Orientierung.Horizontal:
                    // B already holds 1 here, so only T changes in this branch and A stays at 1.
                    if(probeInfo.HorizUmschlag90Gradlinks == true)
                    {
                        _prioB = 1;
                        _prioT = 10;
                    }
                    else
                    {
                        // Priority 5 picks A at counts 5 and 10; priority 10 picks T only at count
                        // 10, once per round.
                        _prioA = 5;
                        _prioT = 10;
                    }
                    break;
                case Orientierung.Vertikal:
                    // Same spacing as in the horizontal case, applied to H instead of A.
                    _prioH = 5;
                    _prioT = 10;
                    break;
                // VertikalOderHorizontal and any other value keep the defaults set above.
                case Orientierung.VertikalOderHorizontal:
                    break;
                default:
                    break;
            }
            // Without exMode these four types drop to once per round: with priority 10, KI and EI
            // match only at count 10, and KII and EII (mode 1) match only at count 1.
            if (exMode == false)
            {
                _prioKI = 10;
                _prioKII = 10;
                _prioEI = 10;
                _prioEII = 10;
            }
            // In this method those four priorities are always 2 or 10, so every condition here
            // holds. KII and EII get mode 1 so they fall on different counts from KI and EI.
            if (_prioKI > 1)
                _modeKI = 0;
            if (_prioKII > 1)
                _modeKII = 1;
            if (_prioEI > 1)
                _modeEI = 0;
            if (_prioEII > 1)
                _modeEII = 1;
        }


        /// <summary>
        /// Returns the channels to read this cycle, in the order availableSensors yields them,
        /// followed by -1; if nothing is due, the result is just { -1 }. A zero priority reached
        /// here makes the modulo throw DivideByZeroException, so priorities must be set first. Each
        /// call advances the shared counter by one.
        /// </summary>
        public static int[] GetMeasurementChannels(Sensors availableSensors)
        {
            List<int> channelList = new List<int>();
            // Wraps the counter back to 1 before use, so inside the loop it always lies between 1
            // and 10; the increment at the end can leave it at 11 until the next call.
            if (_cycleCounter > 10)
            { _cycleCounter = 1; }


            foreach (Sensor s in availableSensors)
            {
                switch (s.Sensortyp)
                {
                    // Each case tests the counter against its type's own priority. For example,
                    // with priority 5 and counter 10, 10 % 5 is 0 and the channel is added.
                    case Sensortyp.aX:
                        if (_cycleCounter % _prioSincaX == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.aY:
                        if (_cycleCounter % _prioSincaY == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.aZ:
                        if (_cycleCounter % _prioSincaZ == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.mX:
                        if (_cycleCounter % _prioSincmX == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.mY:
                        if (_cycleCounter % _prioSincmY == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.mZ:
                        if (_cycleCounter % _prioSincmZ == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.Az:
                        if (_cycleCounter % _prioSincAz == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.El:
                        if (_cycleCounter % _prioSincEl == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.Ro:
                        if (_cycleCounter % _prioSincRo == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.A:
                        if (_cycleCounter % _prioA == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.B:
                        if (_cycleCounter % _prioB == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.BII:
                        if (_cycleCounter % _prioBII == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.H:
                        if (_cycleCounter % _prioH == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.HII:
                        if (_cycleCounter % _prioHII == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.S:
                        if (_cycleCounter % _prioS == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.L:
                        if (_cycleCounter % _prioL == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.E:
                        if (_cycleCounter % _prioE == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.T:
                        if (_cycleCounter % _prioT == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.X:
                        if (_cycleCounter % _prioX == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.Y:
                        if (_cycleCounter % _prioY == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.D:
                        if (_cycleCounter % _prioD == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.I:
                        if (_cycleCounter % _prioI == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.V:
                        if (_cycleCounter % _prioV == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    // K1 to K4 all use _prioKal4Pkt.
                    case Sensortyp.K1:
                    case Sensortyp.K2:
                    case Sensortyp.K3:
                    case Sensortyp.K4:
                        if (_cycleCounter % _prioKal4Pkt == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.K5:
                    case Sensortyp.K6:
                    case Sensortyp.K7:
                    case Sensortyp.K8:
                        // K5 to K8 share the 4-point calibration priority with K1 to K4.
                        if (_cycleCounter % _prioKal4Pkt == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.KI:
                        // Compares against the mode instead of 0: with priority 2 and mode 0,
                        // counter 4 gives 0 and KI is read, while counter 5 gives 1 and KI is
                        // skipped.
                        if (_cycleCounter % _prioKI == _modeKI)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.KII:
                        // With priority 2 and mode 1, KII is read on the odd counts that KI skips;
                        // with priority 10 and mode 1, only count 1 matches.
                        if (_cycleCounter % _prioKII == _modeKII)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.EI: 
                        if (_cycleCounter % _prioEI == _modeEI)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.EII:
                        if (_cycleCounter % _prioEII == _modeEII)
                            channelList.Add(s.Messkanal);
                        break;
                    // T1 to T4 share _prioT4Pkt, which both overloads keep at 1, so they are read
                    // on every cycle.
                    case Sensortyp.T1:
                    case Sensortyp.T2:
                    case Sensortyp.T3:
                    case Sensortyp.T4:
                        if (_cycleCounter % _prioT4Pkt == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.Q:
                        if (_cycleCounter % _prioQ == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    case Sensortyp.U:
                        if (_cycleCounter % _prioU == 0)
                            channelList.Add(s.Messkanal);
                        break;
                    // Sensor types without a case here are never scheduled.
                    default:
                        break;
                }
            }
            // -1 is appended after the selected channels on every call.
            channelList.Add(-1);
            int[] scheduledMeasurement = channelList.ToArray();
            // The counter is incremented only after the array is built, so the next call tests the
            // following count.
            _cycleCounter += 1;
            return scheduledMeasurement;
        }
        /// <summary>
        /// Shared by all callers; it starts at 1, so the first call uses count 1.
        /// </summary>
        private static int _cycleCounter = 1;
        /// <summary>
        /// Every priority starts at 0 and only gets a usable value from one of the
        /// SetSensorPriorities overloads.
        /// </summary>
        private static int _prioA = 0;
        private static int _prioB = 0;
        private static int _prioBII = 0;
        private static int _prioH = 0;
        private static int _prioHII = 0;
        private static int _prioX = 0;
        private static int _prioY = 0;
        private static int _prioD = 0;
        private static int _prioI = 0;
        private static int _prioT = 0;
        private static int _prioE = 0;
        private static int _prioK = 0;
        private static int _prioT4Pkt = 0;
        private static int _prioKal = 0;
        private static int _prioEnc = 0;
        private static int _prioV = 0;
        private static int _prioKal4Pkt = 0;
        private static int _prioL = 0;
        private static int _prioS = 0;
        private static int _prioKI = 0;
        private static int _prioKII = 0;
        private static int _prioEI = 0;
        private static int _prioEII = 0;
        private static int _prioSincaX = 0;
        private static int _prioSincaY = 0;
        private static int _prioSincaZ = 0;
        private static int _prioSincmX = 0;
        private static int _prioSincmY = 0;
        private static int _prioSincmZ = 0;
        private static int _prioSincAz = 0;
        private static int _prioSincEl = 0;
        private static int _prioSincRo = 0;
        private static int _prioQ = 0;
        private static int _prioU = 0;
        /// <summary>
        /// Mode fields hold the remainder that KI, KII, EI and EII must match; only the
        /// probe-dependent overload sets any of them to 1.
        /// </summary>
        private static int _modeKI = 0;
        private static int _modeKII = 0;
        private static int _modeEI = 0;
        private static int _modeEII = 0;
    }
}
