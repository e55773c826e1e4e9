/*
 * Lets the user edit one measurement series and start measuring it. Nearly every property reads
 * from and writes to the wrapped MSeriesViewModel or its BusinessObject, and most setters mark the
 * series as Edited. Invalid input is rejected by throwing DataValidationException before anything
 * is written. The step length mode (Fixed, Variable, Continuous) decides which fields are shown
 * and whether value rows are recreated, adapted or cleared, while the measurement state decides
 * which fields can still be edited. The Save, Undo and Measure commands act on the wrapped series,
 * and ComputeChartPoints turns its value rows into running sums for a chart.
 */
using Avalonia.Data;
using CommunityToolkit.Mvvm.Input;
using BRADENO.App.ViewModels.Measurement;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Table;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using Ninject;
using NLog;
using SELDANOR.Drivers;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using StepLengthModes = BRADENO.BusinessObjects.Enums.StepLengthMode;

namespace BRADENO.App.ViewModels.MSeries
{
    public class EditMSeriesViewModel : PageViewModelBase
    {
        /// <summary>
        /// The series being edited; every forwarding property below dereferences it, so it must be
        /// set in the constructor before any binding reads this view model.
        /// </summary>
        public MSeriesViewModel MSeriesViewModel { get; private set; }

        private Logger _logger = LogManager.GetLogger("EditMSeriesViewModel");
        private readonly IDriverService _driverService;
        /// <summary>
        /// The three commands are created on first access and then reused, so
        /// NotifyCanExecuteChanged always reaches the same instance the view is bound to.
        /// </summary>
        private RelayCommand? _save;
        private RelayCommand? _undo;
        private RelayCommand? _measure;
        /// <summary>
        /// Records whether the last name typed was accepted; a rejected name never reaches the
        /// model, so this flag is what blocks Save and Measure until a valid name is entered or
        /// Undo runs.
        /// </summary>
        private bool _nameIsValid = true;
        /// <summary>
        /// The instance is cleared and refilled on every read of MyTurnoverOptions, so its contents
        /// reflect the probe and orientation at the time of the last read.
        /// </summary>
        private TurnoverOptions _turnOverOptions = new TurnoverOptions();
        /// <summary>
        /// Starts as true and is combined with the Empty measurement state in
        /// NominalBoreDiameterEditable.
        /// </summary>
        private bool _nominalBoreDiameterEditable = true;
        private readonly object _syncTable = new object();

