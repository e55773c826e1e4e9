/*
 * Backs a list page over the shared ObservableMLevelCollection. It mirrors the collection's
 * resetting and resetted events into ResettingMLevels and removes those handlers on deactivation.
 * Adding a level creates a new business object with a fresh Guid in the collection's company and
 * project, then opens it in an EditMLevelViewModel. Readout calls the driver service inside a task
 * while an overlay is shown. On success it navigates to a ReadoutViewModel; on failure it shows
 * the error for five seconds. Readout and the HK vertical licence are only available on Windows.
 */
using CommunityToolkit.Mvvm.Input;
using BRADENO.App.ViewModels.Projects;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.Abstract;
using Ninject;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BRADENO.App.ViewModels.MLevels
{
    public class MLevelListViewModel : PageViewModelBase
    {
        private readonly SettingsViewModel _settingsViewModel;
        private readonly IDriverService _driverService;
        private readonly IMessageBox _messageBox;
        private RelayCommand _addMLevel;
        private bool _resettingMLevels;
        private RelayCommand _readOut;

        public MLevelListViewModel(ObservableMLevelCollection mlevels, SettingsViewModel settingsViewModel, IDriverService driverService, IMessageBox messageBox)
        {
            _settingsViewModel = settingsViewModel;
            _driverService = driverService;
            _messageBox = messageBox;
            GlobalMLevelCollection = mlevels;
            // These subscriptions are removed again in OnDeactivated.
            GlobalMLevelCollection.CollectionResetting += GlobalMLevelCollectionOnCollectionResetting;
            GlobalMLevelCollection.CollectionResetted += GlobalMLevelCollectionOnCollectionResetted;
        }

        /// <summary>
        /// Outside Windows this is always false, whatever the settings say.
        /// </summary>
        public bool HKVerticalIsLicensed
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return _settingsViewModel.HKVerticalIsLicensed;
                }

                return false;

            }
        }

        public RelayCommand CommandAddMLevel => _addMLevel ?? (_addMLevel = new RelayCommand(ExecuteCommandAddMLevel, CanExecuteCommandAddMLevel));

        private void ExecuteCommandAddMLevel()
        {
            // The new level is only wrapped and handed to the edit page; it is not added to the
            // collection here.
            var mlevel = new BusinessObjects.MLevel(GlobalMLevelCollection.CompanyGlobalId, GlobalMLevelCollection.ProjectGlobalId, Guid.NewGuid());

            var vm = NinjectKernel.GetStandardKernel().Get<MLevelViewModel>();
            vm.BusinessObject = mlevel;

            NinjectKernel.GetStandardKernel().Get<MainViewModel>().NavigateTo(new EditMLevelViewModel(vm));
        }

        private bool CanExecuteCommandAddMLevel()
        {
            return true;
        }

        /// <summary>
        /// Lets other code make the view re-query whether a level can be added.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CommandAddMLevel.NotifyCanExecuteChanged();
        }

        public ObservableMLevelCollection GlobalMLevelCollection { get; }

        private void GlobalMLevelCollectionOnCollectionResetted(object sender, EventArgs eventArgs)
        {
            ResettingMLevels = false;
        }

        private void GlobalMLevelCollectionOnCollectionResetting(object sender, EventArgs eventArgs)
        {
            ResettingMLevels = true;
        }

        public bool ResettingMLevels
        {
            get => _resettingMLevels;
            set
            {
                if (_resettingMLevels == value) return;
                _resettingMLevels = value;
                OnPropertyChanged(nameof(ResettingMLevels));
            }
        }

        public RelayCommand CommandReadout => _readOut ?? (_readOut = new RelayCommand(ExecuteCommandReadout, CanExecuteCommandReadout));

        private async void ExecuteCommandReadout()
        {
            // An empty list only refreshes the command state, which then disables readout; the
            // readout below still runs this time.
            if (!GlobalMLevelCollection.Any())
            {
                CommandReadout.NotifyCanExecuteChanged();
            }

            // Inside the task, the project and level collections are resolved from the kernel
            // rather than using GlobalMLevelCollection.
            var readoutTask = Task<ReadoutData>.Factory.StartNew(() =>
            {
                var observableProjectCollection = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>();
                var observableMLevelCollection = NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>();

                var mLevels = observableMLevelCollection.Select(x => x.BusinessObject).ToArray();
                var project = observableProjectCollection.SelectedItem?.BusinessObject;

                // Stays null when the collection is empty or nothing is selected; project can
                // likewise be null when no project is selected.
                MLevel mLevel = null;
                if (observableMLevelCollection.Any())
                {
                    mLevel = observableMLevelCollection.SelectedItem?.BusinessObject;
                }

                return _driverService.ReadMeasurementUnit(project, mLevels, mLevel);
            });

            try
            {
                // The overlay stays visible while the task is awaited; the finally block hides it
                // on every outcome.
                _messageBox.SetOverlayVisible(true);
                var result = await readoutTask;
                // A null result closes the overlay without navigating.
                if (result != null)
                {
                    var readoutVm = NinjectKernel.GetStandardKernel().Get<ReadoutViewModel>();
                    readoutVm.Init(result);
                    NinjectKernel.GetStandardKernel().Get<MainViewModel>().NavigateTo(readoutVm);
                }
            }
            catch (Exception e)
            {
                _messageBox.SetOverlayTitle(Resources.AppResources.ReadoutFailed);
                _messageBox.SetOverlayMessage(e.Message);
                // Keeps the failure title and message on the overlay for 5000 ms before finally
                // hides it.
                await Task.Delay(5000);
            }
            finally
            {
                _messageBox.SetOverlayVisible(false);
            }
        }

        /// <summary>
        /// Enabled only on Windows, when the driver service is not a probe and the list holds at
        /// least one level.
        /// </summary>
        private bool CanExecuteCommandReadout()
        {
            if (OperatingSystem.IsWindows())
            {
                if (_driverService.IsProbe)
                {
                    return false;
                }

                if (!GlobalMLevelCollection.Any())
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        protected override void OnDeactivated()
        {
            GlobalMLevelCollection.CollectionResetted -= GlobalMLevelCollectionOnCollectionResetted;
            GlobalMLevelCollection.CollectionResetting -= GlobalMLevelCollectionOnCollectionResetting;
            base.OnDeactivated();
        }
    }
}
