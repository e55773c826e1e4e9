/*
 * Runs a probe measurement series from setup to close. SetupMeasurementAsync checks the series
 * state and the configured motor and laser caliper, opens the probe, saves the series and calls
 * OpenMeasurementAsync, which builds the MSequence and ValueWatch and starts a background Measure
 * loop. Each reading the driver reports passes through CallbackMValuesView, which corrects it for
 * Ex, T4 and XY probes, displays it and keeps the latest error-free value per channel for
 * MSequence to read and store through GetMeasuredValueDelegate and SaveMeasuredValuesDelegate. In
 * continuous step length mode, ContinuousMotorMeasurement lowers the probe and pulls it back up
 * while laser caliper turns are queued and appended to a CSV file. CloseMeasurement cancels the
 * loops and releases the probe, motor and laser caliper, and because _currentMSeries and
 * _mSequence are set only when a measurement opens, the step and save methods need a completed
 * setup first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Resources;
using Ninject;
using SELDANOR.Drivers;

namespace BRADENO.ServiceLayer.Concrete
{
    /// <summary>
    /// Holds at most one open measurement at a time: ProbeMeasuring blocks a second setup, and the
    /// per-measurement fields below are replaced each time a measurement opens rather than kept per
    /// series.
    /// </summary>
    public class MeasurementService : IMeasurementService, IDisposable
    {
        #region Fields

        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("MeasurementService");

        private readonly IMessenger _messenger;

        private readonly IDispatcher _dispatcher;

        private readonly IDriverService _driverService;

        private readonly IMotorService _motorService;

        private readonly ILaserCaliberService _laserCaliberService;

        private readonly IMessageBox _messageBox;

        /// <summary>
        /// Resolved from the Ninject kernel instead of being injected, and handed a back-reference
        /// to this service in the constructor.
        /// </summary>
        private readonly ExModeWatch _exModeWatch;

        private readonly IMSeriesDataService _mSeriesDataService;

        private readonly IMLevelDataService _mLevelDataService;

        private readonly ISoundHandler _soundHandler;

        private readonly IConfigurationDataService _configurationDataService;

        /// <summary>
        /// Completed CSV lines, filled by LaserCaliberNewTurn and drained by ContinuousSaveDequeue
        /// inside a Task.Run task, so producer and writer do not share a lock.
        /// </summary>
        private readonly ConcurrentQueue<string> _dataQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Created anew in OpenMeasurementAsync; SaveAsync, CallbackMValuesView and
        /// CloseMeasurement dereference it, so they depend on a measurement having been opened.
        /// </summary>
        private ValueWatch _valueWatch;

        /// <summary>
        /// Cancels the running Measure loop; a new source replaces it each time a loop is started,
        /// CloseMeasurement cancels the current one and Dispose disposes it.
        /// </summary>
        private CancellationTokenSource _measurementTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Absolute depth that MoveMotor sends to the motor; ContinuousMotorMeasurement sets it
        /// before each of its two moves.
        /// </summary>
        private double _targetPosition = 0;

        /// <summary>
        /// Created in SetupMeasurementAsync only for a continuous series whose motor started;
        /// cancelled by CancelContinuousMotorMeasurement and CloseMeasurement.
        /// </summary>
        private CancellationTokenSource _continuousMeasurementCancellationTokenSource;

        /// <summary>
        /// Copy of the token above, polled every 100 ms by ContinuousMotorMeasurement and passed to
        /// the CSV writing task.
        /// </summary>
        private CancellationToken _continuousMeasurementCancellationToken;

        /// <summary>
        /// Stops the ReadMotorCharacters polling task started during continuous setup.
        /// </summary>
        private CancellationTokenSource _readMotorCharactersTokenSource;

        private CancellationToken _readMotorCharactersTokenSourceCancellationToken;

        /// <summary>
        /// Latest laser caliper turn; SaveMotorProbeLaser reads its end time and 360 distances.
        /// </summary>
        private DataTurn _laserCaliberDataTurn;

        /// <summary>
        /// Latest reading per channel number (Messkanal), only for readings with Fehlerklasse 0;
        /// cleared at setup, written by CallbackMValuesView and read by the save, lookup and CSV
        /// methods.
        /// </summary>
        private readonly Dictionary<int, MesswertRec> _measuredValues = new Dictionary<int, MesswertRec>();

        /// <summary>
        /// True only while the probe is pulled up in a continuous run; it makes LaserCaliberNewTurn
        /// enqueue CSV lines and keeps ContinuousSaveMotorProbeLaser draining the queue.
        /// </summary>
        private bool _continuousSaveMotorProbeLaser;

        /// <summary>
        /// Null until OpenMeasurementAsync builds it and again after CloseMeasurement;
        /// PreviousAsync, NextAsync and SaveDirectlyAsync call into it directly.
        /// </summary>
        private MSequence _mSequence = null;

        private MSeries _currentMSeries;

        /// <summary>
        /// Stored so RestartMeasurement can reopen the measurement with the same diameter.
        /// </summary>
        private double _kal4CalibrationDiameter;

        /// <summary>
        /// Set by CallbackMValuesView when an Ex-mode reading has a non-zero Fehlerklasse; Measure
        /// reads and clears it once per cycle to update the ExModeWatch timeout counter.
        /// </summary>
        private bool _timeoutRequest = false;

        /// <summary>
        /// mTempA, mTempB, mTempX and mTempY hold the last raw XY readings of each channel, used to
        /// swap partner values under 90° left turnover.
        /// </summary>
        private double mTempA = 0;

        private double mTempB = 0;

        private double mTempX = 0;

        private double mTempY = 0;

        /// <summary>
        /// True from the moment OpenMeasurementAsync commits to a measurement until
        /// CloseMeasurement finishes; SetupMeasurementAsync refuses to start while it is set.
        /// </summary>
        private bool _probeMeasuring = false;

        #endregion

        #region Ctor

        public MeasurementService(IDriverService driverService, ILaserCaliberService laserCaliberService, IMotorService motorService, IMessageBox messageBox, IMSeriesDataService mSeriesDataService, IMLevelDataService mLevelDataService, ISoundHandler soundHandler, IConfigurationDataService configurationDataService, IMessenger messenger, IDispatcher dispatcher)
        {
            _messenger = messenger;
            _dispatcher = dispatcher;
            _driverService = driverService;
            _motorService = motorService;
            _laserCaliberService = laserCaliberService;
            _messageBox = messageBox;
            _mSeriesDataService = mSeriesDataService;
            _mLevelDataService = mLevelDataService;
            // The ExModeWatch receives this service before any measurement starts, so it can reach
            // the service while watching Ex-mode readings.
            _exModeWatch = NinjectKernel.GetStandardKernel().Get<ExModeWatch>();
             _exModeWatch.MeasurementService = this;
            _soundHandler = soundHandler;
            _configurationDataService = configurationDataService;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Dispose pattern implementation
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern implementation
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path does nothing, since only a managed token source is released here.
            if (!disposing)
            {
                return;
            }

            if (_measurementTokenSource != null)
            {
                // Only the current measurement token source is disposed; the continuous and
                // motor-reading sources are not touched.
                _measurementTokenSource.Dispose();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The callbacks are set by the caller and invoked directly, so CallbackDisplayValue,
        /// CallbackUpdateCurrentState and CallbackTableGotoCurrentDepth must be assigned before a
        /// measurement opens, and CallbackDisplayMotorPositionAndStatus before a continuous setup.
        /// </summary>
        public DisplayValue CallbackDisplayValue { get; set; }

        public UpdateCurrentState CallbackUpdateCurrentState { get; set; }

        public GotoCurrent CallbackTableGotoCurrentDepth { get; set; }

        public GoBackEditSeries CallbackNavigateBack { get; set; }

        public DisplayMotorPositionAndStatus CallbackDisplayMotorPositionAndStatus { get; set; }

        /// <summary>
        /// Motor state machine, moved between upper position, zero position and the requested moves
        /// by MotorSetVelocity, MotorStop, MotorSetZeroAsync and the continuous run.
        /// </summary>
        public MotorState MotorState { get; set; }

        public DataTurn LaserCaliberDataTurn
        {
            get { return _laserCaliberDataTurn; }
            set { _laserCaliberDataTurn = value; }
        }

        public bool ProbeMeasuring
        {
            get { return _probeMeasuring; }
            private set
            {
                if (_probeMeasuring != value)
                {
                    _probeMeasuring = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stops the motor first; only if that succeeds is the state set and the token cancelled,
        /// which ContinuousMotorMeasurement notices within one 100 ms poll. A failed stop leaves
        /// the run going and MotorStop has already notified the user.
        /// </summary>
        public void CancelContinuousMotorMeasurement()
        {
            if (!MotorStop())
            {
                return;
            }

            MotorState = MotorState.StopMovingToUpperPositionRequested;
            _continuousMeasurementCancellationTokenSource.Cancel();
        }
        
        /// <summary>
        /// Runs the blocking motor sequence on a pool thread, maps its result to the series'
        /// continuous state and a dialog, and then always stamps EndDate and saves the series, also
        /// after a failure or cancel. Being async void, a caller cannot await it.
        /// </summary>
        public async void HandleContinuousMotorMeasurement()
        {
            MotorState = MotorState.Measuring;
            // Round 1 is set before the run so the readings from this pass belong to the first
            // round.
            _currentMSeries.StateCurrentMeasurementRound = 1;
            var continuousMeasurementResult = await Task.Run(ContinuousMotorMeasurement);
            switch (continuousMeasurementResult)
            {
                case ContinuousMotorMeasurementError.Ok:
                    _currentMSeries.ContinuousMeasurementState =
                        ContinuousMeasurementState.Complete;
                    break;
                case ContinuousMotorMeasurementError.DownMoveMotorError:
                    _currentMSeries.ContinuousMeasurementState = ContinuousMeasurementState.Empty;

                    await _messageBox.ShowDialogAsync(AppResources.MotorStartMovingToDepthError,
                       NotificationType.Error, DialogType.Notification);
                    break;
                case ContinuousMotorMeasurementError.DownCancellation:
                    _currentMSeries.ContinuousMeasurementState = ContinuousMeasurementState.Empty;

                    await _messageBox.ShowDialogAsync(AppResources.MotorMovingToDepthCanceled,
                       NotificationType.Success, DialogType.Notification);
                    break;
                case ContinuousMotorMeasurementError.UpMoveMotorError:
                    _currentMSeries.ContinuousMeasurementState = ContinuousMeasurementState.Empty;

                    await _messageBox.ShowDialogAsync(AppResources.MotorStartMovingBackError,
                       NotificationType.Error, DialogType.Notification);
                    break;
                case ContinuousMotorMeasurementError.UpCancellation:
                    _currentMSeries.ContinuousMeasurementState = ContinuousMeasurementState.Empty;

                    await _messageBox.ShowDialogAsync(AppResources.MotorMovingBackCanceled,
                       NotificationType.Success, DialogType.Notification);
                    break;
                // Covers DownUpException, which ContinuousMotorMeasurement returns when any
                // exception escapes it.
                default:
                    _currentMSeries.ContinuousMeasurementState = ContinuousMeasurementState.Empty;
                    await _messageBox.ShowDialogAsync(AppResources.MotorMeasurementError,
                       NotificationType.Error, DialogType.Notification);
                    break;
            }

            _currentMSeries.EndDate = DateTime.Now;
            await _mSeriesDataService.SaveAsync(_currentMSeries);
        }

        /// <summary>
        /// Error-free status is ignored. On an error, a running continuous measurement is
        /// cancelled, any other state except a pending upward stop gets a plain motor stop, and the
        /// status is reset afterwards in every error case.
        /// </summary>
        public void MotorStatusProcess(StatusFlag motorStatus)
        {
            if (MotorService.IsMotorStatusWithoutError(motorStatus))
            {
                return;
            }

            if (MotorState == MotorState.Measuring)
            {
                CancelContinuousMotorMeasurement();
            }
            else if (MotorState != MotorState.StopMovingToUpperPositionRequested)
            {
                MotorStop();
            }
            _motorService.ResetStatus();
        }

        /// <summary>
        /// Pushes depth and status to the UI callback in a loop without delay for as long as the
        /// motor service reports communication, returning as soon as cancellation is requested
        /// after a display update.
        /// </summary>
        private void ReadMotorCharacters(CancellationToken cancellationToken)
        {
            do
            {
                CallbackDisplayMotorPositionAndStatus(_motorService.ActualDepth, _motorService.ActualStatus);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
            }
            while (_motorService.WithCommunication);
        }
        
        /// <summary>
        /// Builds one CSV row: turn end time, motor depth with four decimals, one value per sensor
        /// in Sensors order and the 360 caliper distances, each followed by a semicolon. The sensor
        /// order matches the header because both iterate the same collection after
        /// ContinuousSaveMotorProbeLaser sorted it.
        /// </summary>
        private string SaveMotorProbeLaser()
        {
            var value = $"{_laserCaliberDataTurn.EndTime:dd.MM.yyyy HH:mm:ss.fff};{_motorService.ActualDepth:F4};";
            foreach (var sensor in _currentMSeries.Sensors)
            {
                if (_measuredValues.TryGetValue(sensor.Messkanal, out var m))
                {
                    // The stored reading is scaled by the sensor's DisplayFactor before it is
                    // written; a channel without a stored reading is written as the literal 0,0.
                    m.Messwert *= sensor.Sensorclass.DisplayFactor;
                    value += $"{m.Messwert};";
                }
                else
                {
                    value += $"0,0;";
                }
            }
            // Assumes Distances holds at least 360 entries, one per column Distance0 to
            // Distance359.
            for (var i = 0; i < 360; i++)
            {
                value += $"{_laserCaliberDataTurn.Distances[i]:F4};";
            }
            return value;
        }

        /// <summary>
        /// Opens the file for append on each call and writes queued lines until the queue is
        /// momentarily empty, then closes it, so each batch is flushed; lines enqueued after that
        /// wait for the next call.
        /// </summary>
        private async Task ContinuousSaveDequeue(string filename)
        {
            using (var writer = new StreamWriter(new FileStream(filename, FileMode.Append, FileAccess.Write)))
            {
                while (true)
                {
                    if (!_dataQueue.TryDequeue(out var s))
                    {
                        break;
                    }

                    await writer.WriteLineAsync(s);
                }
            }
        }

        /// <summary>
        /// Creates or overwrites the CSV file with a header row and a units row, then drains the
        /// queue every 10 seconds while recording is on. A cancel or the end of recording triggers
        /// one final drain, so lines queued in the last interval still reach the file.
        /// </summary>
        private async Task ContinuousSaveMotorProbeLaser(CancellationToken cancellationToken)
        {
            var filename = _mSeriesDataService.GetCsvFilename(_currentMSeries.CompanyGlobalId,
                _currentMSeries.ProjectGlobalId, _currentMSeries.MLevelGlobalId, _currentMSeries.GlobalId);
            using (var writer = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write), Encoding.UTF8))
            {
                var text = "Time;Depth;";
                // Sorting before the header is written fixes the column order that
                // SaveMotorProbeLaser later follows for every data row.
                _currentMSeries.Sensors.SortSensors();
                foreach (var sensor in _currentMSeries.Sensors)
                {
                    text += $"{sensor.Name()};";
                }
                for (var i = 0; i < 360; i++)
                {
                    text += $"Distance{i};";
                }
                await writer.WriteLineAsync(text);
                
                // The units row leaves Time empty, gives Depth in m, each sensor its ExportUnit
                // and every distance mm, so it lines up column for column with the header.
                text = ";m;";
                foreach (var sensor in _currentMSeries.Sensors)
                {
                    text += $"{sensor.Sensorclass.ExportUnit};";
                }
                for (var i = 0; i < 360; i++)
                {
                    text += $"mm;";
                }
                await writer.WriteLineAsync(text);
            }

            // The header writer is closed before this loop, because ContinuousSaveDequeue opens
            // the same file again for append.
            while (_continuousSaveMotorProbeLaser)
            {
                await ContinuousSaveDequeue(filename);
                await Task.Delay(10000);
                if (cancellationToken.IsCancellationRequested)
                {
                    await ContinuousSaveDequeue(filename);
                    return;
                }
            }
            await ContinuousSaveDequeue(filename);
        }
        
        /// <summary>
        /// Callback handed to the laser caliber service at start; every turn replaces the stored
        /// one, but a row is queued only while the probe is being pulled up.
        /// </summary>
        private void LaserCaliberNewTurn(DataTurn dataTurn)
        {
            _laserCaliberDataTurn = dataTurn;
            if (!_continuousSaveMotorProbeLaser)
            {
                return;
            }

            _dataQueue.Enqueue(SaveMotorProbeLaser());
        }
        
        /// <summary>
        /// Checks devices and series state, opens and configures the probe, saves the series and
        /// opens the measurement. Each refusal or failure returns a Result with a non-success type
        /// and releases whatever devices were started; Success is set only after
        /// OpenMeasurementAsync has returned.
        /// </summary>
        public async Task<Result> SetupMeasurementAsync(MSeries ms, Orientierung orientation, double kal4CalibrationDiameter)
        {
            // Early returns after a dialog keep this initial Error type with no message, since the
            // user has already been told.
            var result = new Result { ResultType = ResultTypes.Error };
            _logger.Info($"Setting up Measurement...");

            // Only one measurement series can be accessed at one time
            if (ProbeMeasuring)
            {
                result.ResultType = ResultTypes.ErrorWithMessageOnly;
                result.ErrorMessage = UserNotifications.MeasurementAlreadyStarted;
                _logger.Warn(result.ErrorMessage);
                return result;

            }

            // Drops readings left from a previous measurement so they cannot be saved into the new
            // series.
            _measuredValues.Clear();

            
            var configuration = await _configurationDataService.GetAsync(false);

            bool motorOK = false;
            bool laserCaliberOK = false;
            // A continuous series needs a motor cable drum; the laser caliper is optional. Neither
            // device is touched for fixed or variable step length.
            if (ms.StepLengthMode == StepLengthMode.Continuous)
            {
                motorOK = false;
                laserCaliberOK = false;

                if (configuration.MotorType == MotorType.None)
                {
                    await _messageBox.ShowDialogAsync(UserNotifications.MotorCableDrumMandatory, 
                        NotificationType.Error, DialogType.Notification);
                    // The motor error dialog has already been shown, so the result is returned
                    // with its initial Error type and no message.
                    return result;
                }

                if (configuration.MotorType != MotorType.None)
                {
                    // The port name is built from the configured number, for example 3 gives COM3.
                    var motorPortName = "COM" + configuration.MotorComPortNo;
                    var motorBaud = configuration.MotorBaudrate;
                    var motorVelocity = configuration.MotorMaxVelocity;
                    var motorCurrent = configuration.MotorMaxCurrent;
                    motorOK = _motorService.Init(motorPortName, motorBaud, motorVelocity, motorCurrent);
                    if (!motorOK)
                    {
                        var msg = UserNotifications.MotorNotConnected;
                        await _messageBox.ShowDialogAsync(msg, NotificationType.Error, DialogType.Notification);
                        return result;
                    }
                    
                    _motorService.Start();
                    // After a successful start the motor is assumed at its upper position, which
                    // MotorSetVelocity uses to choose the requested move.
                    MotorState = MotorState.UpperPosition;
                }

                if (motorOK)
                {
                    _readMotorCharactersTokenSource = new CancellationTokenSource();
                    _readMotorCharactersTokenSourceCancellationToken = _readMotorCharactersTokenSource.Token;
                    // The polling task is not awaited; it runs until cancelled or until the motor
                    // service reports no communication.
                    Task.Run(() =>
                    {
                        ReadMotorCharacters(_readMotorCharactersTokenSourceCancellationToken);
                    });
                }

                if (configuration.LaserCaliberType != LaserCaliberType.None)
                {
                    var laserCaliberPortName = "COM" + configuration.LaserCaliberComPortNo;
                    var laserCaliberBaud = configuration.LaserCaliberBaudrate;
                    var laserCaliberFactor = configuration.LaserCaliberFactor;
                    var laserCaliberOffset = configuration.LaserCaliberOffset;
                    laserCaliberOK = _laserCaliberService.Init(laserCaliberPortName, laserCaliberBaud,
                        laserCaliberFactor, laserCaliberOffset);
                    if (!laserCaliberOK)
                    {
                        await _messageBox.ShowDialogAsync(UserNotifications.LaserCaliberNotInitiated, 
                            NotificationType.Error, DialogType.Notification);
                        // The motor is released here because it was already started; the caliper
                        // failed to initialise, so it is not passed on.
                        ReleaseMotorAndLaserCaliber(motorOK, false);
                        return result;
                    }
                }

                if (laserCaliberOK)
                {
                    // Starting registers LaserCaliberNewTurn as the turn callback; on failure the
                    // caliper is closed directly with Done and the result carries DeviceError with
                    // a message.
                    if (!_laserCaliberService.Start(LaserCaliberNewTurn))
                    {
                        await _messageBox.ShowDialogAsync(UserNotifications.LaserCaliberReadingError, NotificationType.Error, DialogType.Notification);
                        ReleaseMotorAndLaserCaliber(motorOK, false);
                        _laserCaliberService.Done();
                        result.ResultType = ResultTypes.DeviceError;
                        result.ErrorMessage = UserNotifications.LaserCaliberReadingError;
                        return result;
                    }
                }
            }

            // Überprüfung Messreihe...
            bool ok = true;
            MessageDialogResult messageDialogResult = MessageDialogResult.Affirmative;

            // Empty and the variable step length states continue as they are, and Complete is
            // refused. States not listed keep ok = true.
            switch (ms.MeasurementState)
            {
                case MeasurementStates.VariableStepLengthValuesAvailable:
                case MeasurementStates.Empty:
                case MeasurementStates.VariableStepLengthEmpty:
                    ok = true;
                    break;
                // The user may go on with an incompatible series only by accepting that its
                // measured values are deleted.
                case MeasurementStates.Incompatible:
                    {
                        var msg = UserNotifications.MessreiheNichtKompatibel1 + "\r\n" +
                                  UserNotifications.MessreiheNichtKompatibel2 + "\r\n\r\n" +
                                  UserNotifications.MessreiheNichtKompatibel3;
                        messageDialogResult =
                            await _messageBox.ShowDialogAsync(msg, NotificationType.Warning, DialogType.OkCancel);
                        ok = messageDialogResult == MessageDialogResult.Affirmative;
                        if (ok)
                        {
                            ms.DeleteMValues();
                        }
                        break;
                    }
                // Declining to continue an incomplete series leads to a second question; accepting
                // it deletes the values and the setup goes on, declining it ends the setup.
                case MeasurementStates.Incomplete:
                    {
                        var msg = UserNotifications.MessreiheNichtVollstaendig1 + "\r\n" +
                                  UserNotifications.MessreiheNichtVollstaendig2;
                        messageDialogResult =
                            await _messageBox.ShowDialogAsync(msg, NotificationType.Warning, DialogType.OkCancel);
                        ok = messageDialogResult == MessageDialogResult.Affirmative;
                        if (!ok)
                        {
                            msg = UserNotifications.MessreiheNichtVollstaendigtLoeschen1 + "\r\n" +
                                  UserNotifications.MessreiheNichtVollstaendigtLoeschen2;
                            messageDialogResult =
                                await _messageBox.ShowDialogAsync(msg, NotificationType.Warning, DialogType.OkCancel);
                            ok = messageDialogResult == MessageDialogResult.Affirmative;
                            if (ok)
                            {
                                ms.DeleteMValues();
                            }
                        }
                        break;
                    }
                case MeasurementStates.Complete:
                    ok = false;
                    break;
            }

            // The user refused, or the series is complete; the result is an information type with
            // an empty message and the started devices are released.
            if (!ok)
            {
                result.ErrorMessage = "";
                result.ResultType = ResultTypes.InformationWithMessageOnly;
                ReleaseMotorAndLaserCaliber(motorOK, laserCaliberOK);
                return result;
            }

            _driverService.TestDriversLoaded();
            bool startMeasurement = false;

            // Opens the probe on another thread with the overlay shown; any exception is logged,
            // its message put on the overlay and turned into false, and the overlay is hidden in
            // every case.
            var openProbeTask = Task<bool>.Factory.StartNew(() =>
            {
                var messageBox = NinjectKernel.GetStandardKernel().Get<IMessageBox>();
                try
                {
                    messageBox.SetOverlayVisible(true);
                    return _driverService.OpenProbe();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Open probe failed.");
                    messageBox.SetOverlayMessage(e.Message);
                    return false;
                }
                finally
                {
                    messageBox.SetOverlayVisible(false);
                }
            });

            openProbeTask.ContinueWith(t =>
            {
                _logger.Error(t);
            }, TaskContinuationOptions.OnlyOnFaulted);

            // ConfigureAwait(false) lets the rest of this method continue off the captured
            // context, including the later dialogs and OpenMeasurementAsync.
            ok = await openProbeTask.ConfigureAwait(false);

            if (_driverService.IsExProbe)
            {
                _driverService.ExMode = true;
            }

            try
            {
                if (ok)
                {
                    // Builds the channel request for the orientation; for a series that already
                    // holds data, its sensors are compared with the probe's channels and a
                    // mismatch needs the user's consent.
                    _driverService.CreateKanalinfosRequest(orientation);

                    if (ms.MeasurementState == MeasurementStates.Incomplete ||
                        ms.MeasurementState == MeasurementStates.Incompatible)
                    {
                        // check sensor configuration
                        var sensorsText = ms.Sensors.SensorsText();
                        var kanalinfosText = _driverService.KanalinfosRequestSensorsText();
                        if (!ms.Sensors.Equal(_driverService.KanalinfosRequest))
                        {
                            var msg = string.Format(UserNotifications.SensorenNichtPassend1 + "\r\n" +
                                                    UserNotifications.SensorenNichtPassend2 + "\r\n" +
                                                    UserNotifications.SensorenNichtPassend3 + "\r\n\r\n" +
                                                    UserNotifications.SensorenNichtPassend4, sensorsText, kanalinfosText);
                            messageDialogResult =
                                await _messageBox.ShowDialogAsync(msg, NotificationType.Warning, DialogType.OkCancel);
                            ok = messageDialogResult == MessageDialogResult.Affirmative;
                        }
                    }

                    // Variable step length is accepted only for KAL4, KAL8 and T4 probes.
                    if (!_driverService.IsKAL4Probe && !_driverService.IsKAL8Probe && !_driverService.IsT4Probe &&
                        ms.StepLengthMode == StepLengthMode.Variable)
                    {
                        await _messageBox.ShowDialogAsync(AppResources.VariableStepLengthNotAllowed, NotificationType.Error, DialogType.Notification);
                        ok = false;
                    }

                    if (ok)
                    {
                        // The series adopts the probe's channels; for a SINC probe, moving average
                        // and magnetic declinations are copied only when the station provides
                        // those parameters, otherwise the series keeps its values.
                        ms.UpdateSensors(_driverService.KanalinfosRequest);
                        _logger.Debug("UpdateSensors...finished");


                        ms.Date = DateTime.Now;
                        if (_driverService.IsSincProbe)
                        {
                            if (_driverService.MStationAccess.AccessParameter.GetInt32IfExists("MovingAverage", out var n))
                            {
                                ms.NumberMeasurementFilter = n;
                            }

                            if (_driverService.MStationAccess.AccessParameter.GetDoubleIfExists("MagneticDeclinationX", out var x))
                            {
                                ms.MagneticDeclinationX = x;
                            }

                            if (_driverService.MStationAccess.AccessParameter.GetDoubleIfExists("MagneticDeclinationY", out var y))
                            {
                                ms.MagneticDeclinationY = y;
                            }

                            if (_driverService.MStationAccess.AccessParameter.GetDoubleIfExists("MagneticDeclinationZ", out var z))
                            {
                                ms.MagneticDeclinationZ = z;
                            }
                        }

                        // A failed save with an exception is rethrown into the catch below, which
                        // turns it into ErrorWithMessageOnly; without an exception the message is
                        // set and the type stays Error.
                        var saveResult = await _mSeriesDataService.SaveAsync(ms);
                        if (saveResult.ResultType == ResultTypes.Success)
                        {
                            startMeasurement = true;
                        }
                        else
                        {
                            result.ErrorMessage = saveResult.ErrorMessage;
                            ok = false;
                            if (saveResult.Exception != null)
                            {
                                throw saveResult.Exception;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from configuring or saving ends the setup with its message and the
                // exception attached.
                _logger.Info(e, $"Setting up Measurement...failed");

                result.ErrorMessage = e.Message;
                result.ResultType = ResultTypes.ErrorWithMessageOnly;
                result.Exception = e;
                ok = false;
            }
            finally
            {
                // This closes the probe, the motor and the laser caliper on a user cancel, a failed
                // save or an exception, so only a saved series keeps the devices open.
                if (!startMeasurement)
                {
                    _driverService.CloseDevice();
                    ReleaseMotorAndLaserCaliber(motorOK, laserCaliberOK);
                }
            }

            // ExMode is set again before opening because OpenMeasurementAsync chooses its Ex-mode
            // start from it.
            if (ok)
            {
                if (_driverService.IsExProbe)
                {
                    _driverService.ExMode = true;
                }

                await OpenMeasurementAsync(ms, kal4CalibrationDiameter).ConfigureAwait(false);
                result.ResultType = ResultTypes.Success;
            }

            // The continuous token is created only after the measurement opened with a started
            // motor, so HandleContinuousMotorMeasurement needs this setup to have succeeded.
            if (ms.StepLengthMode == StepLengthMode.Continuous && ok && motorOK)
            {
                _continuousMeasurementCancellationTokenSource = new CancellationTokenSource();
                _continuousMeasurementCancellationToken = _continuousMeasurementCancellationTokenSource.Token;
            }

            _logger.Info($"Setting up Measurement...finished");
            return result;
        }

        /// <summary>
        /// Stops and closes the motor and the laser caliper that a refused or failed setup has
        /// started, so the next setup can open their ports again. Stopping the motor also ends
        /// the polling loops that read its position.
        /// </summary>
        private void ReleaseMotorAndLaserCaliber(bool motorStarted, bool laserCaliberStarted)
        {
            if (motorStarted)
            {
                _motorService.Stop();
                _motorService.Done();
            }

            if (laserCaliberStarted)
            {
                _laserCaliberService.Stop();
                _laserCaliberService.Done();
            }
        }

        /// <summary>
        /// Returns the sequence's task directly; requires an open measurement because _mSequence is
        /// otherwise null.
        /// </summary>
        public Task<bool> PreviousAsync()
        {
            return _mSequence.GotoPreviousStepManuallyAsync();
        }

        
        public async Task<bool> NextAsync()
        {
            return await _mSequence.GotoNextStepManuallyAsync();
        }

        /// <summary>
        /// Saves the current step only while a measurement is open; on success the save sound is
        /// started without awaiting it and the sequence moves on, with the outcome of the move
        /// discarded, so the result reflects only the save.
        /// </summary>
        public async Task<bool> SaveDirectlyAsync(Configuration configuration) 
        {
            if (!ProbeMeasuring)
            {
                return false;
            }

            var success =  await _mSequence.SaveAsync();
            if (success)
            {
                if (configuration.AudioSaveSignalEnabled)
                {
                    _soundHandler.PlaySaveSignalAsync();
                }
                
                _ = await _mSequence.GotoNextStepAsync();
            }

            return success;
        }

        /// <summary>
        /// With value watching enabled and possible, the save is left to the surveillance;
        /// otherwise a fixed or variable series saves directly, and a continuous series saves
        /// nothing here because its data goes to the CSV file.
        /// </summary>
        public async Task SaveAsync() 
        {
            if (!ProbeMeasuring)
            {
                return;
            }

            var configuration = await _configurationDataService.GetAsync(true);
            if (configuration.ValueWatchEnabled && _valueWatch.CanStartSurveillance())
            {
                _valueWatch.StartSurveillance();
            }
            else if(_currentMSeries.StepLengthMode != StepLengthMode.Continuous)
            {
                await SaveDirectlyAsync(configuration);
            }
        }

        /// <summary>
        /// Reopens the probe synchronously behind the overlay; an exception shows its message and
        /// returns false. On success the measurement is reopened with the stored series and
        /// diameter, but that call is not awaited, so this returns before the start dialog is
        /// answered.
        /// </summary>
        public bool RestartMeasurement()
        {
            _logger.Info("RestartMeasurement");
            var ok = false;

            var messageBox = NinjectKernel.GetStandardKernel().Get<IMessageBox>();
            try
            {
                messageBox.SetOverlayVisible(true);
                ok = _driverService.OpenProbe();
            }
            catch (Exception e)
            {
                ok = false;
                messageBox.SetOverlayMessage(e.Message);
                return false;
            }
            finally
            {
                messageBox.SetOverlayVisible(false);
            }

            if (ok)
            {
                OpenMeasurementAsync(_currentMSeries, _kal4CalibrationDiameter);
            }

            return ok;
        }


        /// <summary>
        /// Makes the series current, builds a fresh ValueWatch and MSequence wired to this
        /// service's delegates, optionally runs an Ex-mode check pass, then starts the continuous
        /// Measure loop and shows the start dialog. Any failed check or a declined dialog ends in
        /// CloseMeasurement.
        /// </summary>
        private async Task OpenMeasurementAsync(MSeries ms, double kal4CalibrationDiameter)
        {
            _logger.Info($"Measurement started...");
            _currentMSeries = ms;
            _kal4CalibrationDiameter = kal4CalibrationDiameter;
            _valueWatch = new ValueWatch(_messenger, _soundHandler, _configurationDataService, this,
                _currentMSeries.Sensors);

            _mSequence = new MSequence(ms, kal4CalibrationDiameter, ms.StateCurrentDepth, ms.StateCurrentMeasurementRound, new UpdateState(CallbackUpdateCurrentState),new GotoCurrent(CallbackTableGotoCurrentDepth), new SaveMValues(SaveMeasuredValuesDelegate), new GetMeasuredValue(GetMeasuredValueDelegate), _driverService);

            var ok = true;
            // An Ex probe in Ex mode first runs one single Measure pass, awaited; a cancelled pass
            // or an ExModeWatch that has not reached the Measurement state stops the start.
            if (_driverService.IsExProbe && _driverService.ExMode)
            {
                _exModeWatch.Initialize();
                _measurementTokenSource = new CancellationTokenSource();
                await Task.Factory.StartNew(() => Measure(false, _measurementTokenSource.Token), _measurementTokenSource.Token).ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                        ok = false;
                    }
                }).ConfigureAwait(false);
                if (_exModeWatch.State != ExModeWatchState.Measurement)
                {
                    ok = false;
                }
            }

            // An already open measurement is not started again; nothing else is opened and this
            // method returns.
            if (ProbeMeasuring)
            {
                return;
            }

            ProbeMeasuring = true;

            if (ok)
            {
                // KAL4 and KAL8 probes get one synchronous pass on the current thread before the
                // loop starts, so stored readings exist early.
                if (_driverService.IsKAL4Probe || _driverService.IsKAL8Probe)
                {
                    Measure(false, _measurementTokenSource.Token);
                }
            }

            if (ok)
            {
                // A new token source per loop, so cancelling the previous one cannot stop this
                // loop; faults of the task are only logged.
                _measurementTokenSource = new CancellationTokenSource();
                Task.Factory.StartNew(() => Measure(true, _measurementTokenSource.Token), _measurementTokenSource.Token).ContinueWith(t =>
                {
                    _logger.Error(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);

                var result = await _mSequence.ShowStartDialogAsync();
                ok = result;
            }

            if (!ok)
            {
                CloseMeasurement();
            }
        }

        /// <summary>
        /// Runs measurement cycles: set sensor priorities, execute the next probe command, read all
        /// scheduled channels through CallbackMValuesView. With continuous false it runs
        /// numberOfMeasurementCycles passes, with true it runs until the token is cancelled; any
        /// exception is logged and ends the loop.
        /// </summary>
        private void Measure(bool continuous, CancellationToken token, int numberOfMeasurementCycles = 1)
        {
            _logger.Debug($"Measuring continuous: {continuous}, numberOfMeasurementCycles: {numberOfMeasurementCycles}");
            try
            {
                if (_currentMSeries == null)
                {
                    throw new ArgumentNullException($"MSeries may not be null!");
                }

                do
                {
                    // A single pass counts down its cycles; with the default of 1 the count is 0
                    // after the first pass and the loop breaks below.
                    if (!continuous)
                    {
                        MeasurementScheduler.SetSensorPriorities();
                        numberOfMeasurementCycles--;
                    }
                    else
                    {
                        MeasurementScheduler.SetSensorPriorities(_driverService.Sondeninfo, _currentMSeries.Orientation,
                            _driverService.ExMode);
                    }

                    // The flag reflects readings from the previous cycle, so every cycle with a
                    // failed Ex reading raises the counter and a clean cycle resets it to 0; for
                    // example three failed cycles in a row give 3.
                    if (_driverService.ExMode)
                    {
                        if (_timeoutRequest)
                        {
                            _exModeWatch.TimeoutCounter++;
                        }
                        else
                        {
                            _exModeWatch.TimeoutCounter = 0;
                        }

                        _timeoutRequest = false;
                    }

                    // A failed command is only reported to the user with its index; the cycle
                    // still reads values.
                    if (!_driverService.ExecuteNextCommand(out var commandIndex))
                    {
                        var message = string.Format(UserNotifications.ErrorExecuteProbeCommand, commandIndex);
                        _messenger.Send(new UserNotificationMessage { Message = message, Type = NotificationType.Error });
                    }

                    ReadAllMValues(CallbackMValuesView);


                    // This check only logs; the loop ends through the while condition.
                    if (token.IsCancellationRequested)
                    {
                        _logger.Debug($"Measuring...cancelled.");
                    }

                    if (!(continuous || numberOfMeasurementCycles > 0))
                    {
                        break;
                    }
                }
                while (!token.IsCancellationRequested);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Called for each reading during ReadAllMValues; adjusts the value by probe type, computes
        /// its monitoring state, displays it and stores it when error-free. The adjustments change
        /// messwertRec itself, so the stored and displayed value is the corrected one.
        /// </summary>
        public void CallbackMValuesView(int index, MesswertRec messwertRec)
        {
            #region Ex probe
            // While the measurement is not cancelled, valid readings of the four Ex categories are
            // checked by ExModeWatch, and any reading with an error class, of any category,
            // requests a timeout count.
            if (_driverService.ExMode)
            {
                if (!_measurementTokenSource.Token.IsCancellationRequested)
                {
                    if (messwertRec.Kategorie == Konstanten.KTKI)
                    {
                        if (messwertRec.Fehlerklasse == 0)
                        {
                            _exModeWatch.CheckKI(messwertRec.Messwert);
                        }
                        else
                        {
                            _timeoutRequest = true;
                        }
                    }
                    else if (messwertRec.Kategorie == Konstanten.KTKII)
                    {
                        if (messwertRec.Fehlerklasse == 0)
                        {
                            _exModeWatch.CheckKII(messwertRec.Messwert);
                        }
                        else
                        {
                            _timeoutRequest = true;
                        }
                    }
                    else if (messwertRec.Kategorie == Konstanten.KTEI)
                    {
                        if (messwertRec.Fehlerklasse == 0)
                        {
                            _exModeWatch.CheckEI(messwertRec.Messwert);
                        }
                        else
                        {
                            _timeoutRequest = true;
                        }
                    }
                    else if (messwertRec.Kategorie == Konstanten.KTEII)
                    {
                        if (messwertRec.Fehlerklasse == 0)
                        {
                            _exModeWatch.CheckEII(messwertRec.Messwert);
                        }
                        else
                        {
                            _timeoutRequest = true;
                        }
                    }
                    else
                    {
                        if (messwertRec.Fehlerklasse != 0)
                        {
                            _timeoutRequest = true;
                        }
                    }
                }
            }
            #endregion

            #region T4 probe
            // Adds the per-direction offset to each of the four T4 direction readings; the
            // configuration is fetched for every reading, so a saved calibration applies to the
            // next reading.
            if (_driverService.IsT4Probe)
            {
                var configuration = NinjectKernel.GetStandardKernel().Get<IConfigurationDataService>().Get(false);
                switch (messwertRec.Kategorie)
                {
                    case Konstanten.KTT4Pkt_0:
                        messwertRec.Messwert += configuration.T4Offset[0];
                        break;
                    case Konstanten.KTT4Pkt_90:
                        messwertRec.Messwert += configuration.T4Offset[1];
                        break;
                    case Konstanten.KTT4Pkt_180:
                        messwertRec.Messwert += configuration.T4Offset[2];
                        break;
                    case Konstanten.KTT4Pkt_270:
                        messwertRec.Messwert += configuration.T4Offset[3];
                        break;
                }
            }
            #endregion

            #region XY probe
            // From the second round on, XY readings are paired with the reading of their partner
            // channel that arrived earlier, so the order in which channels arrive matters. With
            // 90° left turnover, mx0 is shown as the negated last mx90 (or b0) value and mx90 as the
            // last mx0 value; my0 and my90 are swapped the same way. For example, if mx90 last
            // read 0.2 and mx0 now reads 0.5, mx0 is shown as -0.2, and the next mx90 is shown as
            // 0.5. The temporary values are updated for every turnover type, but values are only
            // swapped for 90° left turnover.
            if (_driverService.IsXYProbe && _currentMSeries.StateCurrentMeasurementRound > 1)
            {
                var turnoverType = _currentMSeries.TurnoverType;
                switch (messwertRec.Kategorie)
                {
                    case Konstanten.KTA: // mx0
                        mTempA = messwertRec.Messwert;
                        if (turnoverType == MPUmschlagtyp.us90Gradlinks)
                        {
                            messwertRec.Messwert = -mTempB;
                        }
                        break;
                    case Konstanten.KTB: // mx90
                        // The mx90 reading is paired only when the series uses B0; otherwise the
                        // b0 reading below fills mTempB.
                        if (!_currentMSeries.UseB0)
                        {
                            break;
                        }
                        mTempB = messwertRec.Messwert;
                        if (turnoverType == MPUmschlagtyp.us90Gradlinks)
                        {
                            messwertRec.Messwert = mTempA;
                        }
                        break;
                    case Konstanten.KTX: // my0
                        mTempX = messwertRec.Messwert;
                        if (turnoverType == MPUmschlagtyp.us90Gradlinks)
                        {
                            messwertRec.Messwert = -mTempY;
                        }
                        break;
                    case Konstanten.KTY: // my90
                        mTempY = messwertRec.Messwert;
                        if (turnoverType == MPUmschlagtyp.us90Gradlinks)
                        {
                            messwertRec.Messwert = mTempX;
                        }
                        break;
                    case Konstanten.KTBII: // b0
                        if (!_currentMSeries.UseB0)
                        {
                            mTempB = messwertRec.Messwert;
                            if (turnoverType == MPUmschlagtyp.us90Gradlinks)
                            {
                                messwertRec.Messwert = mTempA;
                            }
                        }

                        break;

                }
            }
            #endregion

            // Readings of unknown channels or with an error class are displayed as NotMonitored
            // without asking the value watch.
            var s = _currentMSeries.Sensors.FirstOrDefault(x => x.Messkanal == messwertRec.Messkanal);
            var sensorValueState = SensorValueStates.NotMonitored;
            if (s != null && messwertRec.Fehlerklasse == 0)
            {
                _valueWatch.ComputeSensorState(s.Sensortyp, messwertRec.Messwert, out sensorValueState);
            }

            CallbackDisplayValue(messwertRec, sensorValueState);

            // Only error-free readings are kept, so a failed reading leaves the previous value of
            // that channel in place.
            if (messwertRec.Fehlerklasse == 0)
            {
                if(_measuredValues.ContainsKey(messwertRec.Messkanal))
                {
                    _measuredValues[messwertRec.Messkanal] = messwertRec;
                }
                else
                {
                    _measuredValues.Add(messwertRec.Messkanal, messwertRec);
                }
            }
        }

        /// <summary>
        /// Installs the callback on the sensor set and asks the scheduler which channels to read in
        /// this cycle. An empty channel list reads nothing and counts as success; otherwise the
        /// driver's result is returned.
        /// </summary>
        public bool ReadAllMValues(CallbackSensors callback)
        {
            _currentMSeries.Sensors.CallbackSensors = callback;
            _currentMSeries.Sensors.Messkanaele = MeasurementScheduler.GetMeasurementChannels(_currentMSeries.Sensors);
            if (_currentMSeries.Sensors.Messkanaele.Length > 0)
            {
                _currentMSeries.Sensors.NumberMeasuredSensors = _currentMSeries.Sensors.Messkanaele.Length - 1;
                return _driverService.ReadMValues(_currentMSeries.Sensors.Messkanaele, _currentMSeries.Sensors.CallbackMValues, _currentMSeries.Sensors.CallbackMessages);
            }

            return true;
        }

        /// <summary>
        /// Looks up the first sensor of the given type and its stored reading; a missing sensor or
        /// a channel without a reading is logged and yields 0 with false.
        /// </summary>
        private bool GetMeasuredValueDelegate(Sensortyp sensortyp, out double value)
        {
            var sensor = _currentMSeries.Sensors.FirstOrDefault(x => x.Sensortyp == sensortyp);
            if (sensor != null)
            {
                if (_measuredValues.ContainsKey(sensor.Messkanal))
                {
                    value = _measuredValues[sensor.Messkanal].Messwert;
                    return true;
                }
            }

            _logger.Error($"GetMeasuredValue failed for {sensortyp}, sensor is null: {sensor == null}, _measuredValues.Count: {_measuredValues.Count} ");
            value = 0;
            return false;
        }

        /// <summary>
        /// Writes the stored readings into the row for the current depth and round and saves the
        /// series. In variable step length mode the user first enters the depth, and an empty,
        /// unparsable or too deep entry ends with false.
        /// </summary>
        private async Task<bool> SaveMeasuredValuesDelegate(double tiefe, int messwertindex)
        {
            var success = false;

            // Weitere Parameter in der Messreihe speichern
            
            if (_currentMSeries.StepLengthMode == StepLengthMode.Variable)
            {
                var depth = 1.0;
                var value = await _messageBox.ShowInputDialogAsync(AppResources.T4EnterDepth1,
                    AppResources.T4EnterDepth2).ConfigureAwait(false);
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }
                var no = 0.0;
                // Parsing follows the current culture; an entry above the series depth, for
                // example 25 with a depth of 20, is rejected with a notification.
                if(double.TryParse(value, out no))
                {
                    if (no > _currentMSeries.Depth)
                    {
                        _messenger.Send(new UserNotificationMessage()
                        { Type = NotificationType.Error, Message = string.Format(AppResources.MaximumDepth, _currentMSeries.Depth) });
                        return false;
                    }
                    depth = no;
                }
                else
                {
                    return false;
                }

                // here we must be carefull: if the value of the current depth is earlier measured it will be overwritten (updated)
                var mValueRow =  _currentMSeries.MValues.Row(depth);
                // A depth without a row gets a new empty row, and rows are sorted again so they
                // stay in depth order.
                if (mValueRow == null)
                {
                    // create a new mValueRow for the chosenh depth resp. measurement step...
                    _currentMSeries.MValues.CreateEmptyMValueRow(depth);
                    _currentMSeries.MValues.Sort();

                }

                _currentMSeries.StateCurrentDepth = depth;
            }

            var mValueRow2 = _currentMSeries.MValues.Row(_currentMSeries.StateCurrentDepth);
            if (mValueRow2 != null)
            {
                foreach (var sensor in _currentMSeries.Sensors)
                {
                    // Channels without a stored reading are skipped, and their cells keep what
                    // they held before.
                    if (_measuredValues.TryGetValue(sensor.Messkanal, out var m))
                    {
                        if (m.Fehlerklasse > 0)
                        {
                            _logger.Error($"Save measured values cancelled because of Messkanal {sensor.Messkanal}. Fehlerklasse = {m.Fehlerklasse} ");
                            return false;
                        }
                        // The raw reading is converted with the sensor's zero value before being
                        // written into the cell for the current round.
                        var value = MeasuredValueConverter.RawValueToSavedValue(m.Messwert, sensor.ZeroValue);
                        mValueRow2.SetValue(_currentMSeries.StateCurrentMeasurementRound, sensor.Sensortyp, value);
                    }
                }
            }

            // The save runs synchronously; error results notify the user and then take the same
            // path as success, so the table moves to the current depth and true is returned. Any
            // other result type throws.
            var result = _mSeriesDataService.Save(_currentMSeries);
            switch (result.ResultType)
            {
                case ResultTypes.Error:
                case ResultTypes.ErrorWithMessageOnly:
                    _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = string.Format(UserNotifications.ItemNotSaved, _currentMSeries.Name, result.ErrorMessage) });
                    goto case ResultTypes.InformationWithMessageOnly;
                case ResultTypes.InformationWithMessageOnly:
                case ResultTypes.Success:
                    CallbackTableGotoCurrentDepth(_currentMSeries.StateCurrentDepth);
                    success = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return success;
        }

        /// <summary>
        /// Without an open sequence there is nothing to confirm, so true is returned without a
        /// dialog.
        /// </summary>
        public async Task<bool> CancelMeasurementAsync()
        {
            return _mSequence == null || await _mSequence.ShowReallyQuitMeasurementDialogAsync();
        }

        /// <summary>
        /// Cancels the measurement loops, stops value watching, parks a T4 probe, closes the probe
        /// and releases motor and caliper according to the configuration. Exceptions are only
        /// logged, ProbeMeasuring is always cleared in finally and the method always returns true.
        /// </summary>
        public bool CloseMeasurement()
        {
            try
            {
                _measurementTokenSource.Cancel();

                var configuration =  _configurationDataService.Get(false);

                if(configuration.MotorType != MotorType.None)
                {
                    _continuousMeasurementCancellationTokenSource?.Cancel();
                }
               
                if(configuration.LaserCaliberType!= LaserCaliberType.None)
                {
                    _readMotorCharactersTokenSource?.Cancel();
                }

                if(configuration.ValueWatchEnabled)
                {
                    _valueWatch.Stop();
                }

                // Outside Ex mode the T4 probe is reset to its start position behind a progress
                // bar before the device closes.
                if (_driverService.IsT4Probe)
                {
                    if (!_driverService.ExMode)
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

                    // In Ex mode with unknown T4 sensor state a warning dialog is shown without
                    // awaiting it, so closing continues at once.
                    if (_driverService.ExMode)
                    {
                        if (_driverService.T4SensorsState == T4SensorsStates.Unknown)
                        {
                            var msg = "Die Sonde wurde abgeschaltet. Bitte stellen Sie sicher, dass die Sensorarme eingefahren sind bevor die Sonde aus dem Bohrloch gezogen wird.";
                            _messageBox.ShowDialogAsync(msg, NotificationType.Warning, DialogType.Notification);
                        }
                    }
                }

                _logger.Info("Closing Measurement");
                _driverService.CloseDevice();

                if(_driverService.ExMode)
                {
                    _messenger.Send(new UserNotificationMessage()
                    { Type = NotificationType.Success, Message = UserNotifications.ProbeSwitchedOff });
                }

                if(configuration.MotorType != MotorType.None)
                {
                    _motorService.Stop();
                    _motorService.Done();
                }
                if (configuration.LaserCaliberType != LaserCaliberType.None)
                {
                    _laserCaliberService.Stop();
                    _laserCaliberService.Done();
                }

                // Clearing the sequence makes CancelMeasurementAsync return true without a dialog
                // until the next measurement opens.
                _mSequence = null;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            finally
            {
                ProbeMeasuring = false;
            }

            return true;
        }

        /// <summary>
        /// Runs the blocking probe access and series creation on a pool thread.
        /// </summary>
        public Task<MSeries> CreateMSeriesForNewMeasurementAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId,
            Orientierung mLevelOrientation, MSeries selectedMSeries)
        {
            return Task.Run(() => CreateMSeriesForNewMeasurement(companyGlobalId, projectGlobalId, mLevelGlobalId, mLevelOrientation, selectedMSeries));
        }

        /// <summary>
        /// Builds a new unsaved series for the given company, project and level, either copied from
        /// the given series or from the probe's defaults, with sensors always taken from the probe.
        /// Returns null when the probe does not open; an exception while opening only shows its
        /// message on the overlay and creation continues.
        /// </summary>
        public MSeries CreateMSeriesForNewMeasurement(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Orientierung mLevelOrientation, MSeries selectedOrLastMSeries)
        {
            var createNewSeries = false;

            // Empty Guids are rejected with ArgumentNullException before the probe is opened.
            if (companyGlobalId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(companyGlobalId));
            }

            if (projectGlobalId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(projectGlobalId));
            }

            if (mLevelGlobalId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(mLevelGlobalId));
            }

            var messageBox = NinjectKernel.GetStandardKernel().Get<IMessageBox>();
            try
            {
                messageBox.SetOverlayVisible(true);

                if (!_driverService.OpenProbe())
                {
                    messageBox.SetOverlayMessage(UserNotifications.ProbeCommunicationFailed);
                    return null;
                }
            }
            catch (Exception e)
            {
                messageBox.SetOverlayMessage(e.Message);
            }
            finally
            {
                messageBox.SetOverlayVisible(false);
            }

            var sondeninfo = _driverService.Sondeninfo;

            _driverService.CreateKanalinfosRequest(mLevelOrientation);
            var newMSeries = new MSeries
            {
                Date = DateTime.Now,
                GlobalId = Guid.NewGuid(),
                CompanyGlobalId = companyGlobalId,
                ProjectGlobalId = projectGlobalId,
                MLevelGlobalId = mLevelGlobalId
            };

            // Load recent measurement series for initialisation of new measurement series...
            if (selectedOrLastMSeries != null && !selectedOrLastMSeries.Deleted)
            {
                // Initialize from last measurement series
                newMSeries.InitializeFrom(selectedOrLastMSeries);
                newMSeries.Name = IncrementName(newMSeries.Name);
                newMSeries.Description = "";
                createNewSeries = false;

                // A copied series whose orientation differs from the level's is reset to defaults,
                // since its sequence and turnover belong to the other orientation.
                if (newMSeries.Orientation != mLevelOrientation)
                {
                    createNewSeries = true;
                }
            }
            else
            {
                // There is no recent measurement series so a new one must be created.
                createNewSeries = true;
            }

            if (createNewSeries)
            {
                // Defaults: name 000, a zero measurement, the probe's default step length and ten
                // steps of depth; for example a step length of 0.5 gives a depth of 5.
                newMSeries.Name = $"{ 0:D3}";
                newMSeries.IsZeroMeasurement = true;
                newMSeries.StepLength = sondeninfo.DefaultSchrittlaenge;
                newMSeries.Orientation = mLevelOrientation;
                newMSeries.Depth = newMSeries.StepLength * 10;
                // VertikalOderHorizontal keeps the sequence and turnover type unchanged; any value
                // not listed throws.
                switch (newMSeries.Orientation)
                {
                    case Orientierung.VertikalOderHorizontal:
                        break;
                    case Orientierung.Vertikal:
                        // Beim Erstellen einer neuen Messreihe immer die Defaultwerte verwenden...
                        newMSeries.MeasuringSequence = sondeninfo.DefaultVertMessfolge;
                        newMSeries.TurnoverType = sondeninfo.DefaultVertUmschlagtyp;
                        break;
                    case Orientierung.Horizontal:
                        newMSeries.MeasuringSequence = sondeninfo.DefaultHorizMessfolge;
                        newMSeries.TurnoverType = sondeninfo.DefaultHorizUmschlagtyp;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Erstellen der Sensoren der Tabelle
            newMSeries.Sensors = new Sensors();

            // In jedem Fall die Sensoren neu ermitteln
            newMSeries.UpdateSensors(_driverService.KanalinfosRequest);
            _logger.Debug("UpdateSensors...finished");

            // Erstellen der MValues der Tabelle
            newMSeries.MValues = new MValues();
            // Only fixed step length gets its rows now; variable step length creates rows as
            // depths are entered, and continuous mode forces sequence mf10.
            switch (newMSeries.StepLengthMode)
            {
                case StepLengthMode.Fixed:
                    // MValues for messreihen with fixed steps only...
                    newMSeries.CreateEmptyMValueRows();
                    break;
                case StepLengthMode.Continuous:
                     // A continuous scan always uses mf10.
                     newMSeries.MeasuringSequence = MPMessfolge.mf10;
                    break;
            }

            // Round 0 marks a series not yet measured; the start depth is one step length for a
            // first-half 01 sequence, otherwise the full depth, for example 0.5 or 5 with the
            // defaults above.
            newMSeries.StateCurrentMeasurementRound = 0;
            if (MSeries.IsCurrentSequence01Sequence(newMSeries.MeasuringSequence, HalfProfile.FirstHalf))
            {
                newMSeries.StateCurrentDepth = newMSeries.StepLength;
            }
            else
            {
                newMSeries.StateCurrentDepth = newMSeries.Depth;
            }

            // The probe is closed again; SetupMeasurementAsync reopens it when the measurement
            // starts.
            _driverService.CloseDevice();
            return newMSeries;
        }

        /// <summary>
        /// Increments the trailing number of a name while keeping its digit count as minimum width:
        /// Series007 gives Series008 and A99 gives A100. An empty name gives 000.
        /// </summary>
        private string IncrementName(string lastname)
        {
            string result;
            try
            {
                var countAll = lastname.Length;
                var countDigits = 0;
                for (var index = countAll - 1; index >= 0; index--)
                {
                    if (!char.IsDigit(lastname[index]))
                    {
                        break;
                    }

                    countDigits++;
                }

                var noDigits = lastname.Substring(0, countAll - countDigits);
                var digits = lastname.Substring(countAll - countDigits);

                if (string.IsNullOrEmpty(noDigits) && string.IsNullOrEmpty(digits))
                {
                    // no name... create a numbered one
                    return $"{ 0:D3}";
                }

                // increment number counter

                var i = Convert.ToInt32(digits) + 1;

                // check if new name length is in sync with old name length

                var format = "";
                for (var index = 0; index < digits.Length; index++)
                {
                    format = format + "0";
                }
                result = noDigits + i.ToString(format);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error auto naming of new measurement series");
                result = string.Empty;
            }

            if (string.IsNullOrEmpty(result))
            {
                result = lastname; // fallback, hope that name is unique...
            }

            // An unchanged name gets a space and the current time in yyyy-MM-dd HH-mm-ss form
            // appended, so a name such as Alpha still becomes a different one.
            if (result == lastname)
            {
                // no name change discovered so the name must be changed to unique name by rule
                result += " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            }

            return result;
        }

        /// <summary>
        /// After confirmation, recomputes the four T4 offsets so that every raw reading plus its
        /// offset equals their average, then saves the configuration. A missing reading counts as 0
        /// because the lookup results are not checked.
        /// </summary>
        public async void CalibrateT4ProbeAsync()
        {
            var msg = AppResources.T4ConfirmCalibration;
            var messageDialogResult = await _messageBox.ShowDialogAsync(AppResources.Calibration, msg, NotificationType.Question, DialogType.OkCancel);
            if (messageDialogResult == MessageDialogResult.Affirmative)
            {
                GetMeasuredValueDelegate(Sensortyp.T1, out var vA);
                GetMeasuredValueDelegate(Sensortyp.T2, out var vB);
                GetMeasuredValueDelegate(Sensortyp.T3, out var vC);
                GetMeasuredValueDelegate(Sensortyp.T4, out var vD);
                var configurationDataService = NinjectKernel.GetStandardKernel().Get<IConfigurationDataService>();
                var configuration = configurationDataService.Get(false);
                // Stored readings already include the current offsets from CallbackMValuesView, so
                // these are subtracted first to get raw values.
                vA = vA - configuration.T4Offset[0];
                vB = vB - configuration.T4Offset[1];
                vC = vC - configuration.T4Offset[2];
                vD = vD - configuration.T4Offset[3];
                // For raw values 10, 12, 14 and 16 the average is 13, giving offsets 3, 1, -1 and
                // -3.
                var avg = (vA + vB + vC + vD) / 4;
                configuration.T4Offset[0] = avg - vA;
                configuration.T4Offset[1] = avg - vB;
                configuration.T4Offset[2] = avg - vC;
                configuration.T4Offset[3] = avg - vD;
                configurationDataService.Save(configuration);
                _logger.Info($"{configuration.T4Offset[0]}|{configuration.T4Offset[1]}|{configuration.T4Offset[2]}|{configuration.T4Offset[3]}");
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Success, Message = UserNotifications.CalibrationFinished });
            }
        }

        /// <summary>
        /// Sets the motor's zero position after the user confirms. Only a failed SetZeroPosition
        /// returns false; every other path, including a declined dialog, sets ZeroPositionSet and
        /// returns true.
        /// </summary>
        public async Task<bool> MotorSetZeroAsync()
        {
            var msg = UserNotifications.MotorSetZeroQuestion;
            var result = await _messageBox.ShowDialogAsync(msg, NotificationType.Question, DialogType.OkCancel);
            if (result == MessageDialogResult.Affirmative)
            {
                if (!_motorService.SetZeroPosition())
                {
                    msg = UserNotifications.MotorSetZeroError;
                    await _messageBox.ShowDialogAsync(msg, NotificationType.Error, DialogType.Notification);
                    return false;
                }
            }


            MotorState = MotorState.ZeroPositionSet;
            return true;
        }

        /// <summary>
        /// A move from the upper position is recorded as a requested move to depth, and one from
        /// the zero position as a requested stop at depth; other states stay as they are before the
        /// velocity is sent.
        /// </summary>
        public bool MotorSetVelocity(double targetDepthVelocity)
        {
            if (MotorState == MotorState.UpperPosition)
            {
                MotorState = MotorState.StartMovingToDepthRequested;
            }
            if (MotorState == MotorState.ZeroPositionSet)
            {
                MotorState = MotorState.StopMovingToDepthRequested;
            }

            return _motorService.SetTargetDepthVelocity(targetDepthVelocity);
        }

        /// <summary>
        /// Stops the movement; on failure the user is notified and the state is left unchanged. On
        /// success a requested move falls back to its starting state, upper or zero position, and
        /// other states stay as they are.
        /// </summary>
        public bool MotorStop()
        {

            if (!_motorService.StopMovement())
            {
                _messenger.Send(new UserNotificationMessage()
                { Type = NotificationType.Error, Message = UserNotifications.MotorStopError });
                return false;
            }

            if (MotorState == MotorState.StartMovingToDepthRequested)
            {
                MotorState = MotorState.UpperPosition;
            }

            if (MotorState == MotorState.StopMovingToDepthRequested)
            {
                MotorState = MotorState.ZeroPositionSet;
            }
            return true;
        }

        /// <summary>
        /// Requires _targetPosition to be set beforehand; the velocity limit is sent first, and a
        /// failure of either call returns false without moving.
        /// </summary>
        bool MoveMotor(int motorVelocity)
        {
            if (!_motorService.SetMaxVelocity(motorVelocity))
            {
                return false;
            }

            if (!_motorService.MoveToAbsDepth(_targetPosition))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Outcomes of ContinuousMotorMeasurement, mapped to a state and a dialog by
        /// HandleContinuousMotorMeasurement.
        /// </summary>
        enum ContinuousMotorMeasurementError
        {
            Ok,
            DownMoveMotorError,
            DownCancellation,
            UpMoveMotorError,
            UpCancellation,
            DownUpException
        }
        /// <summary>
        /// Blocks while lowering the probe to the series depth plus the dive depth at maximum
        /// velocity, then pulls it up to the minimum depth at the series velocity while recording
        /// CSV rows. Each wait polls every 100 ms and returns on cancellation; any exception
        /// becomes DownUpException.
        /// </summary>
        private ContinuousMotorMeasurementError ContinuousMotorMeasurement()
        {
            try
            {
                var m = _currentMSeries.Depth;
                // The target goes beyond the series depth by the configured dive depth, for
                // example 20 plus 0.5 gives 20.5.
                _targetPosition = m +
                                  _configurationDataService.Get().DiveDepth;
                if (!MoveMotor(_configurationDataService.Get().MotorMaxVelocity))
                {
                    MotorState = MotorState.StopMovingToUpperPositionRequested;
                    _logger.Debug("ContinuousMotorMeasurementError.DownMoveMotorError");
                    return ContinuousMotorMeasurementError.DownMoveMotorError;
                }

                while (!_motorService.ActualDepthReached)
                {
                    if (_continuousMeasurementCancellationToken.IsCancellationRequested)
                    {
                        return ContinuousMotorMeasurementError.DownCancellation;
                    }

                    Thread.Sleep(100);
                }

                // An AxisPro motor is prepared for continuous measuring between the two moves.
                if (_configurationDataService.Get().MotorType == MotorType.AxisPro)
                {
                    _motorService.InitForContinuousMeasurement();
                }

                _targetPosition = _currentMSeries.MinDepth;
                if (!MoveMotor(_currentMSeries.ContinuousMeasurementVelocity))
                {
                    MotorState = MotorState.StopMovingToUpperPositionRequested;
                    _logger.Debug("ContinuousMotorMeasurementError.UpMoveMotorError");
                    return ContinuousMotorMeasurementError.UpMoveMotorError;
                }

                _continuousSaveMotorProbeLaser = true;
                try
                {
                   // The CSV task is not awaited; it ends when the token is cancelled or recording
                   // is switched off in finally below.
                   Task.Run(() => ContinuousSaveMotorProbeLaser(_continuousMeasurementCancellationToken));
                    // The first loop waits until the reached flag of the downward move clears, so
                    // the second does not end before the upward move has begun.
                    while (_motorService.ActualDepthReached)
                    {
                        if (_continuousMeasurementCancellationToken.IsCancellationRequested)
                        {
                            return ContinuousMotorMeasurementError.UpCancellation;
                        }

                        Thread.Sleep(100);
                    }

                    while (!_motorService.ActualDepthReached)
                    {
                        if (_continuousMeasurementCancellationToken.IsCancellationRequested)
                        {
                            return ContinuousMotorMeasurementError.UpCancellation;
                        }

                        Thread.Sleep(100);
                    }
                }
                finally
                {
                    // Recording stops and an upward stop is marked whether the pass ended, was
                    // cancelled or failed.
                    _continuousSaveMotorProbeLaser = false;
                    MotorState = MotorState.StopMovingToUpperPositionRequested;
                }
            }
            catch (Exception e)
            {
                MotorState = MotorState.StopMovingToUpperPositionRequested;
                _logger.Debug("ContinuousMotorMeasurementError.DownUpException");
                return ContinuousMotorMeasurementError.DownUpException;
            }
            return ContinuousMotorMeasurementError.Ok;
        }

        #endregion
    }
}