        [Required]
        public String Name
        {
            get => MSeriesViewModel.Name;
            set
            {
                // The commands are re-queried before the throw because nothing after the exception
                // runs; the model keeps its previous name and the binding shows the required-input
                // message.
                if (string.IsNullOrEmpty(value))
                {
                    _nameIsValid = false;
                    CommandSave.NotifyCanExecuteChanged();
                    CommandMeasure.NotifyCanExecuteChanged();
                    throw new DataValidationException(UserNotifications.InputRequired);
                }
                _nameIsValid = true;
                CommandSave.NotifyCanExecuteChanged();
                CommandMeasure.NotifyCanExecuteChanged();
                MSeriesViewModel.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public String Description
        {
            get => MSeriesViewModel.Description;
            set
            {
                MSeriesViewModel.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public String User
        {
            get => MSeriesViewModel.User;
            set
            {
                // Unlike Description, an unchanged user value raises no change notification.
                if (MSeriesViewModel.User == value)
                    return;
                MSeriesViewModel.User = value;
                OnPropertyChanged(nameof(User));
            }
        }

        public bool IsZeroMeasurement
        {
            get => MSeriesViewModel.IsZeroMeasurement;
            set
            {
                // IsZeroMeasurementString is derived from this flag, so both are notified
                // together.
                MSeriesViewModel.IsZeroMeasurement = value;
                OnPropertyChanged(nameof(IsZeroMeasurement));
                OnPropertyChanged(nameof(IsZeroMeasurementString));

            }
        }

        public string IsZeroMeasurementString
        {
            get
            {
                // Gives the localized zero measurement label when the flag is set and an empty
                // string otherwise.
                if (IsZeroMeasurement) return TechnicalTerms.ZeroMeasurement;
                else return String.Empty;
            }
        }

        public bool MeasuredValuesVisibility
        {
            get
            {
                // The measured value table is hidden only in Continuous mode; any other or unknown
                // mode shows it.
                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Fixed:
                    case StepLengthModes.Variable:
                        return true;

                    case StepLengthModes.Continuous:
                        return false;

                    default: return true;
                }
            }
        }

        public bool DeltaMeasuredValuesVisibility
        {
            get
            {
                // The difference table is shown only for Fixed or an unlisted mode; Variable and
                // Continuous hide it.
                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Variable:
                    case StepLengthModes.Continuous:
                        return false;

                    default: return true;
                }
            }
        }

        [Required]
        public double StepLength
        {
            get { return MSeriesViewModel.StepLength; }
            set
            {
                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Variable:
                        break;
                    case StepLengthModes.Continuous:

                        break;
                    case StepLengthModes.Fixed:
                    default:
                        // Only the Fixed mode requires a positive step, because Fixed is the
                        // only mode that builds its value rows from the step length.
                        if (value <= 0) throw new DataValidationException(UserNotifications.ValGreaterZero);
                        break;

                }

                // A change is counted only when it is larger than 0.001, so 0.5 to 0.5004 keeps
                // the current rows, while 0.5 to 0.6 recreates them in Fixed mode.
                var shouldRecreateMValues = Math.Abs(MSeriesViewModel.BusinessObject.StepLength - value)
                    > 0.001;

                // The value is stored and Edited is set even when the change is below the
                // threshold or identical.
                MSeriesViewModel.BusinessObject.StepLength = value;
                MSeriesViewModel.Edited = true;

                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Fixed:
                        if (shouldRecreateMValues)
                        {
                            // Rows are recreated empty, so any measured values in the series are
                            // dropped when the step length changes in Fixed mode.
                            MSeriesViewModel.BusinessObject.CreateEmptyMValueRows();
                            MSeriesViewModel.CreateTable();
                        }
                        break;

                    case StepLengthModes.Variable:

                        break;

                    case StepLengthModes.Continuous:

                        break;
                }

                OnPropertyChanged(nameof(StepLength));
            }
        }

        public bool StepLengthEditable
        {
            get
            {
                // The step length can be edited only while the series has no values at all.
                if (MeasurementState == MeasurementStates.Empty)
                    return true;
                else return false;
            }
        }

        public int StepLengthMode
        {
            // The view binds an index into StepLengthModeOptions rather than the enum, so reads
            // and writes go through GetIndex and GetValue.
            get => StepLengthModeOptions.GetIndex(MSeriesViewModel.BusinessObject.StepLengthMode);
            set
            {
                // Selecting the current mode again returns at once, so rows are neither adapted
                // nor cleared and Edited stays unchanged.
                if (StepLengthModeOptions.GetIndex(MSeriesViewModel.BusinessObject.StepLengthMode) == value)
                    return;
                var oldStepLengthmode = MSeriesViewModel.BusinessObject.StepLengthMode;
                // The old mode is kept before it is overwritten so that the switch below can tell
                // a switch into Fixed from staying in Fixed.
                MSeriesViewModel.BusinessObject.StepLengthMode = StepLengthModeOptions.GetValue(value);

                // All of these properties are computed from the mode, so they are re-announced for
                // the view to re-read them under the new mode.
                OnPropertyChanged(nameof(StepLength));
                OnPropertyChanged(nameof(StepLengthEditable));
                OnPropertyChanged(nameof(StepLengthVisibility));
                OnPropertyChanged(nameof(TurnoverEditable));
                OnPropertyChanged(nameof(MeasuringSequenceEditable));
                OnPropertyChanged(nameof(MeasuringSequence));
                OnPropertyChanged(nameof(TurnOverVisibility));
                OnPropertyChanged(nameof(ContinuousMeasurementVelocity));
                OnPropertyChanged(nameof(ContinuousMeasurementVelocityVisibility));
                OnPropertyChanged(nameof(MeasuredValuesVisibility));
                OnPropertyChanged(nameof(DeltaMeasuredValuesVisibility));
                OnPropertyChanged(nameof(MinDepthEditable));
                OnPropertyChanged(nameof(MinDepthVisibility));
                OnPropertyChanged(nameof(NominalBoreDiameterEditable));
                OnPropertyChanged(nameof(NominalBoreDiameterVisibility));
                MSeriesViewModel.Edited = true;

                OnPropertyChanged(nameof(StepLengthMode));

                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Fixed:
                        // AdaptMValues runs only on entry into Fixed from another mode; the rows
                        // are left as they are when the mode already was Fixed.
                        if (oldStepLengthmode != StepLengthModes.Fixed &&
                            MSeriesViewModel.BusinessObject.StepLengthMode == StepLengthModes.Fixed)
                            MSeriesViewModel.AdaptMValues();
                        break;

                    case StepLengthModes.Variable:
                        // Variable step length has no fixed grid, so existing value rows are cleared
                        // and the table is rebuilt empty.
                        MSeriesViewModel.BusinessObject.MValues.Clear();
                        MSeriesViewModel.CreateTable();
                        break;

                    // Switching to Continuous leaves the value rows and the table as they are.
                    case StepLengthModes.Continuous:
                        break;
                }
            }
        }

