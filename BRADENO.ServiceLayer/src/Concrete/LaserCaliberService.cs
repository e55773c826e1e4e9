/*
 * Provides a measuring service on top of LaserCaliberCommunication. Init opens the port, stops any
 * running measurement, checks the device type, switches the sensor off and derives the distance
 * scale. Start switches streaming on and runs ReadData on a pool task. ReadData stores items by
 * angle counter and, when the counter falls back, resamples one turn into 360 distances for the
 * callback. Stop cancels the task, waits for it, then stops the device and switches the sensor
 * off. In simulation mode no port is touched and synthetic turns are produced instead. Init must
 * run before Start, and Start before Stop.
 */
using BRADENO.ServiceLayer.Abstract;
using System;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Concrete
{
    public class LaserCaliberService : ILaserCaliberService
    { 
        /// <summary>
        /// Used both as the stall limit in ReadData and as the longest time Stop waits for the
        /// reader task.
        /// </summary>
        const int MaxTimeWithoutReceive = 10000;
        const int WaitTimeAfterRestartMeasurementFailed = 1000;
        /// <summary>
        /// Device address passed to OpenCommunication and sent at the start of every frame.
        /// </summary>
        const int Address = 0x01;

        readonly LaserCaliberCommunication _laserCaliberCommunication;
        /// <summary>
        /// Filled by Init. Its LaserSensorRange feeds the distance scale factor.
        /// </summary>
        DeviceIdentification _deviceIdentification;
        public string comPort { get; set; }
        public int baudRate { get; set; }

        readonly NLog.Logger _logger = NLog.LogManager.GetLogger("LaserCaliberService");

        public LaserCaliberService()
        {
            _laserCaliberCommunication = new LaserCaliberCommunication();
        }

        #region Sart and done methods

        /// <summary>
        /// Port couldn't be closed before OpenConnection => first opened connection ignore a closed port construct 
        /// </summary>
        public bool Init(string comPort, int baudRate, double laserCaliberFactor, double laserCaliberOffset, bool simulation = false)
        {
            // Stored first so that Start, Stop and Done skip the hardware when simulating.
            Simulation = simulation;
            if (simulation)
            {
                return true;
            }

            if (!_laserCaliberCommunication.OpenCommunication(comPort, baudRate, Address))
            {
                return false;
            }
            _laserCaliberCommunication.StopMeasurements(); // No brk / unauth. measurement to reset
            if (!_laserCaliberCommunication.DeviceIdentification(out _deviceIdentification))
            {
                _laserCaliberCommunication.CloseCommunication();
                return false;
            }
            // Any other device type closes the port and fails Init.
            if (_deviceIdentification.DeviceType != 0x60)
            {
                _laserCaliberCommunication.CloseCommunication();
                return false;
            }
            // The sensor stays off until StartCaliberMeasurement switches it on.
            if (!_laserCaliberCommunication.WriteParameterSensorOnOff(false))
            {
                _laserCaliberCommunication.CloseCommunication();
                return false;
            }
            _laserSensorOffset = laserCaliberOffset;
            // Scales raw counts to distance. Example: factor 1.0 and range 100 → 100 / 16384 ≈
            // 0.0061 per count, so a raw 8192 becomes 50 + offset.
            _laserSensorFactor = laserCaliberFactor * _deviceIdentification.LaserSensorRange / 16384.0; //  2^12*4
            return true;
        }

        /// <summary>
        /// Port couldn't be closed before OpenConnection => first opened connection ignore a closed port construct 
        /// </summary>
        public bool Done()
        {
            // The result reflects only closing the port. The stop result is ignored, and the stop
            // takes one second.
            if (Simulation)
            {
                return true;
            }
            _laserCaliberCommunication.StopMeasurements();
            return _laserCaliberCommunication.CloseCommunication();
        }

        /// <summary>
        /// Scan steps are read (four round trips) and written only when they differ, then the
        /// sensor is switched on and streaming starts. Each step returns false at the first
        /// failure, and earlier steps stay applied. It is also called from the reader thread on
        /// restart.
        /// </summary>
        public bool StartCaliberMeasurement()
        {
            if (!_laserCaliberCommunication.ReadParameterScanStepsCount(out uint scanStepsCount))
            {
                return false;
            }
            if (scanStepsCount != 0x7ffffffe) // max and default laser automatic setting
            {
                if (!_laserCaliberCommunication.WriteParameterScanStepsCount(0x7ffffffe))
                {
                    return false;
                }
            }
            if (!_laserCaliberCommunication.WriteParameterSensorOnOff(true))
            {
                return false;
            }
            if (!_laserCaliberCommunication.StartMeasurements())
            {
                return false;
            }
            return true;            
        }

        /// <summary>
        /// can be executed by round the Laser cyclic
        /// </summary>
        /// <returns></returns>
        public bool RestartCaliberMeasurement()
        {
            // Repeats the start sequence without stopping first. Its sends clear any input still
            // buffered.
            return StartCaliberMeasurement();
        }
        #endregion

        #region Methods for reading

        /// <summary>
        /// Used only by the simulation, which centres values at 72 − 1.7185 = 70.2815.
        /// </summary>
        const double DiameterMax = 72.0; // usually only 70.2815

        private void ProcessDataSimulation(CallbackTurn newDataCallback)
        {
            // The seed is the low 16 bits of the current tick count.
            var rnd = new Random(Convert.ToInt32(DateTime.UtcNow.Ticks & 0xffff));
            var dataTurn = new DataTurn()
            {
                StartTime = DateTime.UtcNow,
                EndTime = DateTime.UtcNow.AddMilliseconds(250),
                Distances = new double[360]
            };
            for (int i = 0; i <= 359; i++)
            {
                // Base value ± 0.25 noise, plus a bump for i = 171..189 that adds 10 − |i − 180|:
                // +10 at 180, falling to +1 at 171 and 189.
                dataTurn.Distances[i] = DiameterMax - 1.7185 + 0.5 * rnd.NextDouble() - 0.25 + (i > 170 && i < 190 ? 10 - Math.Abs(i - 180) : 0);
            }
            newDataCallback(dataTurn);
        }

        /// <summary>
        /// attention dataTurn contains some turn amount of elements - one full turn is needed
        /// </summary>
        private void ProcessData(ref DataItem[] dataTurn, int startIdx, int endIdx, CallbackTurn newDataCallback)
        {
            try
            {
                // Only a run whose first angle counter is 0 or 1 is used. A run that started
                // mid-turn is dropped without a callback.
                if (startIdx > 1)
                {
                    return;
                }
                // Samples in the run. Fewer than 363 is not a full turn, so nothing is produced.
                int cnt = endIdx - startIdx + 1;
                if (cnt < 363)
                {
                    return;
                }

                // 363 or 364 samples pass unchanged. More are cut to 363. Example: a run 0..727
                // gives cnt 728, which becomes 363 with endIdx 362.
                if (cnt > 364)
                {
                    cnt = 363;
                    endIdx = startIdx + cnt - 1; // one turn is needed
                    _logger.Debug("AngleCounter in range {0}..{1} - second turn discarded", startIdx, endIdx);
                }

                var dataTurn2 = new DataTurn()
                {
                    StartTime = dataTurn[startIdx].Time,
                    EndTime = dataTurn[endIdx].Time,
                    Distances = new double[360]
                };

                // Output slot i is taken at position startIdx + i × cnt / 360 and linearly
                // interpolated between its two neighbouring samples. Example: cnt 363, startIdx 1,
                // i = 100 → 101.833, so 0.167 of item 101 plus 0.833 of item 102.
                var fracToTurn = cnt / 360.0;
                var startIdxToTurn = startIdx;
                var correctionAngleCounter = 33;
                for (int i = 0; i <= 359; i++)
                {
                    var idxBothSideF = fracToTurn * i + startIdxToTurn; 
                    int idxLower = Convert.ToInt32(Math.Floor(idxBothSideF));
                    int idxUpper = idxLower + 1;
                    var distL = (idxUpper - idxBothSideF) * dataTurn[idxLower].LaserSensor;
                    var distH = (idxBothSideF - idxLower) * dataTurn[idxUpper].LaserSensor;
                    var distLH = distL + distH;
                    // The output is rotated by 33 slots, so sample i = 350 lands in slot 23.
                    dataTurn2.Distances[(i + correctionAngleCounter) % 360] = _laserSensorFactor * distLH + _laserSensorOffset; 
                }                
                newDataCallback(dataTurn2);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception");
            }
        }

        private void ReadDataSimulation(CallbackTurn callbackTurn, System.Threading.CancellationToken cancelToken)
        {
            do
            {
                // Sleeps before producing, so the first synthetic turn arrives after 250 ms.
                // Cancellation is checked only after each turn.
                System.Threading.Thread.Sleep(250);
                ProcessDataSimulation(callbackTurn);
            } while (!cancelToken.IsCancellationRequested);
        }

        /// <summary>
        /// Runs on a pool thread at highest priority, which the finally block restores. Items are
        /// stored by AngleCounter (0..728) in dataTurn. Slots are overwritten, not cleared, so an
        /// index skipped in a turn still holds an item from an earlier turn. ProcessData and the
        /// callback run on this thread, so a slow callback delays reading.
        /// </summary>
        private void ReadData(CallbackTurn callbackTurn, System.Threading.CancellationToken cancelToken)
        {
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
            try
            {
                var dataTurn = new DataItem[730];
                var enableWaitForZeroAngleCounter = true; 
                var lastAngleCounter = 0;
                int startIdx = 1;

                var lastReadDataBunchLocalTime = DateTime.UtcNow;
                do
                {
                    if (_laserCaliberCommunication.ReceiveDataBunchAvailable())
                    {
                        if (!_laserCaliberCommunication.ReceiveDataBunch(out byte cnt, out DataItem[] dataBunch))
                        {
                            _logger.Debug(" DataBunch completely discarded");
                            // If discarding fails, the reader exits, and the task completes while
                            // streaming continues on the device.
                            if (!_laserCaliberCommunication.DiscardBuffers())
                            {
                                return;
                            }
                            continue; // error in this measure in this track
                        }
                        // The stall timer is reset only by a successfully read bunch.
                        lastReadDataBunchLocalTime = DateTime.UtcNow;

                        foreach (var dataItem in dataBunch)
                        {
                            if (!enableWaitForZeroAngleCounter)
                            {
                                // A falling angle marks a new turn. Example: counters …727, 728, 0
                                // → the run from startIdx to 728 is processed, and a new run
                                // starts at 0.
                                if (dataItem.AngleCounter < lastAngleCounter) // Clamp - next measurement
                                {                                    
                                    var startIdx2 = startIdx;
                                    var endIdx2 = lastAngleCounter;
                                    ProcessData(ref dataTurn, startIdx2, endIdx2, callbackTurn);
                                    // should be 363 or more - other track and should be processed

                                    startIdx = dataItem.AngleCounter;
                                }
                            }
                            else
                            {
                                // The first item after Start or a restart only sets where the run
                                // begins, with no turn processed.
                                startIdx = dataItem.AngleCounter;
                            }
                            lastAngleCounter = dataItem.AngleCounter;
                            dataTurn[dataItem.AngleCounter] = dataItem;
                            enableWaitForZeroAngleCounter = false;
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1);
                        // After 10 s without a complete bunch, the measurement is restarted. On
                        // failure, the timer is not reset, so another restart is tried after each
                        // 1 s pause.
                        if ((DateTime.UtcNow - lastReadDataBunchLocalTime).TotalMilliseconds > MaxTimeWithoutReceive)
                        {
                            _logger.Debug("No DataBunch in certain time => Restart measurement");

                            if (RestartCaliberMeasurement())
                            {
                                // Re-arms the first-item handling, so the new run begins at the
                                // next item received.
                                enableWaitForZeroAngleCounter = true;
                                lastReadDataBunchLocalTime = DateTime.UtcNow;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(WaitTimeAfterRestartMeasurementFailed);
                            }
                        }
                    }
                } while (!cancelToken.IsCancellationRequested);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
            }
        }
        #endregion

        #region Start and stop measurement
        public bool Start(CallbackTurn callbackTurn)
        {
            // A new token source is created on each Start, and Stop disposes it after a successful
            // wait.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            // Simulation
            if (Simulation)
            {                
                ReadDataTask = System.Threading.Tasks.Task.Run(() => { ReadDataSimulation(callbackTurn, cancellationToken); }, cancellationToken);
                return true;                
            }

            // The device is started synchronously, so a failure returns false before any reader
            // task exists.
            if (!StartCaliberMeasurement())
            {
                return false;
            }
            ReadDataTask = System.Threading.Tasks.Task.Run(() => { ReadData(callbackTurn, cancellationToken); }, cancellationToken);
            return true;
        }

        public bool Stop()
        {
            // Cancellation only stops the reader loop at its next check, because a blocking serial
            // read is not interrupted.
            _cancellationTokenSource!.Cancel();
            try
            {
                // Waits up to 10 s. A timeout is not treated as failure. An exception returns
                // false before the device is stopped or switched off.
                ReadDataTask!.Wait(MaxTimeWithoutReceive);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception e)
            {
                _logger.Error(e, "ReadDataTask.Wait() with Exception");
                return false;
            }
            _cancellationTokenSource.Dispose();

            // Simulation
            if (Simulation)
            {
                return true;
            }

            // Stops streaming (blocking for one second), then switches the sensor off. The first
            // failure returns false.
            if (!_laserCaliberCommunication.StopMeasurements())
            {
                return false;
            }
            if (!_laserCaliberCommunication.WriteParameterSensorOnOff(false))
            {
                return false;
            }
            return true;
        }

        System.Threading.CancellationTokenSource? _cancellationTokenSource;
        System.Threading.Tasks.Task? ReadDataTask;
        /// <summary>
        /// Zero until Init sets it, so distances before Init reduce to the offset.
        /// </summary>
        double _laserSensorFactor = 0.0;
        double _laserSensorOffset = 0.0;
        bool Simulation = false;
        #endregion
    }
}
