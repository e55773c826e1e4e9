/*
 * Runs one measurement over a grid of depths and keeps the current depth and round. It moves a
 * table to each position and reports state through delegates the caller supplies.
 * ShowStartDialogAsync sets or resumes the start position, calibrates caliper probes against a
 * reference diameter, zeroes a laser sensor and asks the user to begin. The stepping methods then
 * move one step length at a time between the step length and the series depth. At an end of that
 * range a sequence either switches from round 1 to round 2 with a dialog or asks whether the
 * measurement is complete. Each step that goes on reports the new state through UpdateState and
 * moves the table through GotoCurrent, and SaveAsync records the state in the series before it
 * saves values.
 */
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using NLog;
using SELDANOR.Drivers;
using BRADENO.Resources;

namespace BRADENO.ServiceLayer.Concrete;

public class MSequence
{
    private readonly Logger _logger = LogManager.GetLogger(nameof(MSequence));
    
    /// <summary>
    /// Both services are taken from the shared Ninject kernel each time an instance is constructed.
    /// </summary>
    private readonly IMessageBox _messageBox =  NinjectKernel.GetStandardKernel().Get<IMessageBox>();
    private readonly IMessenger _messenger = NinjectKernel.GetStandardKernel().Get<IMessenger>();
    
    /// <summary>
    /// The series being measured: its sensors receive calibration offsets and a zero value, and the
    /// constructor sets its Date.
    /// </summary>
    private readonly MSeries _mSeries;
    /// <summary>
    /// Reference diameter for caliper calibration. It is divided by 2 and then by 1000 to give a
    /// radius in m, so it is read as mm; zero or less stops ShowStartDialogAsync with an error
    /// notification.
    /// </summary>
    private readonly double _kal4CalibrationDiameter;
    /// <summary>
    /// Caller-supplied callbacks: state display, table positioning, saving values, and
    /// single-sensor readings that return false when the reading fails.
    /// </summary>
    private readonly UpdateState UpdateState;
    private readonly GotoCurrent GotoCurrent;
    private readonly SaveMValues SaveMValuesAsync;
    private readonly GetMeasuredValue GetMeasuredValue;

    private readonly double _stepLength;
    private readonly double _depth;
    private readonly MPMessfolge _measuringSequence;
    private readonly MPUmschlagtyp _turnoverType;
    /// <summary>
    /// The position being measured. A round of 0 passed in means a fresh run and any other round a
    /// resumed one (see ShowStartDialogAsync).
    /// </summary>
    private double _currentDepth;
    /// <summary>
    /// Mark of the furthest position reached by stepping forward from the mark. It moves only in
    /// GotoNextStepAsync, and only when that step starts at the mark, which caps manual forward
    /// stepping at it.
    /// </summary>
    private double _lastCurrentDepth;
    private int _lastMeasurementRound;
    private int _measurementRound;
    /// <summary>
    /// Depth bounds: the first step and the full series depth. With step length 10 and depth 100,
    /// the reachable depths are 10, 20, … 100.
    /// </summary>
    double MinTiefeMessung;
    double MaxTiefeMessung;

    private IDriverService DriverService { get; set; }

    /// <summary>
    /// Read-only to callers; only ShowStartDialogAsync and the stepping methods change these
    /// values.
    /// </summary>
    public int MeasurementRound
    {
        get { return _measurementRound; }
    }
    public double CurrentDepth
    {
        get { return _currentDepth; }
    }

    public MSequence(MSeries mSeries, double kal4CalibrationDiameter, double currentDepth, int measurementRound,
        UpdateState updateState,
        GotoCurrent gotoCurrent,
        SaveMValues saveMValuesAsync,
        GetMeasuredValue getMeasuredValue,
        IDriverService driverService)
    {
        // Step length and depth are read once here, so the bounds below stay fixed for this
        // object's lifetime.
        DriverService = driverService;
        this._mSeries = mSeries;
        this._kal4CalibrationDiameter = kal4CalibrationDiameter;
        this.UpdateState = updateState;
        this.GotoCurrent = gotoCurrent;
        this.SaveMValuesAsync = saveMValuesAsync;
        this.GetMeasuredValue = getMeasuredValue;
        _stepLength = mSeries.StepLength;
        _depth = mSeries.Depth;
        _measuringSequence = mSeries.MeasuringSequence;
        _turnoverType = mSeries.TurnoverType;
        // Constructing a sequence stamps the series with the current time.
        mSeries.Date = DateTime.Now;
        MinTiefeMessung = _stepLength;
        MaxTiefeMessung = _depth;
        _currentDepth = currentDepth;
        _measurementRound = measurementRound;
        // The mark starts at the given position, so the first non-manual step after a resume
        // starts at the mark and carries it forward.
        _lastCurrentDepth = _currentDepth;
        _lastMeasurementRound = _measurementRound;
    }

