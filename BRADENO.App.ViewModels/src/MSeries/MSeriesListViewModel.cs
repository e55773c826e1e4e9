/*
 * Backs the series list page: it exposes the shared series collection and two lazily built
 * commands. One command reads measurement data from a device and opens the readout page; the other
 * starts a new measurement for the selected series. Apart from the series collection and the
 * settings passed to the constructor, collaborators are resolved from the Ninject kernel when a
 * command runs. NotifyCanExecuteChanged re-evaluates both commands, which matters for the
 * new-measurement command, since its availability follows the current device setting.
 */
using CommunityToolkit.Mvvm.Input;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.Abstract;
using Ninject;

namespace BRADENO.App.ViewModels.MSeries
{
    public class MSeriesListViewModel : PageViewModelBase
    {
        private readonly SettingsViewModel _settingsViewModel;

        public MSeriesListViewModel(ObservableMSeriesCollection mseries, SettingsViewModel settingsViewModel)
        {
            _settingsViewModel = settingsViewModel;
            GlobalMSeriesCollection = mseries;
        }

        public void NotifyCanExecuteChanged()
        {
            CommandNewMeasurement.NotifyCanExecuteChanged();
            CommandReadout.NotifyCanExecuteChanged();
        }
        public ObservableMSeriesCollection GlobalMSeriesCollection { get; }

        private RelayCommand _readOut;

        public RelayCommand CommandReadout
        {
            // The ??= builds the command on first access and returns the same instance afterwards,
            // so bound controls and NotifyCanExecuteChanged work on one object.
            get { return _readOut ??= new RelayCommand(ExecuteCommandReadout, CanExecuteCommandReadout); }
        }

        private async void ExecuteCommandReadout()
        {
            // The collection lookups and the device read run on a thread-pool task; code after the
            // await resumes on the captured context, where navigation takes place.
            var readoutData = await Task.Factory.StartNew(() =>
            {
                var projectCollectionViewModel = NinjectKernel.GetStandardKernel().Get<BRADENO.App.ViewModels.Projects.ObservableProjectCollection>();
                var mLevelCollectionViewModel = NinjectKernel.GetStandardKernel().Get<BRADENO.App.ViewModels.MLevels.ObservableMLevelCollection>();
                // Every level in the collection is passed along with the selected one.
                var globalMLevelCollection = mLevelCollectionViewModel.Select(x => x.BusinessObject).ToArray();
                // A project or MLevel that is not selected is passed on as null; the driver service
                // refuses it with a notice when the device needs one.
                var project = projectCollectionViewModel.SelectedItem?.BusinessObject;
                var selectedMLevel = mLevelCollectionViewModel.SelectedItem?.BusinessObject;
                var dataAccessService = NinjectKernel.GetStandardKernel().Get<IDriverService>();
                return dataAccessService.ReadMeasurementUnit(project, globalMLevelCollection, selectedMLevel);
            });

            // A null result means there is no readout data, so the readout screen is not
            // opened.
            if (readoutData != null)
            {
                var readoutViewModel = NinjectKernel.GetStandardKernel().Get<ReadoutViewModel>();
                readoutViewModel.Init(readoutData);
                NinjectKernel.GetStandardKernel().Get<MainViewModel>().NavigateTo(readoutViewModel);
            }
        }

        private bool CanExecuteCommandReadout()
        {
            // Readout is always available.
            return true;
        }

        private RelayCommand _newMeasurement;

        public RelayCommand CommandNewMeasurement
        {
            get { return _newMeasurement ??= new RelayCommand(ExecuteCommandNewMeasurement, CanExecuteCommandNewMeasurement); }
        }

        private void ExecuteCommandNewMeasurement()
        {
            // This passes the collection's currently selected series to the measurement view
            // model.
            NinjectKernel.GetStandardKernel().Get<BRADENO.App.ViewModels.Measurement.MeasurementViewModel>().StartNewMeasurement(GlobalMSeriesCollection.SelectedItem);
        }

        private bool CanExecuteCommandNewMeasurement()
        {
            // On Windows the command is enabled only when the current device is a probe; on any
            // other operating system it is always enabled.
            if (OperatingSystem.IsWindows())
            {
                if (_settingsViewModel.CurrentDeviceIsProbe)
                {
                    return true;
                }

                return false;
            }
            return true;
        }
    }
}
