/*
 * Starts a new double measurement for the selected vertical tunnel. From the selected company and
 * project and the tunnel's two measurement-level ids, it finds the latest non-deleted series for
 * each level and asks the measurement service to create a new vertical series from it. Both new
 * series must exist and carry the same name; otherwise it logs a warning or sends an error message
 * and stops without navigating. It then builds a DoubleMSeriesViewModel that takes its name and
 * depth from the first series, attaches both series to it, wraps it in a
 * CreateDoubleMSeriesViewModel marked as new, and navigates there.
 */
using CommunityToolkit.Mvvm.Input;
using BRADENO.App.ViewModels.Companies;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.BusinessObjects;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.Projects;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using NLog;
using SELDANOR.Drivers;
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using Ninject;

namespace BRADENO.App.ViewModels.DoubleMSeries
{
    public class DoubleMSeriesListViewModel : PageViewModelBase
    {
        private readonly MainViewModel _mainViewModel;
        private readonly ObservableCompanyCollection _companyCollection;
        private readonly ObservableProjectCollection _projectCollection;
        private readonly ObservableMLevelCollection _mLevelCollection;
        private readonly ObservableVertTunnelCollection _vertTunnelCollection;
        private readonly ObservableMSeriesCollection _mSeriesCollection;
        private readonly IMeasurementService _measurementService;
        private readonly IMSeriesDataService _mSeriesDataService;
        private readonly IMessenger _messenger;

        public ObservableDoubleMSeriesCollection GlobalDoubleMSeriesCollection { get; set; }

        private RelayCommand _createNewDoubleMeasurement;
        private readonly Logger _logger = LogManager.GetLogger("DoubleMSeriesListViewModel");

        public DoubleMSeriesListViewModel(
            MainViewModel mainViewModel,
            ObservableCompanyCollection companyCollection,
            ObservableProjectCollection projectCollection,
            ObservableMLevelCollection mLevelCollection,
            ObservableVertTunnelCollection vertTunnelCollection,
            ObservableMSeriesCollection mSeriesCollection,
            IMeasurementService measurementService,
            IMSeriesDataService mSeriesDataService,
            IMessenger messenger)
        {
            _mainViewModel = mainViewModel;
            _companyCollection = companyCollection;
            _projectCollection = projectCollection;
            _mLevelCollection = mLevelCollection;
            _vertTunnelCollection = vertTunnelCollection;
            _mSeriesCollection = mSeriesCollection;
            _measurementService = measurementService;
            _mSeriesDataService = mSeriesDataService;
            _messenger = messenger;
        }

        /// <summary>
        /// Makes bound controls ask the create command again whether it may run.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CommandCreateNewDoubleMeasurement.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Create new double measurement depending on the last measurement
        /// </summary>
        public RelayCommand CommandCreateNewDoubleMeasurement
        {
            get
            {
                return _createNewDoubleMeasurement ?? (_createNewDoubleMeasurement = new RelayCommand(ExecuteCommandCreateNewDoubleMeasurement, CanExecuteCommandCreateNewDoubleMeasurement));
            }
        }