    private void TableGotoCurrent(double depth)
    {
        GotoCurrent.Invoke(depth);
    }

    private void UpdateStateView()
    {
        // Depth and round are reported together, so both must be final before this is called.
        UpdateState.Invoke(_currentDepth, _measurementRound);
    }

    /// <summary>
    /// Sets the start position, calibrates caliper sensors and zeroes the laser where present, then
    /// asks to start. Returns false on a resumed step that ends the run, a missing reference
    /// diameter, a failed reading on K1-K4 or the laser, laser cancel, or a start dialog not
    /// confirmed.
    /// </summary>
    public async Task<bool> ShowStartDialogAsync()
    {
        // Round 0 is a fresh run. It becomes round 1, and the start depth is the step length or
        // the full depth depending on MSeries.IsCurrentSequence01Sequence for the first half.
        if (_measurementRound == 0)
        {
            _measurementRound = 1;
            if (MSeries.IsCurrentSequence01Sequence(_measuringSequence, HalfProfile.FirstHalf))
            {
                _currentDepth = _stepLength;
            }
            else
            {
                _currentDepth = _depth;
            }
        }
        else
        {
            // A resumed run first advances one step from the saved position. That step may switch
            // rounds or show the completion dialog, and its false result ends this method.
            if (!await GotoNextStepAsync(false))
            {
                return false;
            }
        }
        // The view and the table are updated before any calibration, so they show the new position
        // even if a later dialog or reading returns false.
        UpdateStateView();
        TableGotoCurrent(_currentDepth);
        
        string message;
        
        // Calibration
        if (DriverService.IsKAL4Probe || DriverService.IsKAL8Probe)
        {
            // Check that we have a reference diameter
            if (_kal4CalibrationDiameter <= 0)
            {
                _messenger.Send(new UserNotificationMessage
                {
                    Type = NotificationType.Error,
                    Message = UserNotifications.ErrorKALCalibration
                });
                return false;
            }

            // Calculate offset difference between reference radius and measured radius
            var referenceRadius = _kal4CalibrationDiameter / 2 / 1000; // in m
            
            _logger.Debug("CAL-Probe: Calibrating...");
            // All eight sensors are fetched for both probe types, but K5-K8 are only used when the
            // probe is KAL8.
            Sensor k1Sensor = _mSeries.Sensors.GetSensor(Sensortyp.K1);
            Sensor k2Sensor = _mSeries.Sensors.GetSensor(Sensortyp.K2);
            Sensor k3Sensor = _mSeries.Sensors.GetSensor(Sensortyp.K3);
            Sensor k4Sensor = _mSeries.Sensors.GetSensor(Sensortyp.K4);
            Sensor k5Sensor = _mSeries.Sensors.GetSensor(Sensortyp.K5);
            Sensor k6Sensor = _mSeries.Sensors.GetSensor(Sensortyp.K6);
            Sensor k7Sensor = _mSeries.Sensors.GetSensor(Sensortyp.K7);
            Sensor k8Sensor = _mSeries.Sensors.GetSensor(Sensortyp.K8);
            // Calibration runs only on an Affirmative answer; Negative only logs and warns. In
            // both cases the method continues with whatever offsets the sensors then hold.
            MessageDialogResult result = await _messageBox.ShowDialogAsync(UserNotifications.CalibrateProbe, 
                string.Format(UserNotifications.StartDialogKAL, _kal4CalibrationDiameter),
                NotificationType.Information, DialogType.OkCancel);
            if (result == MessageDialogResult.Affirmative)
            {
                // Offsets are cleared before any reading. If K2 fails, K1 has its new offset,
                // K2-K4 stay at 0, and the method returns false.
                k1Sensor.Offset = 0;
                k2Sensor.Offset = 0;
                k3Sensor.Offset = 0;
                k4Sensor.Offset = 0;
                if (DriverService.IsKAL8Probe)
                {
                    k5Sensor.Offset = 0;
                    k6Sensor.Offset = 0;
                    k7Sensor.Offset = 0;
                    k8Sensor.Offset = 0;                    
                }

                if (GetMeasuredValue.Invoke(Sensortyp.K1, out double measuredValue))
                {
                    // The offset is the reference radius minus the reading. With a 50 mm
                    // reference, the radius is 50 / 2 / 1000 = 0.025 m, so a reading of 0.0248
                    // gives an offset of 0.0002.
                    var offsetDifference = referenceRadius - measuredValue;
                    k1Sensor.Offset = offsetDifference;
                }
                else
                {
                   _logger.Error("GetMeasuredValue failed for {0}, Messkanal {1}", k1Sensor.Name(), k1Sensor.Messkanal);
                   return false;
                }
                if (GetMeasuredValue.Invoke(Sensortyp.K2, out measuredValue))
                {
                    var offsetDifference = referenceRadius - measuredValue;
                    k2Sensor.Offset = offsetDifference;
                }
                else
                {
                    _logger.Error("GetMeasuredValue failed for {0}, Messkanal {1}", k2Sensor.Name(), k2Sensor.Messkanal);
                    return false;
                }
                if (GetMeasuredValue.Invoke(Sensortyp.K3, out measuredValue))
                {
                    var offsetDifference = referenceRadius - measuredValue;
                    k3Sensor.Offset = offsetDifference;
                }
                else
                {
                    _logger.Error("GetMeasuredValue failed for {0}, Messkanal {1}", k3Sensor.Name(), k3Sensor.Messkanal);
                    return false;
                }
                if (GetMeasuredValue.Invoke(Sensortyp.K4, out measuredValue))
                {
                    var offsetDifference = referenceRadius - measuredValue;
                    k4Sensor.Offset = offsetDifference;
                }
                else
                {
                    _logger.Error("GetMeasuredValue failed for {0}, Messkanal {1}", k4Sensor.Name(), k4Sensor.Messkanal);
                    return false;
                }

                // Unlike K1-K4, a failed reading on K5-K8 is only logged; that sensor keeps offset
                // 0 and calibration goes on.
                if (DriverService.IsKAL8Probe)
                {
                    if (GetMeasuredValue.Invoke(Sensortyp.K5, out measuredValue))
                    {
                        var offsetDifference = referenceRadius - measuredValue;
                        k5Sensor.Offset = offsetDifference;
                    }
                    else
                    {
                        _logger.Error("GetMeasuredValue failed for {0}, Messkanal {1}", k5Sensor.Name(),
                            k5Sensor.Messkanal);
                    }

                    if (GetMeasuredValue.Invoke(Sensortyp.K6, out measuredValue))
                    {
                        var offsetDifference = referenceRadius - measuredValue;
                        k6Sensor.Offset = offsetDifference;
                    }
                    else
                    {
                        _logger.Error("GetMeasuredValue failed for {0}, Messkanal {1}", k6Sensor.Name(),
                            k6Sensor.Messkanal);
                    }

                    if (GetMeasuredValue.Invoke(Sensortyp.K7, out measuredValue))
                    {
                        var offsetDifference = referenceRadius - measuredValue;
                        k7Sensor.Offset = offsetDifference;
                    }
                    else
                    {
                        _logger.Error("GetMeasuredValue failed for {0}, Messkanal {1}", k7Sensor.Name(),
                            k7Sensor.Messkanal);
                    }

                    if (GetMeasuredValue.Invoke(Sensortyp.K8, out measuredValue))
                    {
                        var offsetDifference = referenceRadius - measuredValue;
                        k8Sensor.Offset = offsetDifference;
                    }
                    else
                    {
                        _logger.Error("GetMeasuredValue failed for {0}, Messkanal {1}", k8Sensor.Name(),
                            k8Sensor.Messkanal);
                    }
                }
                
                _messenger.Send(new UserNotificationMessage 
                    { Type = NotificationType.Information, Message = UserNotifications.CalibrationFinished });
                _logger.Debug("CAL-Probe: Calibrating...finished");
            }

            if (result == MessageDialogResult.Negative)
            {
                _logger.Debug("CAL-Probe: Calibration cancelled by user");
                _messenger.Send(new UserNotificationMessage
                {
                    Type = NotificationType.Warning, Message = UserNotifications.CalibrationCancelled
                });
            }

            // Offsets are logged whether the calibration dialog was confirmed or cancelled.
            _logger.Info($"Offsets 1-4: {k1Sensor.Offset} {k2Sensor.Offset} {k3Sensor.Offset} {k4Sensor.Offset}");
            if (DriverService.IsKAL8Probe)
            {
                _logger.Info($"Offsets 5-8: {k5Sensor.Offset} {k6Sensor.Offset} {k7Sensor.Offset} {k8Sensor.Offset}");
            }
        }
        
        // HPG Laser
        // Prompt M development to position head on reference layer, then zero laser
        var hpgSensor = _mSeries.Sensors.GetSensor(Sensortyp.S);
        // The laser step runs only when the series has an S sensor. Only an explicit Negative
        // answer stops the method; otherwise the current reading becomes the sensor's ZeroValue,
        // and a failed reading returns false.
        if (hpgSensor != null)
        {
            var result = await _messageBox.ShowDialogAsync(UserNotifications.StartMeasurement,
                UserNotifications.StartDialogHPG, NotificationType.Information, DialogType.OkCancel);
            if (result == MessageDialogResult.Negative) return false;
            if (GetMeasuredValue.Invoke(Sensortyp.S, out double measuredValue))
            {
                hpgSensor.ZeroValue = measuredValue;
            }
            else
            {
                return false;
            }
        }

        // Round 1 gets the first-round text. Later rounds pick a text by turnover type, and a type
        // not listed here leaves the message empty. Each text is formatted with the current depth.
        message = "";
        if (_measurementRound == 1)
        {
            message = string.Format(UserNotifications.StartDialog1, _currentDepth);
        }
        else
        {
            switch (_turnoverType)
            {
                case MPUmschlagtyp.usKeiner:
                    message = string.Format(UserNotifications.StartDialog2Keiner, _currentDepth);
                    break;
                case MPUmschlagtyp.us180Grad:
                    message = string.Format(UserNotifications.StartDialog2Drehung180, _currentDepth);
                    break;
                case MPUmschlagtyp.usAnschlussvert:
                    message = string.Format(UserNotifications.StartDialog2Anschlussvert, _currentDepth);
                    break;
                case MPUmschlagtyp.us90Gradlinks:
                    message = string.Format(UserNotifications.StartDialog2Drehung90, _currentDepth);
                    break;
            }
        }

        // Variable step mode replaces whatever text was chosen above.
        if (_mSeries.StepLengthMode == StepLengthMode.Variable)
        {
            message = UserNotifications.StartDialogVariableStepMode; 
        }

        // Defaults to Affirmative, so skipping the dialog below counts as consent and the method
        // returns true.
        var current_result = MessageDialogResult.Affirmative;
        // Skip overall start maesurement dialog if probe is in EWD mode, since we'll do a full wizard in MProbePageViewModel for EWD mode
        // and don't want the notification messages to appear out of sequence
        if (NinjectKernel.GetStandardKernel().Get<IConfigurationDataService>().Get().MotorType != MotorType.EtheCAT)
        {
            current_result = await _messageBox.ShowDialogAsync(UserNotifications.StartMeasurement, message,
                NotificationType.Information, DialogType.OkCancel);
        }
        
        return current_result == MessageDialogResult.Affirmative;
    }

