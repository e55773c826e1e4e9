/*
 * Runs a live measurement that shows probe readings without saving them. StartMeasurementAsync
 * opens the probe on a worker task, builds channel requests for the level's orientation and
 * refreshes the series' sensors. OpenMeasurementAsync then builds an MSequence and starts Measure
 * on background tasks. Each Measure cycle sets sensor priorities, runs the next probe command and
 * reads every channel through CallbackMValuesView, which adjusts each reading, displays it and
 * stores it per channel. CloseMeasurement cancels the shared token source to stop the loop, resets
 * a T4 probe and closes the device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Resources;
using NLog;
using Ninject;
using SELDANOR.Drivers;
using CommunityToolkit.Mvvm.Messaging;

namespace BRADENO.ServiceLayer.Concrete
{
    public partial class LiveViewService : ILiveViewService, IDisposable
    {
        private readonly IMessenger _messenger;
        /// <summary>
        /// Log entries from this service appear under the logger name given here, not under the
        /// class name.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger("LiveViewWindowViewModel");
        private readonly IDriverService _driverService;
        private readonly IMessageBox _messageBox;

        /// <summary>
        /// Both state callbacks must be set before a measurement opens, because their Invoke
        /// methods are turned into delegates when the MSequence is built, and a null callback
        /// throws there.
        /// </summary>
        public UpdateCurrentState CallbackUpdateCurrentState { get; set; }
        public GotoCurrent CallbackTableGotoCurrentDepth { get; set; }
        /// <summary>
        /// Invoked once for every reading, on the thread running the Measure loop.
        /// </summary>
        public DisplayValue CallbackDisplayValue { get; set; }

        /// <summary>
        /// Holds the latest reading per measuring channel (Messkanal). It is cleared at each start
        /// and filled by CallbackMValuesView, so GetMeasuredValueDelegate sees the adjusted values.
        /// </summary>
        private readonly Dictionary<int, MesswertRec> _measuredValues = new Dictionary<int, MesswertRec>();

        private MSequence _mSequence;
        private readonly MSeries _currentMSeries;
        private readonly MLevel _currentMLevel;
        private bool _timeoutRequest = false;
        /// <summary>
        /// Replaced each time a Measure task is launched, so CloseMeasurement always cancels the
        /// most recently started loop.
        /// </summary>
        private CancellationTokenSource _measurementTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Latest raw readings per axis, used to swap axes on XY probes; they are not reset when a
        /// new measurement starts.
        /// </summary>
        private double mTempA;
        private double mTempB;
        private double mTempX;
        private double mTempY;

        /// <summary>
        /// The driver service is resolved from the standard Ninject kernel rather than taken as a
        /// parameter.
        /// </summary>
        public LiveViewService(MSeries ms, MLevel ml, IMessenger messenger, IMSeriesDataService mSeriesDataService, IMessageBox messageBox, IConfigurationDataService configurationDataService)
        {
            this._messenger = messenger;
            this._driverService = BusinessObjects.NinjectKernel.GetStandardKernel().Get<IDriverService>();
            this._currentMLevel = ml;
            this._currentMSeries = ms;
            this._messageBox = messageBox;
        }

        /// <summary>
        /// Set true in OpenMeasurementAsync and reset only by CloseMeasurement, so
        /// StartMeasurementAsync refuses to run again until the measurement has been closed.
        /// </summary>
        public bool Measuring { get; private set; }

        /// <summary>
        /// The live view only shows readings and saves none.
        /// </summary>
        private Task<bool> SaveMeasuredValuesDelegate(double currentDepth, int measurementRound) => Task.FromResult(false);

        /// <summary>
        /// Returns the latest stored reading of the first sensor with the given type. If there is
        /// no such sensor or its channel has not reported yet, it logs an error and returns false
        /// with value 0.
        /// </summary>
        private bool GetMeasuredValueDelegate(Sensortyp sensortyp, out double value)
        {
            Sensor s = _currentMSeries.Sensors.FirstOrDefault(x => x.Sensortyp == sensortyp);

            if (s != null && _measuredValues.ContainsKey(s.Messkanal))
            {
                value = _measuredValues[s.Messkanal].Messwert;
                return true;
            }

            _logger.Error("GetMeasuredValue failed for {0}, sensor is null: {1}, _measuredValues.Count: {2} ",
                sensortyp, s == null, _measuredValues.Count);
            value = 0;
            return false;
        }

        /// <summary>
        /// Opens a measurement
        /// </summary>
        private async Task OpenMeasurementAsync()
        {
            _logger.Info("Measurement started...");
            // The sequence is rebuilt on every call, even before the Measuring check below returns
            // early.
            _mSequence = new MSequence(this._currentMSeries, this._currentMLevel.CalibrationDiameter,
                this._currentMSeries.StateCurrentDepth, this._currentMSeries.StateCurrentMeasurementRound,
                CallbackUpdateCurrentState.Invoke, CallbackTableGotoCurrentDepth.Invoke, SaveMeasuredValuesDelegate,
                GetMeasuredValueDelegate, _driverService);

            var ok = true;

            if (Measuring)
                return;

            Measuring = true;

            if (ok)
            {
                // KAL4 and KAL8 probes first run one non-continuous cycle and wait for it to
                // finish before the continuous loop starts: the count of 1 drops to 0 after the
                // cycle, and the loop breaks.
                if (_driverService.IsKAL4Probe || _driverService.IsKAL8Probe)
                {
                    _measurementTokenSource = new CancellationTokenSource();
                    await Task.Factory.StartNew(() => Measure(false, _measurementTokenSource.Token), _measurementTokenSource.Token).ConfigureAwait(false);
                }
            }

            if (ok)
            {
                _measurementTokenSource = new CancellationTokenSource();
                // Not awaited, so the method returns as soon as the continuous loop is scheduled;
                // the loop runs until CloseMeasurement cancels the token.
                Task.Factory.StartNew(() => Measure(true, _measurementTokenSource.Token), _measurementTokenSource.Token)
                    .ContinueWith(t =>
                           {
                               _logger.Error(t.Exception);
                           }, TaskContinuationOptions.OnlyOnFaulted);
            }

            if (!ok)
                await CloseMeasurement(true);
        }

        /// <summary>
        /// Starts a measurement according to a state
        /// </summary>
        public async Task<Result> StartMeasurementAsync()
        {
            // Order: reject if already measuring, clear old readings, open the probe, build
            // channel info and sensors, then open the measurement.
            var result = new Result();
            _logger.Info("Starting Measurement...");
            if (Measuring)
            {
                result.ResultType = ResultTypes.Error;
                result.ErrorMessage = UserNotifications.MeasurementAlreadyStarted;
                _logger.Warn(result.ErrorMessage);
                return result;
            }

            // Clearing stops readings from a previous run from satisfying lookups before the new
            // channels report.
            _measuredValues.Clear();
            var ok = true;
            _driverService.TestDriversLoaded();
            var startMeasurement = false;
            // If OpenProbe throws, the await below rethrows, and the catch shows the dialog and
            // fills the error result. If it returns false instead, no dialog is shown and the
            // result keeps its initial type.
            var s = Task<bool>.Factory.StartNew(() => _driverService.OpenProbe());
            s.ContinueWith(t =>
                {
                    _logger.Error(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            try
            {
                ok = await s.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var dialogMessage = AppResources.ProbeCouldNotInitialize;
                await _messageBox.ShowDialogAsync(
                    dialogMessage,
                    BusinessObjects.Messages.NotificationType.Error, BusinessObjects.Enums.DialogType.Notification);
                result.ErrorMessage = ex.Message;
                result.ResultType = ResultTypes.Error;
                result.Exception = ex;
                ok = false;
            }

            try
            {
                if (ok)
                {
                    // The sensors are refreshed from the request built for the current level's
                    // orientation, so the channel set follows that orientation.
                    _driverService.CreateKanalinfosRequest(_currentMLevel.Orientation);
                    _currentMSeries.UpdateSensors(_driverService.KanalinfosRequest);
                    _logger.Debug("UpdateSensors...finished");

                    _currentMSeries.Date = System.DateTime.Now;

                    startMeasurement = true;
                }
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                result.ResultType = ResultTypes.Error;
                result.Exception = e;
                ok = false;
            }
            finally
            {
                // startMeasurement is true only if every setup step succeeded, so any failed probe
                // open or setup exception closes the device here.
                if (!startMeasurement)
                {
                    _driverService.CloseDevice();
                }
            }

            // Success is reported only after OpenMeasurementAsync returns, which for KAL probes
            // includes the completed first cycle.
            if (ok)
            {
                await OpenMeasurementAsync().ConfigureAwait(false);
                result.ResultType = ResultTypes.Success;
            }

            _logger.Info("Starting Measurement...finished");
            return result;
        }

        /// <summary>
        /// Always returns true and leaves Measuring false. Errors while resetting or closing are
        /// only logged.
        /// </summary>
        public async Task<bool> CloseMeasurement(bool measurementFinished = false)
        {
            try
            {
                // Cancelling only signals the loop, which checks the token at the end of each
                // cycle, so a cycle already in progress still finishes its read.
                _measurementTokenSource.Cancel();
                // A T4 probe is moved back to its reset position, with a progress indicator shown
                // while the queued commands run, before the device is closed.
                if (_driverService.IsT4Probe)
                {
                    _messenger.Send(new ProgressInformationMessage()
                    {
                        ProgressBarState = ProgressBarStates.Show,
                        ProgressMessage = UserNotifications.WaitingT4
                    });
                    _driverService.ResetT4Position();
                    _driverService.ExecuteAllCommands();
                    _messenger.Send(new ProgressInformationMessage()
                    {
                        ProgressBarState = ProgressBarStates.Hide
                    });
                }

                _logger.Info("Closing Measurement");
                _driverService.CloseDevice();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            finally
            {
                Measuring = false;
            }

            return true;
        }

        /// <summary>
        /// The method runs in a loop as long as we are measuring
        /// </summary>
        private void Measure(bool continuous, CancellationToken token, int numberOfMeasurementCycles = 1)
        {
            // When continuous, the loop repeats until cancelled. Otherwise it runs
            // numberOfMeasurementCycles cycles: for example, with 3 it counts down 2, 1, 0 and
            // breaks after the third cycle, unless cancellation ends it sooner.
            _logger.Debug("Measuring continuous: {0}, numberOfMeasurementCycles: {1}", continuous,
                numberOfMeasurementCycles);
            try
            {
                if (_currentMSeries == null)
                    throw new ArgumentNullException("MSeries may not be null!");

                do
                {
                    if (!continuous)
                    {
                        MeasurementScheduler.SetSensorPriorities();
                        numberOfMeasurementCycles--;
                    }
                    else
                    {
                        MeasurementScheduler.SetSensorPriorities();
                    }

                    int resultProbeCommand;
                    // A failed probe command is reported to the user with its result code, but the
                    // cycle still goes on to read values.
                    if (!_driverService.ExecuteNextCommand(out resultProbeCommand))
                    {
                        var errorMessage = string.Format(UserNotifications.ErrorExecuteProbeCommand, resultProbeCommand);
                        _messenger.Send(new UserNotificationMessage()
                        {
                            Message = errorMessage,
                            Type = NotificationType.Error
                        });
                    }

                    ReadAllMValues(new CallbackSensors(CallbackMValuesView));

                    // Only logged here; the while condition below is what ends the loop.
                    if (token.IsCancellationRequested)
                    {
                        _logger.Debug("Measuring...cancelled.");
                    }

                    if (!continuous && numberOfMeasurementCycles <= 0)
                    {
                        break;
                    }
                } while (!token.IsCancellationRequested);
            }
            catch (Exception e)
            {
                // Any exception ends the loop and is only logged; Measuring stays true until
                // CloseMeasurement runs.
                _logger.Error(e);
            }
        }

        public void CallbackMValuesView(int index, MesswertRec messwertRec)
        {
            // On T4 probes, each of the four point categories (0°, 90°, 180° and 270°) gets its
            // configured offset, read fresh from the configuration for every reading. For example,
            // a raw 1.25 at the 90° point with T4Offset[1] = 0.05 becomes 1.30.
            if (_driverService.IsT4Probe)
            {
                var config = BusinessObjects.NinjectKernel.GetStandardKernel().Get<IConfigurationDataService>().Get();
                switch (messwertRec.Kategorie)
                {
                    case Konstanten.KTT4Pkt_0:
                        messwertRec.Messwert += config.T4Offset[0];
                        break;
                    case Konstanten.KTT4Pkt_90:
                        messwertRec.Messwert += config.T4Offset[1];
                        break;
                    case Konstanten.KTT4Pkt_180:
                        messwertRec.Messwert += config.T4Offset[2];
                        break;
                    case Konstanten.KTT4Pkt_270:
                        messwertRec.Messwert += config.T4Offset[3];
                        break;
                }
            }

            // On XY probes the axes are only swapped from the second round on. Each case first
            // keeps its raw reading in a temp field and then, for 90° left turnover, shows the
            // partner axis's last stored raw reading. For example, Winkel raw 2.0 with a stored B
            // of 0.5 shows -0.5 and keeps mTempA = 2.0.
            if (_driverService.IsXYProbe && _currentMSeries.StateCurrentMeasurementRound > 1)
            {
                var ut = _currentMSeries.TurnoverType;

                switch (messwertRec.Kategorie)
                {
                    case Konstanten.KTA:
                        mTempA = messwertRec.Messwert;
                        if (ut == MPUmschlagtyp.us90Gradlinks)
                            messwertRec.Messwert = -mTempB;
                        break;
                    case Konstanten.KTB:
                        // Only one of KTB and KTBII feeds the B slot, chosen by UseB0; the other
                        // category passes through unchanged.
                        if (_currentMSeries.UseB0)
                        {
                            mTempB = messwertRec.Messwert;
                            if (ut == MPUmschlagtyp.us90Gradlinks)
                                messwertRec.Messwert = mTempA;
                        }
                        break;
                    case Konstanten.KTX:
                        mTempX = messwertRec.Messwert;
                        if (ut == MPUmschlagtyp.us90Gradlinks)
                            messwertRec.Messwert = -mTempY;
                        break;
                    case Konstanten.KTY:
                        mTempY = messwertRec.Messwert;
                        if (ut == MPUmschlagtyp.us90Gradlinks)
                            messwertRec.Messwert = mTempX;
                        break;
                    case Konstanten.KTBII:
                        if (!_currentMSeries.UseB0)
                        {
                            mTempB = messwertRec.Messwert;
                            if (ut == MPUmschlagtyp.us90Gradlinks)
                                messwertRec.Messwert = mTempA;
                        }
                        break;
                }
            }

            Sensor sensor = _currentMSeries.Sensors
                .FirstOrDefault(x => x.Messkanal == messwertRec.Messkanal);

            // Every reading is displayed with the NotMonitored state.
            var state = SensorValueStates.NotMonitored;

            // The displayed and stored record is the same object, with any T4 offset or axis swap
            // already applied.
            this.CallbackDisplayValue.Invoke(messwertRec, state);

            // Inserts the first reading of a channel and overwrites it afterwards, so only the
            // latest value per channel is kept.
            if (_measuredValues.ContainsKey(messwertRec.Messkanal))
                _measuredValues[messwertRec.Messkanal] = messwertRec;
            else
                _measuredValues.Add(messwertRec.Messkanal, messwertRec);
        }

        /// <summary>
        /// Attaches the given callback to the sensor collection, asks the scheduler for the channel
        /// list, and then has the driver read those channels. The reads report through the
        /// collection's callbacks. NumberMeasuredSensors is one less than the list length: 5
        /// entries give 4.
        /// </summary>
        public bool ReadAllMValues(CallbackSensors callback)
        {
            _currentMSeries.Sensors.CallbackSensors = callback;
            _currentMSeries.Sensors.Messkanaele = MeasurementScheduler.GetMeasurementChannels(_currentMSeries.Sensors);
            _currentMSeries.Sensors.NumberMeasuredSensors = _currentMSeries.Sensors.Messkanaele.Length - 1;

            return _driverService.ReadMValues(
                _currentMSeries.Sensors.Messkanaele,
                _currentMSeries.Sensors.CallbackMValues,
                _currentMSeries.Sensors.CallbackMessages);
        }

        #region IDisposable
        /// <summary>
        /// Standard dispose pattern; the object has no finalizer, so SuppressFinalize has nothing
        /// to suppress.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes only the current token source. It neither cancels a running loop nor closes the
        /// device; CloseMeasurement does both.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _measurementTokenSource != null)
            {
                _measurementTokenSource.Dispose();
            }
        }
        #endregion

    }
}