        /// <summary>
        /// Reads SelectedItem from the company, project and vertical tunnel collections without
        /// null checks, so all three must be selected. Being async void, any exception from the
        /// awaited service calls is not returned to the command's caller.
        /// </summary>
        private async void ExecuteCommandCreateNewDoubleMeasurement()
        {
            // Get the IDs for the new M-Series
            var companyId = _companyCollection.SelectedItem.GlobalId;
            var projectId = _projectCollection.SelectedItem.GlobalId;
            // Series 1 always belongs to the tunnel's MLevel1 and series 2 to its MLevel2.
            var mLevel1GlobalId = _vertTunnelCollection.SelectedItem.MLevel1GlobalId;
            var mLevel2GlobalId = _vertTunnelCollection.SelectedItem.MLevel2GlobalId;

            // Create new M-Series 1
            var lastMSeries1Measurement = _mSeriesDataService
                .Get(companyId, projectId, mLevel1GlobalId, true)
                .Where(x => !x.Deleted)
                .OrderByDescending(x => x.Date)
                .FirstOrDefault();
            // The previous series is the newest non-deleted one by Date, or null when the level
            // has none; it is passed to the service either way.
            var newMSeries1Object = await _measurementService.CreateMSeriesForNewMeasurementAsync
                (
                    companyId,
                    projectId,
                    mLevel1GlobalId,
                    Orientierung.Vertikal,
                    lastMSeries1Measurement
                );

            // If there is no M-Series 1 object, stop everything
            if (newMSeries1Object == null)
            {
                // Stopping here means the second level is never queried and no page opens.
                _logger.Warn("Unable to create new MSeries 1");
                return;
            }

            var mSeries1ViewModel = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel().Get<BRADENO.App.ViewModels.MSeries.MSeriesViewModel>();
            mSeries1ViewModel.BusinessObject = newMSeries1Object;
            mSeries1ViewModel.Edited = true;

            // Create new M-Series 2
            var lastMSeries2Measurement = _mSeriesDataService
                .Get(companyId, projectId, mLevel2GlobalId, true)
                .Where(x => !x.Deleted)
                .OrderByDescending(x => x.Date)
                .FirstOrDefault();
            // Same lookup and creation as for series 1, but for the second level.
            var newMSeries2Object = await _measurementService.CreateMSeriesForNewMeasurementAsync
                (
                    companyId,
                    projectId,
                    mLevel2GlobalId,
                    Orientierung.Vertikal,
                    lastMSeries2Measurement
                );

            // If there is an M-Series 2 object left, complete double measurement,
            // else cancel everything
            if (newMSeries2Object == null)
            {
                // The first series has already been created at this point; the method returns
                // without navigating.
                _logger.Warn("Unable to create new MSeries 2");
                return;
            }

            var mSeries2ViewModel = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel().Get<BRADENO.App.ViewModels.MSeries.MSeriesViewModel>();
            mSeries2ViewModel.BusinessObject = newMSeries2Object;
            mSeries2ViewModel.Edited = true;

            // Check if both M-Series objects have the same name
            if (newMSeries1Object.Name != newMSeries2Object.Name)
            {
                // If not, send an error and abort creation
                _messenger.Send(new UserNotificationMessage
                {
                    Type = NotificationType.Error,
                    Message = AppResources.DiffererentNames
                });
                // The comparison is ordinal and case-sensitive, so names such as "5" and "05"
                // count as different and abort the creation.
                return;
            }

            // Create the new double measurement adapter
            var doubleMSeriesViewModel = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel().Get<DoubleMSeriesViewModel>();
            doubleMSeriesViewModel.BusinessObject.Name = newMSeries1Object.Name;
            doubleMSeriesViewModel.BusinessObject.Depth = newMSeries1Object.Depth;

            // Jump over to the new double measurement display page
            var createDoubleMSeriesViewModel = new CreateDoubleMSeriesViewModel(doubleMSeriesViewModel);
            // Marks the page as new, which makes Depth editable there.
            createDoubleMSeriesViewModel.IsNew = true;
            // The new series objects are attached to the same business object the page edits, so a
            // save on that page writes into these instances.
            createDoubleMSeriesViewModel.DoubleMSeriesViewModel.BusinessObject.MSeries1 = newMSeries1Object;
            createDoubleMSeriesViewModel.DoubleMSeriesViewModel.BusinessObject.MSeries2 = newMSeries2Object;
            _mainViewModel.NavigateTo(createDoubleMSeriesViewModel);
        }

        /// <summary>
        /// Always true, so the command is never disabled.
        /// </summary>
        private bool CanExecuteCommandCreateNewDoubleMeasurement()
        {
            return true;
        }
    }
}