        public bool StepLengthModeEditable
        {
            get
            {
                // The mode may be changed only before any values exist, either in the plain empty
                // state or the empty variable step state.
                switch (MeasurementState)
                {
                    case MeasurementStates.Empty:
                    case MeasurementStates.VariableStepLengthEmpty:
                        return true;

                    default: return false;
                }
            }
        }

        public bool StepLengthVisibility
        {
            get
            {
                if (MSeriesViewModel.BusinessObject.StepLengthMode == StepLengthModes.Fixed) return true;
                else return false;
            }
        }

        public int MeasuringSequence
        {
            get
            {
                // In Continuous mode the getter reports index 3 whatever sequence is stored; the
                // setter below still compares against the stored sequence's index.
                if (MSeriesViewModel.BusinessObject.StepLengthMode == StepLengthModes.Continuous)
                    return 3;

                return MeasuringSequenceOptions.GetIndex(MSeriesViewModel.BusinessObject.MeasuringSequence);
            }
            set
            {
                // Choosing the index of the stored sequence again is a no-op; otherwise the round
                // info and current depth are re-announced because they are read from the series
                // and may depend on the sequence.
                if (MeasuringSequenceOptions.GetIndex(MSeriesViewModel.BusinessObject.MeasuringSequence) == value)
                    return;
                MSeriesViewModel.BusinessObject.MeasuringSequence = MeasuringSequenceOptions.GetValue(value);
                MSeriesViewModel.Edited = true;
                OnPropertyChanged(nameof(MeasuringSequence));
                OnPropertyChanged(nameof(StateCurrentMeasurementRoundInfo));
                OnPropertyChanged(nameof(StateCurrentDepth));
            }
        }

        public bool MeasuringSequenceEditable
        {
            get
            {
                // The sequence is fixed in Continuous mode; in the other modes it can be changed
                // only while the measurement state is Empty.
                switch(MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Continuous:
                        return false;

                    default:

                        if (MeasurementState == MeasurementStates.Empty)
                            return true;
                        else return false;

                }
            }
        }