    /// <summary>
    /// Returns true only when the user confirms, after the measurement has been closed and the
    /// service has navigated back. Callers treat true as the end of stepping; on false they stay at
    /// the clamped last position.
    /// </summary>
    private async Task<bool> ShowMeasurementCompleteDialogAsync()
    {
        MessageDialogResult result = await _messageBox.ShowDialogAsync(UserNotifications.MeasurementComplete,
            UserNotifications.MessungVollstaendigEnde,
            NotificationType.Warning, DialogType.OkCancel);
        if (result == MessageDialogResult.Affirmative)
        {
            var measurementService = NinjectKernel.GetStandardKernel().Get<IMeasurementService>();
            measurementService.CloseMeasurement();
            measurementService.CallbackNavigateBack();
        }

        return result == MessageDialogResult.Affirmative;
    }

    /// <summary>
    /// Asks the user to start round 1. The start is the upper bound when
    /// MSeries.IsCurrentSequence01Sequence holds for the first half, otherwise the lower bound. The
    /// text depends on turnover type and, for usKeiner, on the sequence.
    /// </summary>
    private async Task<bool> ShowFirstSequenceDialogAsync()
    {
        var message = UserNotifications.ErsteMessdurchgang + " ";
        double startPosition;
        if (MSeries.IsCurrentSequence01Sequence(_measuringSequence, HalfProfile.FirstHalf))
        {
            startPosition = MaxTiefeMessung;
        }
        else
        {
            startPosition = MinTiefeMessung;
        }
        switch (_turnoverType)
        {
            case MPUmschlagtyp.usKeiner:
                // For usKeiner, mf01u01 and mf10u10 use the first text and every other sequence
                // uses the second.
                if (_measuringSequence == MPMessfolge.mf01u01 || _measuringSequence == MPMessfolge.mf10u10)
                {
                    message += string.Format(UserNotifications.ErsteMessungDialogKeiner1, startPosition);
                }
                else
                {
                    message += string.Format(UserNotifications.ErsteMessungDialogKeiner2, startPosition);
                }

                break;
            case MPUmschlagtyp.us180Grad:
                message += string.Format(UserNotifications.ErsteMessungDialogDrehung180, startPosition);
                break;
            case MPUmschlagtyp.usAnschlussvert:
                message += string.Format(UserNotifications.ErsteMessungDialogAnschlussvert, startPosition);
                break;
            case MPUmschlagtyp.us90Gradlinks:
                message += string.Format(UserNotifications.ErsteMessungDialogDrehung90, startPosition);
                break;
        }

        var result = await _messageBox.ShowDialogAsync(UserNotifications.StartMeasurement,
            message, NotificationType.Information, DialogType.OkCancel);
        var returnResult = result == MessageDialogResult.Affirmative;
        // On cancel the user is asked whether to quit. If they decline, this dialog is shown again
        // by recursion, so the result is true once the start is confirmed and false once quitting
        // is confirmed.
        if (!returnResult)
        {
            if (!await ShowReallyQuitMeasurementDialogAsync())
            {
                if (await ShowFirstSequenceDialogAsync())
                {
                    returnResult = true;
                }
            }
        }
        
        return returnResult;
    }

