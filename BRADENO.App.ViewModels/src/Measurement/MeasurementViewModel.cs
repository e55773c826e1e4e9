/*
 * Drives the measurement page. The constructor gives the measurement service five callbacks, and
 * through them the service pushes sensor records, depth and round progress, motor position and
 * status, table row selection and back navigation into this view model. SetupMeasurementAsync sets
 * the current series that DisplayValue, UpdateCurrentState and SelectCurrentDepth read, and on
 * success it rebuilds the sensor view models keyed by channel. Each sensor record updates its
 * SensorViewModel and the rotation angle, and a dispatcher post updates the calliper axis labels.
 * The motor button's action, text and slider state all follow the service's live MotorState, so
 * one button steps through zeroing, starting, stopping, cancelling and finishing.
 * StartNewMeasurement stands apart: it builds a new series from a selected series, the last series
 * or the selected level, and then navigates to its edit page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using CommunityToolkit.Mvvm.Input;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.Concrete;
using Ninject;
using NLog;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using BRADENO.Resources;
using SELDANOR.Drivers;
using DALTEDOR.Sync.Abstract;


namespace BRADENO.App.ViewModels.Measurement
{

    public class MeasurementViewModel : PageViewModelBase
    {
        // ReSharper disable once InconsistentNaming
        private readonly Logger _logger = LogManager.GetLogger("MeasurementViewModel");
        /// <summary>
        /// Used only to post the calliper label updates from DisplayValue; every other callback
        /// sets its properties directly, without the dispatcher.
        /// </summary>
        private readonly IDispatcher _dispatcher;
        /// <summary>
        /// Source of every callback and of the motor state; the button text, slider state and
        /// command enablement read its MotorState or ProbeMeasuring each time they are evaluated.
        /// </summary>
        private readonly IMeasurementService _measurementService;
        private readonly IConfigurationDataService _configurationDataService;
        private readonly MainViewModel _mainVm;

        /// <summary>
        /// Last display value per calliper axis, indexed 0..7 by sensor type
        /// K1..K8; only written inside the dispatcher post.
        /// </summary>
        private readonly double[] _values = new double[8];

        // remember motor state, to trigger MSeriesViewModel update upon successful measurement
        private bool _motorFinishedMeasurement = false;

        // current MSeries to measure
        private MSeriesViewModel _currentMSeries = null;

        /// <summary>
        /// Changed only through ReferencCircleRadius, whose setter ignores changes smaller than
        /// 0.001.
        /// </summary>
        private double _referenceCircleRadius = 0.0; // mm

        // sensor rotation
        private double _angle = 0.0;
        /// <summary>
        /// V reading from measuring round 1 of the current row; 0 means no start angle is
        /// known yet.
        /// </summary>
        private double _startAngle = 0.0;
        /// <summary>
        /// Uncertain while a horizontal series has no start angle yet; NotMonitored once
        /// DisplayValue has computed an angle from a V or BII reading.
        /// </summary>
        private SensorValueStates _angleState = SensorValueStates.NotMonitored;

        // NominalBoreDiameter for calibration, unit mm
        private double _nominalBoreDiameter = 0;
        
        /// <summary>
        /// Filled by SetupMeasurementAsync with one entry per sensor, keyed by Messkanal; a later
        /// sensor with the same channel replaces an earlier one. DisplayValue drops any record
        /// whose channel has no entry.
        /// </summary>
        private readonly ConcurrentDictionary<int, SensorViewModel> _sensors = new ConcurrentDictionary<int, SensorViewModel>();

        /// <summary>
        /// Leaves the service, dispatcher and main view model null and the velocity limit at 0, so
        /// an instance built this way supports only the members that touch none of them.
        /// </summary>
        public MeasurementViewModel()
        {
        }

        /// <summary>
        /// Reads the configuration once to fix the maximum motor velocity, which MinVelocity also
        /// mirrors. It then registers the callbacks, so from this point the service calls back into
        /// this instance.
        /// </summary>
        public MeasurementViewModel(IDispatcher dispatcher, IMeasurementService measurementService, IConfigurationDataService configurationDataService, MainViewModel mainVm)
        {
            _dispatcher = dispatcher;
            _measurementService = measurementService;
            _configurationDataService = configurationDataService;
            var configuration = _configurationDataService.Get(false);
            _maxVelocity = configuration.MotorMaxVelocity;

            _mainVm = mainVm;
            
            _measurementService.CallbackDisplayValue = DisplayValue;
            _measurementService.CallbackUpdateCurrentState = UpdateCurrentState;
            _measurementService.CallbackTableGotoCurrentDepth = SelectCurrentDepth;
            _measurementService.CallbackDisplayMotorPositionAndStatus = DisplayMotorPositionAndStatus;
            _measurementService.CallbackNavigateBack = NavigateBack;
        }

        /// <summary>
        /// Goes back only when the main view model's back command allows it at that moment;
        /// otherwise the request is dropped.
        /// </summary>
        private void NavigateBack()
        {
            if (_mainVm.CommandGoBack.CanExecute(null))
            {
                _mainVm.CommandGoBack.Execute(null);
            }
        }

        private void SelectCurrentDepth(double currentDepth)
        {
            try
            {
                // Matches the table row whose depth lies within 0.0001 and stores its index
                // one-based. For example, with depths 0.5, 1.0 and 1.5 and currentDepth 1.0,
                // FindIndex gives 1 and CurrentTableRowIndex becomes 2. With no match FindIndex
                // returns -1, so the stored index is 0.
                var currentTableRowIndex = _currentMSeries.BusinessObject.MValues.FindIndex(x => Math.Abs(x.Depth - currentDepth) < 0.0001);
                _currentMSeries.CurrentTableRowIndex = currentTableRowIndex + 1;
            }
            catch (Exception ex)
            {
                // Any exception, such as one from a missing current series, is logged here and not
                // passed back to the service.
                _logger.Error(ex, $"SelectCurrentDepth failed. currentDepth: {currentDepth}");
            }
        }

        /// <summary>
        /// Handles one record from the service. A record with a positive error class only updates
        /// the sensor's error code and count. Any other record is converted to a display value, may
        /// update the rotation angle, and is mirrored into the calliper axis labels.
        /// </summary>
        private void DisplayValue(MesswertRec record, SensorValueStates sensorValueState)
        {
            SensorViewModel? vm;
            if (_sensors.TryGetValue(record.Messkanal, out vm))
            {
                if (record.Fehlerklasse > 0)
                {
                    vm.LastErrorCode = record.Fehlerklasse;
                    vm.ErrorCount++;
                    // Returning here leaves Value, ValueState, the angle and the axis labels as
                    // they were before this record.
                    return;
                }

                // Each channel is converted with its own sensor's ZeroValue and Offset.
                vm.Value = MeasuredValueConverter.RawValueToDisplayValue(record.Messwert, vm.BusinessObject.ZeroValue, vm.BusinessObject.Offset);
                vm.ValueState = sensorValueState;

                // The angle source depends on the series orientation. Horizontal series use the V
                // sensor relative to the start angle, vertical series use the BII reading, and
                // VertikalOderHorizontal leaves the angle unchanged.
                switch (_currentMSeries.BusinessObject.Orientation)
                {
                    case Orientierung.Horizontal:
                        if (vm.BusinessObject.Sensortyp == Sensortyp.V)
                        {
                            // A start angle within 0.001 of zero counts as unknown. The angle then
                            // shows 0 and is flagged Uncertain until UpdateCurrentState reads a
                            // start angle from round 1.
                            if (Math.Abs(_startAngle) < 0.001)
                            {
                                Angle = 0.0;
                                AngleState = SensorValueStates.Uncertain;
                            }
                            else
                            {
                                // Angle is the current V reading minus the start angle; for
                                // example, a start of 10.0 and a reading of 12.5 give -(10.0 -
                                // 12.5) = 2.5.
                                Angle = -(_startAngle - vm.Value);
                                AngleState = SensorValueStates.NotMonitored;
                            }
                        }
                        break;
                    case Orientierung.Vertikal:
                        if (vm.BusinessObject.Sensortyp == Sensortyp.BII)
                        {
                            // Takes the BII value as a sine, converts its arcsine from radians to
                            // degrees and negates it. For example, 0.5 gives asin 0.5236 rad,
                            // which is 30°, so Angle is -30. Math.Asin returns NaN for values
                            // outside -1..1.
                            Angle = -Math.Asin(vm.Value) * 360.0 / 2.0 / Math.PI;
                            AngleState = SensorValueStates.NotMonitored;
                        }
                        break;
                    case Orientierung.VertikalOderHorizontal:
                        break;
                }

                // Labels are updated only while the axis collection has entries. The writes to the
                // collection and to _values run later on the dispatcher, and the lambda reads
                // vm.Value at that time, not at the time of the record.
                if (CaliberAxes.Count > 0)
                {
                    _dispatcher.Post(() =>
                    {
                        // Joins name, formatted value and unit, with no space between the value
                        // and the unit.
                        var formattedLabel = $"{vm.Name} {vm.FormattedValue}{vm.Unit}";
                        switch (vm.BusinessObject.Sensortyp)
                        {
                            case Sensortyp.K1:
                                _values[0] = vm.Value;
                                CaliberAxes[0] = formattedLabel;
                                OnPropertyChanged(nameof(CaliberAxes));
                                break;
                            case Sensortyp.K2:
                                _values[1] = vm.Value;
                                CaliberAxes[1] = formattedLabel;
                                OnPropertyChanged(nameof(CaliberAxes));
                                break;
                            case Sensortyp.K3:
                                _values[2] = vm.Value;
                                // K3 gets three leading spaces and K7 three trailing spaces; the
                                // other labels are unpadded.
                                CaliberAxes[2] = "   " + formattedLabel;
                                OnPropertyChanged(nameof(CaliberAxes));
                                break;
                            case Sensortyp.K4:
                                _values[3] = vm.Value;
                                CaliberAxes[3] = formattedLabel;
                                OnPropertyChanged(nameof(CaliberAxes));
                                break;
                            case Sensortyp.K5:
                                _values[4] = vm.Value;
                                // CaliberAxes has a public setter, so the collection may hold
                                // fewer than its initial eight entries. For K5 to K8, one empty
                                // entry is appended when the count is below the needed size, and
                                // then that slot is written.
                                if (CaliberAxes.Count < 5)
                                {
                                    CaliberAxes.Add("");
                                }
                                CaliberAxes[4] = formattedLabel;
                                OnPropertyChanged(nameof(CaliberAxes));
                                break;
                            case Sensortyp.K6:
                                if (CaliberAxes.Count < 6)
                                {
                                    CaliberAxes.Add("");
                                }
                                _values[5] = vm.Value;
                                CaliberAxes[5] = formattedLabel;
                                OnPropertyChanged(nameof(CaliberAxes));
                                break;
                            case Sensortyp.K7:
                                if (CaliberAxes.Count < 7)
                                {
                                    CaliberAxes.Add("");
                                }
                                _values[6] = vm.Value;
                                CaliberAxes[6] = formattedLabel + "   ";
                                OnPropertyChanged(nameof(CaliberAxes));
                                break;
                            case Sensortyp.K8:
                                if (CaliberAxes.Count < 8)
                                {
                                    CaliberAxes.Add("");
                                }
                                _values[7] = vm.Value;
                                CaliberAxes[7] = formattedLabel;
                                OnPropertyChanged(nameof(CaliberAxes));
                                break;
                        }
                    });
                }
            }
            else
            {
                // Records for channels without a sensor view model, for example before
                // SetupMeasurementAsync succeeds, are only logged at debug level.
                _logger.Debug($"Sensor view is missing for {record.Messkanal}");
            }
        }

        /// <summary>
        /// Does nothing in continuous step mode. Otherwise it updates the depth and round texts
        /// and, for a horizontal series on a Cal8 probe, reloads the start angle that DisplayValue
        /// uses.
        /// </summary>
        private void UpdateCurrentState(double currentDepth, int measurementRound)
        {
            try
            {
                if (StepLengthMode == StepLengthMode.Continuous)
                {
                    return;
                }

                // Shows current over total depth with one decimal each; for example, 12.34 of a 20
                // m series gives "12.3/20.0".
                CurrentDepth = $"{currentDepth:0.0}/{_currentMSeries.Depth:0.0}";
                // For example, round 1 gives "1/3" when DetermineNumberOfMeasuringRounds returns 3
                // for the series' sequence.
                CurrentMeasuringRound = $"{measurementRound}/" +
                                        $"{BRADENO.BusinessObjects.MSeries.DetermineNumberOfMeasuringRounds(_currentMSeries.BusinessObject.MeasuringSequence)}";

                // get current step length row to read sensor type V
                MValueRow row;
                // The row is looked up by the series' StepLength when IsCurrentSequence01Sequence
                // holds for round 1, and otherwise by its Depth; the currentDepth argument plays
                // no part in the lookup.
                if (BRADENO.BusinessObjects.MSeries.IsCurrentSequence01Sequence(_currentMSeries.BusinessObject.MeasuringSequence,
                    1))
                {
                    row = _currentMSeries.BusinessObject.MValues.Row(_currentMSeries.StepLength);
                }
                else
                {
                    row = _currentMSeries.BusinessObject.MValues.Row(_currentMSeries.Depth);
                }

                // GetValue writes straight into _startAngle, so DisplayValue uses the new start on
                // its next V record. The row check skips the read when Row finds nothing.
                if (IsCal8Probe && _currentMSeries.BusinessObject.Orientation == Orientierung.Horizontal && row != null)
                {
                    // only starting angle from 1st measuring round relevant
                    row.GetValue(1, Sensortyp.V, out _startAngle);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"UpdateCurrentState failed. currentDepth: {currentDepth} measurementRound: {measurementRound}");
            }
        }

        /// <summary>
        /// Stores position and status and raises both. Bound views then read MotorStatus, and that
        /// getter also passes the status to MotorStatusProcess and may zero the target velocity.
        /// </summary>
        private void DisplayMotorPositionAndStatus(double position, StatusFlag status)
        {
            try
            {
                _motorPosition = position;
                _motorStatus = status;

                OnPropertyChanged(nameof(MotorPosition));
                OnPropertyChanged(nameof(MotorStatus));

                // True only while MotorState is StopMovingToUpperPositionRequested; the button
                // text is then refreshed to the finished label.
                _motorFinishedMeasurement = _measurementService.MotorState == MotorState.StopMovingToUpperPositionRequested;
                if (_motorFinishedMeasurement)
                {
                    OnPropertyChanged(nameof(BtnOperationText));
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Display motor position and velocity failed!");
            }
        }

        // creates an MSeries for a new measurement based on the selected MSeries, else on the last MSeries of the list, else on the selected MLevel
        // selectedMSeries: MSeries to base new MSeries on
        public async void StartNewMeasurement(MSeriesViewModel? selectedMSeries)
        {
            // When neither a passed series nor a last series exists, ms stays null, and the
            // selected level supplies the ids and orientation, with its own GlobalId used as the
            // level id.
            BRADENO.BusinessObjects.MSeries ms = null;
            Guid companyGlobalId;
            Guid projectGlobalId;
            Guid mLevelGlobalId;
            Orientierung orientation;

            // The collections and the new MSeriesViewModel are resolved from the Ninject kernel,
            // not from constructor parameters.
            ObservableMSeriesCollection observableMSeriesCollection = NinjectKernel.GetStandardKernel().Get<ObservableMSeriesCollection>();

            if (selectedMSeries != null)
            {
                ms = selectedMSeries.BusinessObject;
                companyGlobalId = ms.CompanyGlobalId;
                projectGlobalId = ms.ProjectGlobalId;
                mLevelGlobalId = ms.MLevelGlobalId;
                orientation = ms.Orientation;
            }
            else
            {
                var lastMSeries = observableMSeriesCollection.GetLastMSeries();
                if (lastMSeries != null)
                {
                    ms = lastMSeries.BusinessObject;
                    companyGlobalId = ms.CompanyGlobalId;
                    projectGlobalId = ms.ProjectGlobalId;
                    mLevelGlobalId = ms.MLevelGlobalId;
                    orientation = ms.Orientation;
                }
                else
                {
                    // This path reads SelectedItem without a null check, so a level must be
                    // selected whenever the list has no series.
                    MLevelViewModel mLevel = NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>().SelectedItem;
                    companyGlobalId = mLevel.BusinessObject.CompanyGlobalId;
                    projectGlobalId = mLevel.BusinessObject.ProjectGlobalId;
                    mLevelGlobalId = mLevel.BusinessObject.GlobalId;
                    orientation = mLevel.BusinessObject.Orientation;
                }
            }

            // create empty MSeries which gets configured in CreateMSeriesForNewMeasurement
            var newMs = await _measurementService.CreateMSeriesForNewMeasurementAsync(companyGlobalId, projectGlobalId, mLevelGlobalId, orientation, ms);
            // A null result ends the call with no selection change and no navigation.
            if (newMs == null)
            {
                return;
            }

            // wrap the base-view-model into a viewmodel
            var baseMSeriesViewModel = NinjectKernel.GetStandardKernel().Get<MSeriesViewModel>();
            // The new view model is marked Edited and registered for series messages before any
            // previous data or table is loaded.
            baseMSeriesViewModel.BusinessObject = newMs;
            baseMSeriesViewModel.Edited = true;
            baseMSeriesViewModel.RegisterForMSeriesMessages();

            // load previous MSeries data into MSeriesViewModels
            switch (baseMSeriesViewModel.BusinessObject.StepLengthMode)
            {
                case StepLengthMode.Fixed:
                case StepLengthMode.Continuous:
                    // Previous series data is only loaded for fixed and continuous steps; variable
                    // steps get neither previous data nor a table.
                    var previousMSeriesVM = observableMSeriesCollection.GetPreviousMSeries(baseMSeriesViewModel.Date);
                    // The previous series, found by the new series' date, is attached only when it
                    // carries its own PreviousMSeries. Load then takes that inner series' GlobalId
                    // and fills the view model now held as the new series' PreviousMSeries.
                    if (previousMSeriesVM != null && previousMSeriesVM.PreviousMSeries != null)
                    {
                        baseMSeriesViewModel.PreviousMSeries = previousMSeriesVM;
                        observableMSeriesCollection.Load(previousMSeriesVM.PreviousMSeries.GlobalId, baseMSeriesViewModel.PreviousMSeries, true);
                    }

                    // Runs after the attach, so any previous series is already set when the table
                    // is created.
                    baseMSeriesViewModel.CreateTable();
                    break;

                case StepLengthMode.Variable:
                    break;
            }
            // done load MSeries data

            var msEditViewModel = new EditMSeriesViewModel(baseMSeriesViewModel);

            // set MSeries for ValueInput of MeasurementViewModel to be present in needed values 
            NinjectKernel.GetStandardKernel().Get<ObservableMSeriesCollection>().SelectedItem = baseMSeriesViewModel;

            // navigate to the measurement screen
            _mainVm.NavigateTo(msEditViewModel);
        }

        /// <summary>
        /// StepLengthMode reads through this series, so the series must be non-null with a
        /// BusinessObject whenever that property is evaluated.
        /// </summary>
        public MSeriesViewModel CurrentMSeries
        {
            get => _currentMSeries;
            set
            {
                _currentMSeries = value;
                OnPropertyChanged(nameof(StepLengthMode));
            }
        }

        /// <summary>
        /// Changes below 0.001 are ignored and raise no notification; Angle and NominalBoreDiameter
        /// use the same tolerance.
        /// </summary>
        public double ReferencCircleRadius
        {
            get => _referenceCircleRadius;
            set
            {
                if (Math.Abs(_referenceCircleRadius - value) < 0.001)
                {
                    return;
                }
                _referenceCircleRadius = value;
                OnPropertyChanged(nameof(ReferencCircleRadius));
            }
        }

        /// <summary>
        /// Written directly inside DisplayValue, outside the dispatcher post.
        /// </summary>
        public double Angle
        {
            get => _angle;
            set
            {
                if (Math.Abs(_angle - value) < 0.001)
                {
                    return;
                }
                _angle = value;
                OnPropertyChanged(nameof(Angle));
                OnPropertyChanged(nameof(AngleString));
            }
        }
        
        /// <summary>
        /// Rounds to one decimal, then formats with the current culture; for example, 2.46 gives
        /// "2.5" and -30 gives "-30.0".
        /// </summary>
        public string AngleString => Math.Round(Angle, 1).ToString("0.0");

        public SensorValueStates AngleState
        {
            get => _angleState;
            set
            {
                if (_angleState == value)
                {
                    return;
                }
                _angleState = value;

                OnPropertyChanged(nameof(AngleState));
            }
        }

        /// <summary>
        /// Set by SetupMeasurementAsync before the service call.
        /// </summary>
        public double NominalBoreDiameter
        {
            get => _nominalBoreDiameter;
            set
            {
                if (Math.Abs(_nominalBoreDiameter - value) < 0.001)
                {
                    return;
                }
                _nominalBoreDiameter = value;
                OnPropertyChanged(nameof(NominalBoreDiameter));
            }
        }

        /// <summary>
        /// The series and diameter are set before the service call, and the sensor map is rebuilt
        /// only on Success. On failure the old sensor view models stay and MeasurementActive is
        /// unchanged. On Success, ms must be non-null, because its sensors are read.
        /// </summary>
        internal async Task<Result> SetupMeasurementAsync(MSeriesViewModel ms, Orientierung orientation,
            double nominalBoreDiameter, double kal4CalibrationDiameter)
        {
            // The callbacks read the series as soon as the service opens the measurement.
            CurrentMSeries = ms;
            NominalBoreDiameter = nominalBoreDiameter;
            var result = await _measurementService.SetupMeasurementAsync(ms?.BusinessObject, orientation, kal4CalibrationDiameter);
            if (result.ResultType == ResultTypes.Success)
            {
                // The service has given the series the probe's sensors and channels.
                _sensors.Clear();
                // Clearing first stops sensors from an earlier setup from receiving records. A new
                // SensorViewModel is created for each sensor, so earlier values and error counts
                // are not carried over.
                foreach (var sensor in ms.BusinessObject.Sensors)
                {
                    _sensors[sensor.Messkanal] = new SensorViewModel { BusinessObject = sensor, Orientation = orientation };
                }
                // Sensors builds a new list on each read, so this notification makes views fetch
                // the rebuilt set.
                OnPropertyChanged(nameof(Sensors));
                // A series of the list is replaced (and unregistered) there once the setup saved
                // it; the page's table follows the saves through its own registration.
                ms.RegisterForMSeriesMessages();
                _mainVm.MeasurementActive = true;
            }
            return result;
        }

        public StepLengthMode StepLengthMode => CurrentMSeries.BusinessObject.StepLengthMode;

        /// <summary>
        /// The list order follows the ConcurrentDictionary's enumeration, which is not guaranteed
        /// to follow channel numbers.
        /// </summary>
        public List<SensorViewModel> Sensors => _sensors.Values.ToList();

        private RelayCommand? _next;
        public RelayCommand CommandNext
        {
            get
            {
                // Created on first read and cached, and enabled only while the service reports
                // ProbeMeasuring. When NextAsync returns false, the back command is executed
                // directly, without the CanExecute check that NavigateBack makes.
                return _next ??= new RelayCommand(async () =>
                {
                    if (!await _measurementService.NextAsync())
                    {
                        _mainVm.CommandGoBack.Execute(null);
                    }
                }, () => _measurementService.ProbeMeasuring);
            }
        }

        private RelayCommand? _previous;
        public RelayCommand CommandPrevious
        {
            get
            {
                // Same pattern as CommandNext, using PreviousAsync.
                return _previous ??= new RelayCommand(async () =>
                {
                    if (!await _measurementService.PreviousAsync())
                    {
                        _mainVm.CommandGoBack.Execute(null);
                    }
                }, () => _measurementService.ProbeMeasuring);
            }
        }

        private RelayCommand? _save;
        public RelayCommand CommandSave
        {
            get
            {
                return _save ??= new RelayCommand(() =>
                {
                    // The returned task is not awaited, so the command completes before the save
                    // does.
                    _measurementService.SaveAsync();
                }, () => _measurementService.ProbeMeasuring);
            }
        }

        private bool _isCal8Probe;
        /// <summary>
        /// Read by UpdateCurrentState: the start angle is taken from round 1 of the row only when
        /// this is true and the series is horizontal.
        /// </summary>
        public bool IsCal8Probe
        {
            get => _isCal8Probe;
            set
            {
                if (_isCal8Probe == value)
                {
                    return;
                }
                _isCal8Probe = value;
                OnPropertyChanged(nameof(IsCal8Probe));
            }
        }

        private bool _isCal4Probe;
        public bool IsCal4Probe
        {
            get => _isCal4Probe;
            set
            {
                if (_isCal4Probe == value)
                {
                    return;
                }
                _isCal4Probe = value;
                OnPropertyChanged(nameof(IsCal4Probe));
            }
        }

        private string _currentDepth = "";
        /// <summary>
        /// Filled by UpdateCurrentState as "current/total" text; in continuous mode it keeps its
        /// last value, because that method returns early.
        /// </summary>
        public string CurrentDepth
        {
            get => _currentDepth;
            set
            {
                if (_currentDepth == value)
                {
                    return;
                }
                _currentDepth = value;
                OnPropertyChanged(nameof(CurrentDepth));
            }
        }

        private string _currentMeasuringRound = "";
        public string CurrentMeasuringRound
        {
            get => _currentMeasuringRound;
            set
            {
                if (_currentMeasuringRound == value)
                {
                    return;
                }
                _currentMeasuringRound = value;
                OnPropertyChanged(nameof(CurrentMeasuringRound));
            }
        }

        /// <summary>
        /// Starts with eight placeholder labels at 45° spacing, K1 at index 0 through K8 at index
        /// 7; DisplayValue overwrites them by index as records arrive.
        /// </summary>
        private ObservableCollection<string> _caliberAxesCollection = new ObservableCollection<string>()
        {
            "K1 0°",
            "K2 45°",
            "K3 90°",
            "K4 135°",
            "K5 180°",
            "K6 225°",
            "K7 270°",
            "K8 315°"
        };
        /// <summary>
        /// Assigning the same instance raises nothing. DisplayValue's element writes raise this
        /// property in addition to the collection's own change event.
        /// </summary>
        public ObservableCollection<string> CaliberAxes
        {
            get => _caliberAxesCollection;
            set
            {
                if (_caliberAxesCollection == value)
                {
                    return;
                }
                _caliberAxesCollection = value;
                OnPropertyChanged(nameof(CaliberAxes));
            }
        }

        private RelayCommand? _retractT4;
        public RelayCommand CommandRetractT4
        {
            get
            {
                // This command and CommandExtendT4 forward both execution and enablement to the
                // main view model's commands of the same name.
                return _retractT4 ??= new RelayCommand(() =>
                {
                    _mainVm.CommandRetractT4.Execute(null);
                }, () => _mainVm.CommandRetractT4.CanExecute(null));
            }
        }

        private RelayCommand? _extendT4;
        public RelayCommand CommandExtendT4
        {
            get
            {
                return _extendT4 ??= new RelayCommand(() =>
                {
                    _mainVm.CommandExtendT4.Execute(null);
                }, () => _mainVm.CommandExtendT4.CanExecute(null));
            }
        }

        private RelayCommand? _calibrateT4Command;
        public RelayCommand CommandCalibrateT4
        {
            get
            {
                return _calibrateT4Command ??= new RelayCommand(() =>
                {
                    // Enabled only while the probe measures; the calibration task is started but
                    // not awaited.
                    _measurementService.CalibrateT4ProbeAsync();
                }, () => _measurementService.ProbeMeasuring);
            }
        }

        bool _isT4Probe;
        public bool IsT4Probe
        {
            get => _isT4Probe;
            set
            {
                if (_isT4Probe == value)
                {
                    return;
                }
                _isT4Probe = value;
                OnPropertyChanged(nameof(IsT4Probe));
            }
        }

        bool _isT4ProbeRetracted;
        public bool IsT4ProbeRetracted
        {
            get => _isT4ProbeRetracted;
            set
            {
                if (_isT4ProbeRetracted == value)
                {
                    return;
                }
                _isT4ProbeRetracted = value;
                OnPropertyChanged(nameof(IsT4ProbeRetracted));
            }
        }

        // Aligned with MotorViewModel Sinnspirale motor settings View
        private double _motorPosition = 0.0;
        /// <summary>
        /// Position and status are written only by DisplayMotorPositionAndStatus. The target
        /// velocity is set by its setter and zeroed on a stop or when MotorService reports an error
        /// status.
        /// </summary>
        private StatusFlag _motorStatus = 0;
        private int _motorTargetVelocity = 0;
        /// <summary>
        /// Recomputed from MaxVelocity on every read of MinVelocity.
        /// </summary>
        private int _minVelocity = 0;
        /// <summary>
        /// Fixed by the constructor from the configuration's MotorMaxVelocity; it stays 0 with the
        /// parameterless constructor.
        /// </summary>
        private int _maxVelocity = 0;

        // Utility method to format values for display
        string FormatValueForDisplay(double value, int digits)
        {
            // Builds a custom format of "0." followed by one "0" per digit; for example, digits 3
            // gives "0.000", so 1.23456 shows as "1.235".
            StringBuilder format = new StringBuilder("0.", 20);
            for (int i = 0; i < digits; i++)
            {
                format.Append("0");
            }
            return value.ToString(format.ToString());
        }

        /// <summary>
        /// Three decimals with a metre suffix; for example, 12.3456 gives "12.346 m".
        /// </summary>
        public string MotorPosition => FormatValueForDisplay(_motorPosition, 3) + " m";

        public string MotorStatus
        {
            get
            {
                // Each read has side effects. It forwards the status to MotorStatusProcess, zeroes
                // the target velocity field when MotorService reports an error (with no
                // MotorSetVelocity call, since the field is set directly), and raises
                // BtnOperationText.
                var motorStatusString = MotorStatusToString(_motorStatus);
                _measurementService.MotorStatusProcess(_motorStatus);
                if (!MotorService.IsMotorStatusWithoutError(_motorStatus))
                {
                    _motorTargetVelocity = 0;
                    OnPropertyChanged(nameof(MotorTargetVelocity));
                }
                OnPropertyChanged(nameof(BtnOperationText));
                return motorStatusString;
            }
        }

        /// <summary>
        /// Maps eight known status flags to localized texts; any other value gets the literal
        /// "Error".
        /// </summary>
        private string MotorStatusToString(StatusFlag motorStatus)
        {
            switch (motorStatus)
            {
                case StatusFlag.MotorUnwind:
                    return AppResources.MotorStatusMotorUnwind;
                case StatusFlag.MotorWind:
                    return AppResources.MotorStatusMotorWind;
                case StatusFlag.MotorStopBrakeAppliedSoon:
                    return AppResources.MotorStatusMotorStopBrakeAppliedSoon;
                case StatusFlag.MotorStopBrakeApplied:
                    return AppResources.MotorStatusMotorStopBrakeApplied;
                case StatusFlag.ErrorStopEmergencyButton:
                    return AppResources.MotorStatusEmergency;
                case StatusFlag.ErrorStopHighCurrent:
                    return AppResources.MotorStatusCurrent;
                case StatusFlag.ErrorStopHighTemperatureMotor:
                    return AppResources.MotorStatusTemperatureMotor;
                case StatusFlag.ErrorStopHighTemperatureDriver:
                    return AppResources.MotorStatusTemperatureDriver;
                default:
                    return "Error";
            }
        }

        /// <summary>
        /// Unlike the other setters this has no equality check, so every assignment, even of the
        /// same value, is sent through MotorSetVelocity and notified.
        /// </summary>
        public int MotorTargetVelocity
        {
            get => _motorTargetVelocity;
            set
            {
                _motorTargetVelocity = value;
                _measurementService.MotorSetVelocity(value);

                OnPropertyChanged(nameof(MotorTargetVelocity));
                OnPropertyChanged(nameof(BtnOperationText));
            }
        }

        /// <summary>
        /// Mirrors the maximum; for example, MaxVelocity 1500 gives MinVelocity -1500, so the range
        /// is symmetric about zero.
        /// </summary>
        public int MinVelocity
        {
            get
            {
                _minVelocity = -1 * MaxVelocity;
                return _minVelocity;
            }
        }

        public int MaxVelocity => _maxVelocity;

        private RelayCommand? _btnOperationCommand;
        public RelayCommand BtnOperationCommand
        {
            get
            {
                // Always enabled, because it shares CanExecuteEmergencyStop with the emergency
                // stop; what a press does depends on MotorState at that moment.
                return _btnOperationCommand ?? (_btnOperationCommand = new RelayCommand(
                                                    ExecuteBtnOperation, CanExecuteEmergencyStop));
            }
        }

        private bool CanExecuteEmergencyStop()
        {
            return true;
        }

        /// <summary>
        /// One button steps through the motor workflow. UpperPosition sets zero, and
        /// ZeroPositionSet starts the continuous measurement. Measuring or
        /// StartMovingToDepthRequested stops the motor, and StopMovingToDepthRequested cancels the
        /// continuous run. StopMovingToUpperPositionRequested cancels the measurement and goes back
        /// when that succeeds. Other states do nothing. Only CancelMeasurementAsync is awaited, so
        /// the final refresh may still see the old state.
        /// </summary>
        private async void ExecuteBtnOperation()
        {
            switch (_measurementService.MotorState)
            {
                case MotorState.UpperPosition:
                    _measurementService.MotorSetZeroAsync();
                    break;
                case MotorState.ZeroPositionSet:
                    _measurementService.HandleContinuousMotorMeasurement();
                    break;
                case MotorState.Measuring:
                case MotorState.StartMovingToDepthRequested:
                    _measurementService.MotorStop();
                    // The field is set directly, so unlike ExecuteEmergencyStop no
                    // MotorSetVelocity call follows the stop.
                    _motorTargetVelocity = 0;
                    OnPropertyChanged(nameof(MotorTargetVelocity));
                    break;
                case MotorState.StopMovingToDepthRequested:
                    _measurementService.CancelContinuousMotorMeasurement();
                    break;
                case MotorState.StopMovingToUpperPositionRequested:
                    {
                        // Take measurement values:
                        if (await _measurementService.CancelMeasurementAsync())
                        {
                            _mainVm.CommandGoBack.Execute(null);
                        }
                        break;
                    }
            }
            OnPropertyChanged(nameof(SliderEnabled));
            OnPropertyChanged(nameof(BtnOperationText));
        }


        /// <summary>
        /// The labels match the actions in ExecuteBtnOperation state for state; an unlisted state
        /// shows the set-zero text, although a press does nothing then.
        /// </summary>
        public string BtnOperationText
        {
            get
            {
                switch (_measurementService.MotorState)
                {
                    case MotorState.UpperPosition:
                        return AppResources.SetZero;
                    case MotorState.ZeroPositionSet:
                        return AppResources.StartMeasurement;
                    case MotorState.Measuring:
                    case MotorState.StartMovingToDepthRequested:
                        return AppResources.Stop;
                    case MotorState.StopMovingToDepthRequested:
                        return AppResources.Cancel;
                    case MotorState.StopMovingToUpperPositionRequested:
                        return AppResources.MeasurementFinished;
                    default:
                        return AppResources.SetZero;
                }
            }
        }

        private RelayCommand? _emergencyStopCommand;
        public RelayCommand EmergencyStopCommand
        {
            get
            {
                return _emergencyStopCommand ?? (_emergencyStopCommand = new RelayCommand(
                                                     ExecuteEmergencyStop, CanExecuteEmergencyStop));
            }
        }
        private void ExecuteEmergencyStop()
        {
            // Stops the motor first, then goes through the MotorTargetVelocity setter, which also
            // sends velocity 0 through MotorSetVelocity.
            _measurementService.MotorStop();
            MotorTargetVelocity = 0;
            OnPropertyChanged(nameof(BtnOperationText));
        }
        
        /// <summary>
        /// Disabled only in StopMovingToDepthRequested and StopMovingToUpperPositionRequested;
        /// every other state, including unlisted ones, leaves it enabled.
        /// </summary>
        public bool SliderEnabled
        {
            get
            {
                switch (_measurementService.MotorState)
                {
                    case MotorState.UpperPosition:
                        return true;
                    case MotorState.ZeroPositionSet:
                        return true;
                    case MotorState.Measuring:
                    case MotorState.StartMovingToDepthRequested:
                        return true;
                    case MotorState.StopMovingToDepthRequested:
                        return false;
                    case MotorState.StopMovingToUpperPositionRequested:
                        return false;
                    default:
                        return true;
                }
            }
        }

        // public method to cancel measurement called from outside
        public async Task<bool> CancelMeasurementAsync()
        {    
            // While a probe measurement runs, the service's answer decides whether the caller may
            // go back; otherwise no service call is made.
            if (_measurementService.ProbeMeasuring)
            {
                return await _measurementService.CancelMeasurementAsync();
            }
            return true; // ready to navigate back
        }
    }
}