        public bool MeasuringSequenceVisibility
        {
            get
            {
                // Only Continuous hides the sequence selector; Variable, Fixed and any other mode
                // show it.
                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Continuous:
                        return false;

                    case StepLengthModes.Variable:
                    case StepLengthModes.Fixed:
                    default:
                        return true;
                }
            }
        }

        public TurnoverOptions MyTurnoverOptions
        {
            get
            {
                // Clearing first means a read never returns options left over from an earlier
                // probe or orientation.
                _turnOverOptions.Clear();

                if (TurnoverEditable)
                {
                    // The supported reversal types come from the probe info of the driver service.
                    var driver = _driverService.Sondeninfo;

                    int index = 0;
                    // Only reversal types that the connected probe reports as supported for the
                    // series' orientation are offered; usKeiner is always offered.
                    foreach (var item in TurnoverOptions.AllOptions)
                    {
                        bool add = false;

                        switch (item.Value)
                        {
                            case MPUmschlagtyp.usKeiner:
                                add = true;
                                break;

                            case MPUmschlagtyp.us180Grad:

                                if (driver.HorizUmschlag180Grad && MSeriesViewModel.BusinessObject.Orientation == Orientierung.Horizontal)
                                    add = true;

                                if (driver.VertUmschlag180Grad && MSeriesViewModel.BusinessObject.Orientation == Orientierung.Vertikal)
                                    add = true;

                                break;

                            case MPUmschlagtyp.usAnschlussvert:

                                if (driver.HorizUmschlagAnschlussvert && MSeriesViewModel.BusinessObject.Orientation == Orientierung.Horizontal)
                                    add = true;

                                break;

                            case MPUmschlagtyp.us90Gradlinks:

                                if (driver.HorizUmschlag90Gradlinks && MSeriesViewModel.BusinessObject.Orientation == Orientierung.Horizontal)
                                    add = true;

                                break;

                            case MPUmschlagtyp.us180GradSchrittw:

                                if (driver.VertUmschlag180GradSchrittweise && MSeriesViewModel.BusinessObject.Orientation == Orientierung.Vertikal)
                                    add = true;

                                break;
                        }

                        // Index is the position among the offered items in AllOptions order and is
                        // written onto the AllOptions items themselves. Example: a horizontal
                        // series whose probe supports only 180Grad and 90Gradlinks gets usKeiner,
                        // us180Grad and us90Gradlinks, with indices 0, 1 and 2 if AllOptions lists
                        // them in that order.
                        if (add)
                        {
                            item.Index = index;
                            _turnOverOptions.Add(item);
                            index++;
                        }

                    }
                }
                else // only show the current status
                {
                    // If the stored turnover type matches no entry in AllOptions, the list stays
                    // empty.
                    var to = TurnoverOptions.AllOptions.FirstOrDefault(x => x.Value == MSeriesViewModel.BusinessObject.TurnoverType);
                    if (to != null)
                    {
                        to.Index = 0;
                        _turnOverOptions.Add(to);
                    }
                }

                return _turnOverOptions;
            }

            set
            {
                // A new list replaces the field only when it is a different instance, but the next
                // read clears and refills it anyway.
                if (ReferenceEquals(_turnOverOptions, value))
                    return;
                _turnOverOptions = value;
                OnPropertyChanged(nameof(MyTurnoverOptions));
            }
        }

        public int Turnover
        {
            // Each read rebuilds MyTurnoverOptions, so the index reported for a given turnover
            // type depends on which types the current probe offers.
            get => MyTurnoverOptions.GetIndex(MSeriesViewModel.BusinessObject.TurnoverType);
            set
            {
                if (MyTurnoverOptions.GetIndex(MSeriesViewModel.BusinessObject.TurnoverType) == value)
                    return;
                // The chosen index is turned back into a turnover type through the freshly rebuilt
                // list, so index and list come from the same build.
                MSeriesViewModel.BusinessObject.TurnoverType = MyTurnoverOptions.GetValue(value);
                MSeriesViewModel.Edited = true;
                OnPropertyChanged(nameof(Turnover));
            }
        }

        public bool TurnoverEditable
        {
            get
            {
                // Forwarded from the series; it also decides whether MyTurnoverOptions offers
                // every supported type or only the stored one.
                return MSeriesViewModel.TurnoverEditable;
            }
        }

        public bool TurnOverVisibility
        {
            get
            {
                // Turnover is hidden in Continuous mode and shown in every other mode.
                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Continuous:
                        return false;

                    default: return true;
                }
            }
        }

        public bool MinDepthEditable
        {
            get
            {
                // This reads the same state as the MeasurementState property, straight from the
                // series.
                if (MSeriesViewModel.MeasurementState == MeasurementStates.Empty)
                    return true;
                else return false;
            }
        }

        public bool MinDepthVisibility
        {
            get
            {
                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Continuous:
                        return true;

                    default: return false;
                }
            }
        }

        public double MinDepth
        {
            get => MSeriesViewModel.BusinessObject.MinDepth;
            set
            {
                // Zero is accepted, and the minimum depth must stay strictly below Depth. Example:
                // with a depth of 20, 19.9 is stored and 20 is rejected.
                if (value < 0) throw new DataValidationException(UserNotifications.ValGreaterZero);
                if (value >= MSeriesViewModel.BusinessObject.Depth)
                    throw new DataValidationException(UserNotifications.ValMinDepthSmallerThanMaxDepth);

                MSeriesViewModel.BusinessObject.MinDepth = value;
                MSeriesViewModel.Edited = true;
                OnPropertyChanged(nameof(MinDepth));
            }
        }

        public bool NominalBoreDiameterEditable
        {
            // Both conditions must hold: the series has no values and the field flag is still
            // true.
            get => MeasurementState == MeasurementStates.Empty && _nominalBoreDiameterEditable;
        }

        public bool NominalBoreDiameterVisibility
        {
            get
            {
                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Continuous:
                        return true;

                    default: return false;
                }
            }
        }

        public double NominalBoreDiameter
        {
            get => MSeriesViewModel.BusinessObject.NominalBoreDiameter;
            set
            {
                // No range check is made; any value is stored and marks the series as edited.
                MSeriesViewModel.Edited = true;
                MSeriesViewModel.BusinessObject.NominalBoreDiameter = value;
                OnPropertyChanged(nameof(NominalBoreDiameter));
            }
        }

        public double Depth
        {
            get => MSeriesViewModel.Depth;
            set
            {
                // Depth must be positive in every mode; the step checks below apply only to
                // Fixed.
                if (value <= 0) throw new DataValidationException(UserNotifications.ValGreaterZero);

                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Variable:
                        break;

                    case StepLengthModes.Continuous:

                        break;

                    case StepLengthModes.Fixed:
                    default:

                        // In Fixed mode the depth must be at least one step. Example: a step of
                        // 0.5 rejects a depth of 0.3.
                        if (MSeriesViewModel.BusinessObject.StepLength > value)
                            throw new DataValidationException(UserNotifications.ValDepthGreaterThanStepLength);

                        // In Fixed mode the depth must be a whole multiple of the step length
                        // within 0.01. Example: a step of 0.5 accepts 10.0 (rest 0) and rejects
                        // 10.2 (rest 0.2). A rest just under the step, such as 0.4999 from
                        // rounding, is also rejected.
                        double rest = value % MSeriesViewModel.BusinessObject.StepLength;
                        if (Math.Abs(rest - 0) > 0.01)
                            throw new DataValidationException(UserNotifications.ValDepthWholeNumberMutliple);

                        break;
                }

                // As with the step length, only changes above 0.001 count. Example: 10.0 to
                // 10.0005 keeps the rows, while 10.0 to 10.5 adapts them in Fixed mode.
                var shouldRecreateMValues = Math.Abs(MSeriesViewModel.BusinessObject.Depth - value)
                    > 0.001;

                // The value is written to the BusinessObject, while the getter reads Depth through
                // the series view model.
                MSeriesViewModel.BusinessObject.Depth = value;
                MSeriesViewModel.Edited = true;

                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Fixed:
                        if (shouldRecreateMValues)
                        {
                            // In Fixed mode a changed depth adapts the existing rows instead of
                            // recreating them, unlike a changed step length.
                            MSeriesViewModel.AdaptMValues();
                        }
                        break;

                    case StepLengthModes.Variable:

                        break;

                    case StepLengthModes.Continuous:

                        break;
                }

                OnPropertyChanged(nameof(Depth));
            }
        }

        public bool DepthEditable
        {
            get
            {
                // An incomplete fixed-grid measurement still allows the depth to change during its
                // first round only; the Empty state and both variable step states always allow it,
                // and every other state blocks it.
                switch (MSeriesViewModel.MeasurementState)
                {
                    case MeasurementStates.Incomplete:
                        if (MSeriesViewModel.StateCurrentMeasurementRound == 1)
                            return true;
                        else return false;

                    case MeasurementStates.Empty:
                    case MeasurementStates.VariableStepLengthEmpty:
                    case MeasurementStates.VariableStepLengthValuesAvailable:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public bool VelocityEditable
        {
            get
            {
                // The velocity can be edited only while the series has no values.
                if (MeasurementState == MeasurementStates.Empty)
                    return true;
                else return false;
            }
        }

        public int ContinuousMeasurementVelocity
        {
            get => MSeriesViewModel.BusinessObject.ContinuousMeasurementVelocity;
            set
            {
                // No range check is made here; Edited is set before the value is stored.
                MSeriesViewModel.Edited = true;
                MSeriesViewModel.BusinessObject.ContinuousMeasurementVelocity = value;
                OnPropertyChanged(nameof(ContinuousMeasurementVelocity));
            }
        }

        public bool ContinuousMeasurementVelocityVisibility
        {
            get
            {
                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Continuous:
                        return true;

                    default: return false;
                }
            }
        }

        public int Orientation
        {
            get => MSeriesViewModel.Orientation;
            set
            {
                // Neither Edited nor the turnover list is touched here; MyTurnoverOptions picks up
                // the new orientation the next time it is read.
                MSeriesViewModel.Orientation = value;
                OnPropertyChanged(nameof(Orientation));
            }
        }


        public MeasurementStates MeasurementState
        {
            // Read only; the state is owned by the series, and this view model never sets it.
            get => MSeriesViewModel.MeasurementState;

        }

        public bool CurrentStateVisible
        {
            get
            {
                // The current position block is shown only for Empty and Incomplete series;
                // Complete, VariableStepLengthValuesAvailable and any other state hide it.
                switch (MSeriesViewModel.MeasurementState)
                {
                    case MeasurementStates.Complete:
                        return false;
                    case MeasurementStates.Incomplete:
                        return true;
                    case MeasurementStates.Empty:
                        return true;
                    case MeasurementStates.VariableStepLengthValuesAvailable:
                    default:
                        return false;
                }
            }
        }

        public DateTime Date
        {
            get => MSeriesViewModel.Date;
            set
            {
                MSeriesViewModel.Date = value;
                OnPropertyChanged(nameof(Date));
            }
        }

        public BusinessObjects.Sensors Sensors
        {
            get => MSeriesViewModel.BusinessObject.Sensors;
            set
            {
                // Only a different instance counts as a change; if the same collection object is
                // modified in place, nothing is notified here.
                if (ReferenceEquals(MSeriesViewModel.BusinessObject.Sensors, value))
                    return;
                MSeriesViewModel.BusinessObject.Sensors = value;
                MSeriesViewModel.Edited = true;
                OnPropertyChanged(nameof(Sensors));
                OnPropertyChanged(nameof(SensorsString));
            }
        }

        public string SensorsString
        {
            get
            {
                // Each sensor name is followed by a space, so a non-empty result ends in a space,
                // and a null collection gives an empty string.
                if (Sensors is null) return "";
                StringBuilder resultString = new StringBuilder();
                foreach (var item in Sensors)
                {
                    resultString.Append(item.Name() + " ");

                }

                return resultString.ToString();
            }
        }


        public double StateCurrentDepth
        {
            // Read-only forward; it is re-announced when the measuring sequence changes.
            get => MSeriesViewModel.StateCurrentDepth;
        }

        public int StateCurrentMeasurementRound
        {
            get => MSeriesViewModel.StateCurrentMeasurementRound;
            set
            {
                // The round info text depends on the round, so both are notified.
                MSeriesViewModel.StateCurrentMeasurementRound = value;
                OnPropertyChanged(nameof(StateCurrentMeasurementRound));
                OnPropertyChanged(nameof(StateCurrentMeasurementRoundInfo));
            }
        }

        public string StateCurrentMeasurementRoundInfo
        {
            get => MSeriesViewModel.StateCurrentMeasurementRoundInfo;
        }


        public RelayCommand CommandSave
        {
            get
            {
                // RelayCommand caches its CanExecute answer, so every change that affects it is
                // followed by NotifyCanExecuteChanged on this instance.
                return _save ??=
                  new RelayCommand(ExecuteCommandSave, CanExecuteCommandSave);
            }
        }

        private void ExecuteCommandSave()
        {
            // An unedited series is neither saved nor left; after a successful save the series is
            // flagged for sync and the page navigates back, and after a failed save the page stays
            // open.
            if (MSeriesViewModel.Edited)
            {
                if (MSeriesViewModel.Save().ResultType == ResultTypes.Success)
                {
                    MSeriesViewModel.SyncNeeded = true;
                    MSeriesViewModel.MainViewModel.CommandGoBack.Execute(null);
                }
            }
        }

        private bool CanExecuteCommandSave()
        {
            // Saving is blocked while the series reports an error or the last name typed was
            // rejected.
            if (MSeriesViewModel.Error) return false;
            if (!_nameIsValid) return false;
            return true;
        }

        public RelayCommand CommandUndo
        {
            get
            {
                return _undo ??=
                  new RelayCommand(ExecuteCommandUndo, CanExecuteCommandUndo);
            }
        }

        private void ExecuteCommandUndo()
        {
            // The stored series is loaded back into the same view model, which discards the
            // pending edits before the flags are reset.
            MSeriesViewModel.GlobalMSeriesCollection.Load(MSeriesViewModel.BusinessObject.GlobalId, MSeriesViewModel, true);
            MSeriesViewModel.Edited = false;
            // The reloaded name is a valid one, so Save and Measure are allowed again.
            _nameIsValid = true;
            CommandSave.NotifyCanExecuteChanged();
            CommandMeasure.NotifyCanExecuteChanged();
            // The page binds the forwarding properties of this view model, so all of them change.
            OnPropertyChanged(string.Empty);
        }

        private bool CanExecuteCommandUndo()
        {
            // Undo is always available, even when nothing was edited.
            return true;
        }

        public void Reload()
        {
            // Unlike Undo, this reloads without resetting Edited, the name flag or the command
            // states, and without raising change notifications.
            MSeriesViewModel.GlobalMSeriesCollection.Load(MSeriesViewModel.BusinessObject.GlobalId, MSeriesViewModel, true);
        }


        public RelayCommand CommandMeasure
        {
            get
            {
                return _measure ??=
                  new RelayCommand(ExecuteCommandMeasure, CanExecuteCommandMeasure);
            }
        }

        private async void ExecuteCommandMeasure()
        {
            // An edited series is saved before measuring so the measurement runs on the stored
            // state; a failed save stops here silently.
            if (!MSeriesViewModel.Edited || MSeriesViewModel.Save().ResultType == ResultTypes.Success)
            {
                // The measurement level of this series is looked up by its global id in the
                // collection from the Ninject kernel, and its bore and calibration diameters are
                // passed into the setup.
                var mLevelCollection = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>();
                var mLevelVM = mLevelCollection.FirstOrDefault(x => x.GlobalId == MSeriesViewModel.BusinessObject.MLevelGlobalId);
                var measurementViewModel = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel().Get<MeasurementViewModel>();
                // ConfigureAwait(true) resumes on the captured context, so the navigation after
                // the await runs where the command was started, normally the UI thread.
                var result = await measurementViewModel.SetupMeasurementAsync(MSeriesViewModel, MSeriesViewModel.BusinessObject.Orientation,
                    mLevelVM.NominalBoreDiameter, mLevelVM.CalibrationDiameter).ConfigureAwait(true);

                // If the setup fails, the method ends without navigation, and the saved changes
                // remain.
                if (result.ResultType != ResultTypes.Success)
                    return;

                switch (MSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthModes.Fixed:
                    case StepLengthModes.Continuous:
                    default:
                        MSeriesViewModel.MainViewModel.NavigateTo(measurementViewModel);
                        break;

                    case StepLengthModes.Variable:
                        // In variable step mode the measurement page is opened only for the probe
                        // types listed; for other probes the setup runs but no page is shown.
                        if (_driverService.IsKAL4Probe || _driverService.IsKAL8Probe || _driverService.IsT4Probe)
                            MSeriesViewModel.MainViewModel.NavigateTo(measurementViewModel);
                        break;
                }
            }

        }

        private bool CanExecuteCommandMeasure()
        {
            if (MSeriesViewModel.Error) return false;
            // Measuring needs a probe reported by the driver service as well as a valid series and
            // name.
            if (!_driverService.IsProbe) return false;
            if (!_nameIsValid) return false;

            // Complete series, and any state not listed here, cannot be measured again.
            switch (MeasurementState)
            {
                case MeasurementStates.Empty:
                case MeasurementStates.Incomplete:
                case MeasurementStates.VariableStepLengthEmpty:
                case MeasurementStates.VariableStepLengthValuesAvailable:
                    return true;

                default: return false;
            }
        }

        private ObservableCollection<ChartPoint> _chartDataPoints = new ObservableCollection<ChartPoint>();
        public ObservableCollection<ChartPoint> ChartData
        {
            get => _chartDataPoints;
            set
            {
                // Only a different collection instance is assigned and announced.
                if (_chartDataPoints == value)
                    return;
                _chartDataPoints = value;
                OnPropertyChanged(nameof(ChartData));
            }
        }

        public void ComputeChartPoints()
        {
            try
            {
                // The existing collection is cleared and refilled, so a view bound to it sees each
                // removal and addition.
                ChartData.Clear();
                double a = 0;
                double b = 0;

                // gehe rückwärts durch die Liste und addiere
                for (int i = MSeriesViewModel.BusinessObject.MValues.Count - 1; i >= 0; i--)
                {
                    ChartPoint chartPoint = new ChartPoint();
                    var mValue = MSeriesViewModel.BusinessObject.MValues[i];
                    chartPoint.Depth = mValue.Depth;
                    // Each point gets the sum of the rows after it, taken before the current row
                    // is added. Example: A values 1, 2 and 3 at indices 0, 1 and 2 give sums 0, 3
                    // and 5, added to the chart from the last row to the first.
                    chartPoint.SumA1 = a;
                    double resultA1;
                    mValue.GetValue(1, Sensortyp.A, out resultA1);
                    a = a + resultA1;

                    chartPoint.SumB1 = b;
                    double resultB1;
                    mValue.GetValue(1, Sensortyp.B, out resultB1);
                    b = b + resultB1;
                    ChartData.Add(chartPoint);
                }

                OnPropertyChanged(nameof(ChartData));
            }
            catch (Exception ex)
            {
                // Errors are only logged; ChartData may then hold part of the points, and no
                // change notification is raised.
                _logger.Error(ex);
            }
        }

        public ObservableCollection<TableRow> MValuesTable
        {
            // Both tables are owned by the series, so CreateTable or AdaptMValues on it replace
            // what the view sees here.
            get => MSeriesViewModel.MValuesTable;
            set => MSeriesViewModel.MValuesTable = value;
        }

        public ObservableCollection<TableRow> DiffMValuesTable
        {
            get => MSeriesViewModel.DiffMValuesTable;
            set => MSeriesViewModel.DiffMValuesTable = value;
        }

        public MSeriesViewModel PreviousMSeries
        {
            get => MSeriesViewModel.PreviousMSeries;
            set
            {
                // The previous series name is taken from the series, so it is re-announced
                // together with the reference.
                MSeriesViewModel.PreviousMSeries = value;
                OnPropertyChanged(nameof(PreviousMSeries));
                OnPropertyChanged(nameof(PreviousMSeriesName));
            }
        }

        public string PreviousMSeriesName
        {
            get => MSeriesViewModel.PreviousMSeriesName;
        }


        public EditMSeriesViewModel(MSeriesViewModel vm)
        {
            // The driver service is taken from the wrapped series, so turnover options and the
            // Measure checks use the same probe as the series.
            MSeriesViewModel = vm;
            _driverService = vm.DriverService;

        }
    }
}