    /// <summary>
    /// Same as ShowFirstSequenceDialogAsync but for round 2. It first moves the table to the
    /// current depth, and uses the lower bound when MSeries.IsCurrentSequence01Sequence holds for
    /// the second half.
    /// </summary>
    private async Task<bool> ShowSecondSequenceDialogAsync()
    {
        TableGotoCurrent(_currentDepth);
        var message = UserNotifications.ZweiteMessdurchgang + " ";
        double startPosition;
        if (MSeries.IsCurrentSequence01Sequence(_measuringSequence, HalfProfile.SecondHalf))
        {
            startPosition = MinTiefeMessung;
        }
        else
        {
            startPosition = MaxTiefeMessung;
        }

        switch (_turnoverType)
        {
            case MPUmschlagtyp.usKeiner:
                if (_measuringSequence == MPMessfolge.mf01u01 || _measuringSequence == MPMessfolge.mf10u10)
                {
                    message += string.Format(UserNotifications.ZweiteMessungDialogKeiner1, startPosition);
                }
                else
                {
                    message += string.Format(UserNotifications.ZweiteMessungDialogKeiner2, startPosition);
                }

                break;
            case MPUmschlagtyp.us180Grad:
                message += string.Format(UserNotifications.ZweiteMessungDialogDrehung180, startPosition);
                break;
            case MPUmschlagtyp.usAnschlussvert:
                message += string.Format(UserNotifications.ZweiteMessungDialogAnschlussvert, startPosition);
                break;
            case MPUmschlagtyp.us90Gradlinks:
                message += string.Format(UserNotifications.ZweiteMessungDialogDrehung90, startPosition);
                break;
        }

        var result = await _messageBox.ShowDialogAsync(UserNotifications.PositionProbe,
            message, NotificationType.Information, DialogType.OkCancel);
        var returnResult = result == MessageDialogResult.Affirmative;
        // The same cancel-then-quit loop as the round 1 dialog.
        if (!returnResult)
        {
            if (!await ShowReallyQuitMeasurementDialogAsync())
            {
                if (await ShowSecondSequenceDialogAsync())
                {
                    returnResult = true;
                }
            }
        }

        return returnResult;
    }

