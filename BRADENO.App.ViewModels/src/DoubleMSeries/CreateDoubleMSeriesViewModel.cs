/*
 * Lets the user edit the shared fields of a pair of measurement series held by a
 * DoubleMSeriesViewModel, then saves both series. The property setters check input, write straight
 * through to the wrapped view model or its business object, and raise change notifications; the
 * Name setter also records whether the name is valid and makes the save command re-check itself.
 * Saving needs a name that parses as an integer. It copies name, description, user and depth to
 * both series, sets fixed step length, sequence and turnover values, then builds, adapts and saves
 * an MSeriesViewModel for each series. After the integer check passes, it always navigates back.
 */
using CommunityToolkit.Mvvm.Input;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.Resources;
using NLog;
using System;
using System.ComponentModel.DataAnnotations;
using SELDANOR.Drivers;
using Avalonia.Data;
using Ninject;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;

namespace BRADENO.App.ViewModels.DoubleMSeries
{
    public class CreateDoubleMSeriesViewModel : PageViewModelBase
    {
        /// <summary>
        /// Taken from the shared Ninject kernel in the constructor rather than passed in; used only
        /// to send user notifications.
        /// </summary>
        private IMessenger _messenger;
        /// <summary>
        /// Set by the caller after construction; only DepthEditable reads it, and setting it raises
        /// no change notification.
        /// </summary>
        public bool IsNew;
        private RelayCommand _save;
        private readonly Logger _logger = LogManager.GetLogger("CreateDoubleMSeriesViewModel");
        /// <summary>
        /// False while the most recent Name assignment was null or empty; CanExecuteCommandSave
        /// reads it. It starts true, so saving is allowed before the name is ever edited.
        /// </summary>
        private bool _nameIsValid = true;

        public CreateDoubleMSeriesViewModel(DoubleMSeriesViewModel vm)
        {
            _messenger = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel().Get<IMessenger>();
            DoubleMSeriesViewModel = vm;
        }

        public DoubleMSeriesViewModel DoubleMSeriesViewModel { get; private set; }