    /// <summary>
    /// Returns true when the run should end: either no probe measurement is running, so no question
    /// is asked, or the user confirmed and the measurement was closed. False means the user chose
    /// to continue.
    /// </summary>
    public async Task<bool> ShowReallyQuitMeasurementDialogAsync()
    {
        var measurementService = NinjectKernel.GetStandardKernel().Get<IMeasurementService>();
        if (measurementService.ProbeMeasuring)
        {
            var result = await _messageBox.ShowDialogAsync(UserNotifications.MessungWirklichBeenden,
                NotificationType.Warning, DialogType.OkCancel);
            if (result == MessageDialogResult.Affirmative)
            {
                measurementService.CloseMeasurement();
            }

            return result == MessageDialogResult.Affirmative;
        }

        return true;
    }

    /// <summary>
    /// The order matters: the position is recorded on the series before the delegate saves values
    /// for that same depth and round.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        _mSeries.SetState(_currentDepth, _measurementRound);
        return await SaveMValuesAsync.Invoke(_currentDepth, _measurementRound);
    }

    /// <summary>
    /// Only fixed step mode moves. The result is the negation of the inner call, so it is true when
    /// the run was ended in a dialog and false when stepping goes on. Variable mode returns false
    /// without moving, and any other mode throws ArgumentOutOfRangeException.
    /// </summary>
    public async Task<bool> GotoNextStepAsync()
    {
        var returnVal = false;

        switch (_mSeries.StepLengthMode)
        {
            case StepLengthMode.Fixed:
                returnVal = !await GotoNextStepAsync(false);
                break;
            case StepLengthMode.Variable:
                returnVal = false;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return returnVal;
    }

    /// <summary>
    /// Advances one step by the rules of the sequence and returns whether the run goes on. False
    /// means it was ended in a completion, quit or round-switch dialog. In variable mode nothing
    /// moves, and the view is refreshed and true returned.
    /// </summary>
    public async Task<bool> GotoNextStepAsync(bool handbetrieb)
    {
        bool saveFlag = false;
        bool canGoForward = true; // signalize, if a step has to be abort

        if (_mSeries.StepLengthMode == StepLengthMode.Fixed)
        {
            // A manual step from the mark does not move. Example: with the mark at 20 in round 1,
            // stepping back to 10 and then manually forward reaches 20. A further manual forward
            // step finds the position equal to the mark and stays.
            if (handbetrieb && _currentDepth == _lastCurrentDepth && _measurementRound == _lastMeasurementRound)
            {
                canGoForward = true;
            }
            else
            {
                // saveFlag records whether this step starts at the mark; only then does the mark
                // follow the new position below.
                saveFlag = _currentDepth == _lastCurrentDepth && _measurementRound == _lastMeasurementRound;

                switch (_measuringSequence)
                {
                    // Steps upward; past the upper bound it steps back and asks for completion.
                    // With step 10 and depth 100, 100 + 10 = 110 is over 100, so the depth returns
                    // to 100.
                    case MPMessfolge.mf01: // Auto 0->1
                        _currentDepth += _stepLength;
                        if (_currentDepth > MaxTiefeMessung)
                        {
                            _currentDepth -= _stepLength;
                            if (await this.ShowMeasurementCompleteDialogAsync())
                            {
                                canGoForward = false;
                            }
                        }

                        break;
                    // In round 1, passing the upper bound starts round 2 at the lower bound with
                    // the round 2 dialog. In round 2 it clamps and asks for completion, as mf01
                    // does.
                    case MPMessfolge.mf01u01: // Auto 1->0
                        _currentDepth += _stepLength;
                        if (_currentDepth > MaxTiefeMessung)
                        {
                            if (_measurementRound == 1)
                            {
                                _measurementRound = 2;
                                _currentDepth = MinTiefeMessung;
                                canGoForward = await ShowSecondSequenceDialogAsync();
                            }
                            else
                            {
                                _currentDepth -= _stepLength;
                                if (await ShowMeasurementCompleteDialogAsync())
                                {
                                    canGoForward = false;
                                }
                            }
                        }

                        break;
                    // Round 1 steps up and round 2 steps down. Passing 100 in round 1 starts round
                    // 2 at the upper bound itself, so depth 100 comes up again. In round 2, 10 −
                    // 10 = 0 is below the lower bound of 10, so the depth returns to 10 and
                    // completion is asked.
                    case MPMessfolge.mf01u10: // Dauerwechsel-Doppelbetrieb
                        if (_measurementRound == 1)
                        {
                            _currentDepth += _stepLength;
                        }
                        else
                        {
                            _currentDepth -= _stepLength;
                        }

                        if (_measurementRound == 1)
                        {
                            if (_currentDepth > MaxTiefeMessung)
                            {
                                _measurementRound = 2;
                                _currentDepth = MaxTiefeMessung;
                                canGoForward = await ShowSecondSequenceDialogAsync();
                            }
                        }
                        else
                        {
                            if (_currentDepth < MinTiefeMessung)
                            {
                                _currentDepth += _stepLength;
                                if (await ShowMeasurementCompleteDialogAsync())
                                {
                                    canGoForward = false;
                                }
                            }
                        }

                        break;
                    // Steps downward; below the lower bound it steps back and asks for completion.
                    case MPMessfolge.mf10: // Dauerwechsel-Einzelbetrieb Max -> Min
                        _currentDepth -= _stepLength;
                        if (_currentDepth < MinTiefeMessung)
                        {
                            _currentDepth += _stepLength;
                            if (await ShowMeasurementCompleteDialogAsync())
                            {
                                canGoForward = false;
                            }
                        }

                        break;
                    // Round 1 steps down. Below the lower bound, round 2 starts again from the
                    // upper bound with the round 2 dialog; in round 2 it clamps and asks for
                    // completion.
                    case MPMessfolge.mf10u10: // Dauerwechsel-Einzelbetrieb Min -> Max
                        _currentDepth -= _stepLength;
                        if (_currentDepth < MinTiefeMessung)
                        {
                            if (_measurementRound == 1)
                            {
                                _measurementRound = 2;
                                _currentDepth = MaxTiefeMessung;
                                canGoForward = await ShowSecondSequenceDialogAsync();
                            }
                            else
                            {
                                _currentDepth += _stepLength;
                                if (await ShowMeasurementCompleteDialogAsync())
                                {
                                    canGoForward = false;
                                }
                            }
                        }

                        break;
                    // Round 1 steps down and round 2 steps up. Going below the lower bound starts
                    // round 2 at that bound. Going past the upper bound in round 2 clamps and
                    // shows the quit dialog, which returns true without asking when no probe
                    // measurement is running.
                    case MPMessfolge.mf10u01:
                        // Auto 1->0_Auto Dekompaktion
                        if (_measurementRound == 1)
                        {
                            _currentDepth -= _stepLength;
                        }
                        else
                        {
                            _currentDepth += _stepLength;
                        }

                        if (_measurementRound == 1)
                        {
                            if (_currentDepth < MinTiefeMessung)
                            {
                                _measurementRound = 2;
                                _currentDepth = MinTiefeMessung;
                                canGoForward = await ShowSecondSequenceDialogAsync();
                            }
                        }
                        else
                        {
                            if (_currentDepth > MaxTiefeMessung)
                            {
                                _currentDepth -= _stepLength;
                                if (await ShowReallyQuitMeasurementDialogAsync())
                                {
                                    canGoForward = false;
                                }
                            }
                        }

                        break;
                }
            }
        }

        // Rounding to one decimal place removes floating-point residue from repeated additions, so
        // equality checks against the mark hold. For example, 0.1 + 0.2 gives 0.30000000000000004,
        // and 0.3 after rounding.
        _currentDepth = Math.Round(_currentDepth, 1);
        // The mark is set after rounding, so later comparisons use rounded values on both sides.
        if (saveFlag)
        {
            _lastCurrentDepth = _currentDepth;
            _lastMeasurementRound = _measurementRound;
        }

        // A run ended in a dialog neither refreshes the view nor moves the table.
        if (canGoForward)
        {
            UpdateStateView();
            TableGotoCurrent(_currentDepth);
        }

        return canGoForward;
    }

    /// <summary>
    /// Passes true, so a step from the mark does not move while any other step moves as usual.
    /// </summary>
    public async Task<bool> GotoNextStepManuallyAsync()
    {
        return await GotoNextStepAsync(true);
    }

    /// <summary>
    /// Steps back one step along the sequence. At the start of round 1 it clamps and still returns
    /// true. Crossing back from round 2 sets round 1 at the bound where round 1 ended and shows the
    /// round 1 dialog. Unlike forward stepping, it does not round the depth, does not move the
    /// mark, and ignores the step length mode.
    /// </summary>
    public async Task<bool> GotoPreviousStepManuallyAsync()
    {
        var canGoForward = true;
        switch (_measuringSequence)
        {
            case MPMessfolge.mf01: // Auto 0->1
                _currentDepth -= _stepLength;
                if (_currentDepth < MinTiefeMessung)
                {
                    _currentDepth += _stepLength;
                    canGoForward = true;
                }

                break;
            case MPMessfolge.mf01u01: // Auto 1->0
                _currentDepth -= _stepLength;
                if (_currentDepth < MinTiefeMessung)
                {
                    if (_measurementRound > 1)
                    {
                        _measurementRound = 1;
                        _currentDepth = MaxTiefeMessung;
                        canGoForward = await ShowFirstSequenceDialogAsync();
                    }
                    else
                    {
                        _currentDepth += _stepLength;
                        canGoForward = true;
                    }
                }

                break;
            // Round 2 steps back upward, and passing the upper bound returns to round 1 at that
            // bound; in round 1 it steps down and clamps at the lower bound.
            case MPMessfolge.mf01u10: // Dauerwechsel-Doppelbetrieb
                if (_measurementRound == 1)
                {
                    _currentDepth -= _stepLength;
                }
                else
                {
                    _currentDepth += _stepLength;
                }

                if (_measurementRound > 1)
                {
                    if (_currentDepth > MaxTiefeMessung)
                    {
                        _measurementRound = 1;
                        _currentDepth = MaxTiefeMessung;
                        canGoForward = await ShowFirstSequenceDialogAsync();
                    }
                }
                else
                {
                    if (_currentDepth < MinTiefeMessung)
                    {
                        _currentDepth += _stepLength;
                        canGoForward = true;
                    }
                }

                break;
            case MPMessfolge.mf10: // Dauerwechsel-Einzelbetrieb Max -> Min
                _currentDepth += _stepLength;
                if (_currentDepth > MaxTiefeMessung)
                {
                    _currentDepth -= _stepLength;
                    canGoForward = true;
                }

                break;
            case MPMessfolge.mf10u10:
                // Dauerwechsel-Einzelbetrieb Min -> Max
                _currentDepth += _stepLength;
                if (_currentDepth > MaxTiefeMessung)
                {
                    if (_measurementRound > 1)
                    {
                        _measurementRound = 1;
                        _currentDepth = MinTiefeMessung;
                        canGoForward = await ShowFirstSequenceDialogAsync();
                    }
                    else
                    {
                        _currentDepth -= _stepLength;
                        canGoForward = true;
                    }
                }

                break;
            // Round 1 steps back upward and clamps at the upper bound. Round 2 steps back
            // downward, and below the lower bound it returns to round 1 at that bound with the
            // round 1 dialog.
            case MPMessfolge.mf10u01: // Auto 1->0 + Dekompaktion
                if (_measurementRound == 1)
                {
                    _currentDepth += _stepLength;
                }
                else
                {
                    _currentDepth -= _stepLength;
                }

                if (_measurementRound > 1)
                {
                    if (_currentDepth < MinTiefeMessung)
                    {
                        _measurementRound = 1;
                        _currentDepth = MinTiefeMessung;
                        canGoForward = await ShowFirstSequenceDialogAsync();
                    }
                }
                else
                {
                    if (_currentDepth > MaxTiefeMessung)
                    {
                        _currentDepth -= _stepLength;
                        canGoForward = true;
                    }
                }

                break;
        }

        if (canGoForward)
        {
            UpdateStateView();
            TableGotoCurrent(_currentDepth);
        }

        return canGoForward;
    }
}