        [Required]
        public string Name
        {
            get => DoubleMSeriesViewModel.Name;
            set
            {
                // The flag and the command refresh come before the throw, so an empty name
                // disables saving even though the old name stays in DoubleMSeriesViewModel.
                // Clearing the field keeps the previous name but greys out the save button, and
                // the binding shows the exception as a validation error.
                if (string.IsNullOrEmpty(value))
                {
                    _nameIsValid = false;
                    CommandSave.NotifyCanExecuteChanged();
                    throw new DataValidationException(UserNotifications.InputRequired);
                }
                _nameIsValid = true;
                CommandSave.NotifyCanExecuteChanged();

                // Update entity value (here and not via binding, because of special validation mechanism)
                DoubleMSeriesViewModel.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Description
        {
            get => DoubleMSeriesViewModel.Description;
            set
            {
                // Update entity value (here and not via binding, because special validation mechanism)
                DoubleMSeriesViewModel.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string User
        {
            get => DoubleMSeriesViewModel.User;
            set
            {
                if (DoubleMSeriesViewModel.User == value)
                    return;

                DoubleMSeriesViewModel.User = value;
                OnPropertyChanged(nameof(User));
            }
        }

        /// <summary>
        /// Always false, so the measured values stay hidden on this page.
        /// </summary>
        public bool MeasuredValuesVisibility
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always false, like MeasuredValuesVisibility.
        /// </summary>
        public bool DeltaMeasuredValuesVisibility
        {
            get
            {
                return false;
            }
        }

        public double Depth
        {
            get => DoubleMSeriesViewModel.Depth;
            set
            {
                // Zero and negative depths are rejected before the step length is looked at, e.g.
                // 0 or -3 throw ValGreaterZero.
                if (value <= 0)
                {
                    throw new DataValidationException(UserNotifications.ValGreaterZero);
                }

                // In the variable and continuous modes no check against the step length applies; otherwise the
                // depth must be at least one step and a whole multiple of it.
                switch (DoubleMSeriesViewModel.BusinessObject.StepLengthMode)
                {
                    case StepLengthMode.Variable:
                    case StepLengthMode.Continuous:
                        break;
                    default:
                        // With step length 1, a depth of 0.5 is rejected here as shorter than one
                        // step.
                        if (DoubleMSeriesViewModel.BusinessObject.StepLength > value)
                        {
                            throw new DataValidationException(UserNotifications.ValDepthGreaterThanStepLength);
                        }

                        // The remainder must be within 0.01 of zero: with step length 0.5, depth
                        // 2.0 gives 0 and passes, while 2.3 gives 0.3 and fails. A remainder just
                        // below the step, such as 2.999 % 1 = 0.999, also fails. With step length
                        // 0 the remainder is NaN, the comparison is false and any positive depth
                        // passes.
                        if (Math.Abs((value % DoubleMSeriesViewModel.BusinessObject.StepLength) - 0) > 0.01)
                        {
                            throw new DataValidationException(UserNotifications.ValDepthWholeNumberMutliple);
                        }

                        break;
                }

                // Unlike the other setters, this one writes to the business object and marks the
                // wrapper as Edited.
                DoubleMSeriesViewModel.BusinessObject.Depth = value;
                DoubleMSeriesViewModel.Edited = true;
                OnPropertyChanged(nameof(Depth));
            }
        }

        public bool DepthEditable
        {
            get
            {
                // Depth can be edited only when the double series is being newly created.
                if (IsNew)
                {
                    return true;
                }
                return false;
            }
        }

        public MeasurementStates MeasurementState
        {
            get => DoubleMSeriesViewModel.MeasurementState;
        }

        public bool CurrentStateVisible
        {
            get
            {
                // Shown only for Incomplete and Empty. Complete, the two variable step length
                // states and any other value hide it.
                switch (DoubleMSeriesViewModel.MeasurementState)
                {
                    case MeasurementStates.Complete:
                        return false;
                    case MeasurementStates.Incomplete:
                        return true;
                    case MeasurementStates.Empty:
                        return true;
                    case MeasurementStates.VariableStepLengthEmpty:
                    case MeasurementStates.VariableStepLengthValuesAvailable:
                    default:
                        return false;
                }
            }
        }

        public DateTime Date
        {
            get => DoubleMSeriesViewModel.Date;
            set
            {
                DoubleMSeriesViewModel.Date = value;
                OnPropertyChanged(nameof(Date));
            }
        }

        public RelayCommand CommandSave
        {
            get
            {
                // Created on first access. Its CanExecute is evaluated again only when
                // NotifyCanExecuteChanged is called, which the Name setter does on every
                // assignment.
                return _save ?? (_save = new RelayCommand(ExecuteCommandSave, CanExecuteCommandSave));
            }
        }

        private void ExecuteCommandSave()
        {
            // Try parse the number from the set name
            int nameAsNum;
            // "12" passes; "12a", "1.5" or an empty name send an ItemNotSaved error with the
            // NameMustBeANumber reason and return early. Neither series is changed and the page
            // stays open.
            if (!int.TryParse(DoubleMSeriesViewModel.Name, out nameAsNum))
            {
                _messenger.Send(new UserNotificationMessage
                {
                    Type = NotificationType.Error,
                    Message = string.Format(UserNotifications.ItemNotSaved, DoubleMSeriesViewModel.Name, UserNotifications.NameMustBeANumber)
                });
                return;
            }

            // Variables that need to use for both M-Series
            string name = DoubleMSeriesViewModel.Name;
            // The values are read once from the wrapper so that both series receive identical
            // values.
            string description = DoubleMSeriesViewModel.Description;
            string user = DoubleMSeriesViewModel.User;
            double depth = DoubleMSeriesViewModel.Depth;

            // Update MSeries 1
            DoubleMSeriesViewModel.BusinessObject.MSeries1.Name = name;
            DoubleMSeriesViewModel.BusinessObject.MSeries1.Description = description;
            DoubleMSeriesViewModel.BusinessObject.MSeries1.User = user;
            DoubleMSeriesViewModel.BusinessObject.MSeries1.Depth = depth;

            // Update MSeries 2
            DoubleMSeriesViewModel.BusinessObject.MSeries2.Name = name;
            DoubleMSeriesViewModel.BusinessObject.MSeries2.Description = description;
            DoubleMSeriesViewModel.BusinessObject.MSeries2.User = user;
            DoubleMSeriesViewModel.BusinessObject.MSeries2.Depth = depth;

            // Dummy and constant settings for both M-Series
            double stepLength = 1;
            // These overwrite whatever step length, sequence and turnover type the two series had
            // before, so each is saved with step length 1.
            var measuringSequence = MPMessfolge.mf10;
            var turnoverType = MPUmschlagtyp.usKeiner;

            // Update M-Series configuration settings for both M-Series
            DoubleMSeriesViewModel.BusinessObject.MSeries1.StepLength = stepLength;
            DoubleMSeriesViewModel.BusinessObject.MSeries1.MeasuringSequence = measuringSequence;
            DoubleMSeriesViewModel.BusinessObject.MSeries1.TurnoverType = turnoverType;
            DoubleMSeriesViewModel.BusinessObject.MSeries2.StepLength = stepLength;
            DoubleMSeriesViewModel.BusinessObject.MSeries2.MeasuringSequence = measuringSequence;
            DoubleMSeriesViewModel.BusinessObject.MSeries2.TurnoverType = turnoverType;

            // Create new M-Series VM 1
            var mSeries1ViewModel = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel().Get<BRADENO.App.ViewModels.MSeries.MSeriesViewModel>();
            mSeries1ViewModel.BusinessObject = DoubleMSeriesViewModel.BusinessObject.MSeries1;
            mSeries1ViewModel.Edited = true;
            mSeries1ViewModel.AdaptMValues();
            var res1 = mSeries1ViewModel.Save();

            // Create new M-Series VM 2
            var mSeries2ViewModel = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel().Get<BRADENO.App.ViewModels.MSeries.MSeriesViewModel>();
            // The second series is adapted and saved even if the first save did not succeed.
            mSeries2ViewModel.BusinessObject = DoubleMSeriesViewModel.BusinessObject.MSeries2;
            mSeries2ViewModel.Edited = true;
            mSeries2ViewModel.AdaptMValues();
            var res2 = mSeries2ViewModel.Save();

            // The success message needs both results to be Success. If either save fails, no
            // message is sent here.
            if (res1.ResultType == ResultTypes.Success && res2.ResultType == ResultTypes.Success)
            {
                _messenger.Send(new UserNotificationMessage
                {
                    Type = NotificationType.Success,
                    Message = string.Format(UserNotifications.ItemSaved, Name)
                });
            }

            // Runs whether or not the saves succeeded.
            DoubleMSeriesViewModel.MainViewModel.CommandGoBack.Execute(null);
        }

        private bool CanExecuteCommandSave()
        {
            // Saving is blocked while the wrapped view model reports Error or while the last
            // entered name was empty.
            if (DoubleMSeriesViewModel.Error)
            {
                return false;
            }

            if (!_nameIsValid)
            {
                return false;
            }

            return true;
        }
    }
}
