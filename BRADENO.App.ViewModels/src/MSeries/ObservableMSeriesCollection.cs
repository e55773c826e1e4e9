/*
 * Holds the measurement-series view models of one level, identified by the company, project and
 * level ids that Initialize stores. ResetCollection loads every series from the data service
 * through Load and drops deleted ones, purging those due for final deletion. It adds the rest,
 * links each to its previous complete series, sorts, raises resetted and selects the first item.
 * MSeriesMessage messages arrive through WeakReferenceMessenger.Default. Saving and removing
 * delegate to the data service.
 */
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace BRADENO.App.ViewModels.MSeries
{
    public class ObservableMSeriesCollection : SmartObservableCollection<MSeriesViewModel, MSeriesMessage>
    {
        private readonly IMessenger _messenger;
        private readonly IMSeriesDataService _dataService;
        private readonly INotificationService _notificationService;
        private readonly IDriverService _driverService;
        private readonly IExportService _exportService;

        public ObservableMSeriesCollection(IDispatcher dispatcher, INotificationService notificationService, IMessenger messenger, IMSeriesDataService dataService, IDriverService driverService, IExportService exportService)
        {
            Dispatcher = dispatcher;
            _messenger = messenger;
            _dataService = dataService;
            _notificationService = notificationService;
            _driverService = driverService;
            _exportService = exportService;
        }

        /// <summary>
        /// Registers on the shared WeakReferenceMessenger.Default, not the injected messenger; that
        /// messenger references the recipient weakly, and Unregister removes it.
        /// </summary>
        protected override void Register()
        {
            WeakReferenceMessenger.Default.Register<ObservableMSeriesCollection, MSeriesMessage>(this, ReceiveDataManagerMessage);
        }

        protected override void Unregister()
        {
            WeakReferenceMessenger.Default.Unregister<MSeriesMessage>(this);
        }

        public override bool Initialize(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string mLevelName)
        {
            // Each empty id logs an error, clears the items and returns false, leaving the stored
            // ids unchanged and skipping the reload.
            if (companyGlobalId == Guid.Empty)
            {
                Logger.Error($"Cannot initialize project collection with this companyGlobalId: {companyGlobalId}");
                ClearItems();
                return false;
            }

            if (projectGlobalId == Guid.Empty)
            {
                Logger.Error($"Cannot initialize project collection with this projectGlobalId: {projectGlobalId}");
                ClearItems();
                return false;
            }

            if (mLevelGlobalId == Guid.Empty)
            {
                Logger.Error($"Cannot initialize project collection with this mLevelGuid: {mLevelGlobalId}");
                ClearItems();
                return false;
            }

            // The ids must be stored before the reset, because ResetCollection reads them to query
            // the data service.
            CompanyGlobalId = companyGlobalId;
            ProjectGlobalId = projectGlobalId;
            MLevelGlobalId = mLevelGlobalId;
            MLevelName = mLevelName;

            ResetCollection();
            return true;
        }

        /// <summary>
        /// Initializes the collection for the measuring point of a series; its name is read from
        /// the data service.
        /// </summary>
        public bool Initialize(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId)
        {
            // A level that is not found yields a null name; the id checks in the other overload
            // still apply.
            var mLevel = NinjectKernel.GetStandardKernel().Get<IMLevelDataService>().Get(companyGlobalId, projectGlobalId, mLevelGlobalId);
            return Initialize(companyGlobalId, projectGlobalId, mLevelGlobalId, mLevel?.Name);
        }

        public void Reset()
        {
            ResetCollection();
        }

        protected sealed override void ResetCollection()
        {
            // Resetting is raised first; resetted is raised both on success and in the catch, so
            // listeners waiting on the pair are always released.
            RaiseCollectionResetting();
            base.ResetCollection();
            var mseriesList = new List<MSeriesViewModel>();

            try
            {
                foreach (BusinessObjects.MSeries mseries in _dataService.Get(CompanyGlobalId, ProjectGlobalId, MLevelGlobalId))
                {
                    var vm = new MSeriesViewModel(Dispatcher, _messenger, _driverService, _exportService);
                    // Passes false because items are still empty here; previous links are set
                    // below, once all series are loaded.
                    Load(mseries.GlobalId, vm, false);
                    if (!vm.BusinessObject.Deleted)
                    {
                        mseriesList.Add(vm);
                    }
                    else
                    {
                        Logger.Debug($"Skipping {mseries} because it is deleted.");
                        if (vm.BusinessObject.ShouldFinallyBeDeleted())
                        {
                            _dataService.RemoveFinallyAsync(CompanyGlobalId, ProjectGlobalId, MLevelGlobalId, mseries.GlobalId);
                        }
                    }
                }

                foreach (MSeriesViewModel mseriesVm in mseriesList)
                {
                    AddItem(mseriesVm);
                }

                foreach (MSeriesViewModel mseriesVm in mseriesList)
                {
                    // Links are computed from the loaded, non-deleted list. With complete series
                    // dated D1 < D2 < D3, D3 links to D2, D2 to D1 and D1 to null.
                    mseriesVm.PreviousMSeries = GetPreviousMSeries(mseriesList, mseriesVm.Date);
                }

                SortIt();
                RaiseCollectionResetted();
                // Runs after sorting, so the first item is the first in sorted order.
                SelectFirstItem();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Load Mseries failed: " + e.Message);
                // The user sees a generic load error, while the exception detail goes only to the
                // log.
                _notificationService.Error(AppResources.LoadMSeriesCollectionError);
                RaiseCollectionResetted();
            }
        }

        /// <summary>
        /// Returns the latest complete series dated strictly before the given date, or null when none
        /// exists; a series with an equal date never counts as previous.
        /// </summary>
        private MSeriesViewModel GetPreviousMSeries(IEnumerable<MSeriesViewModel> mseries, DateTime date)
        {
            if (mseries.Any())
            {
                return mseries.Where(x => x.Date < date && x.MeasurementState == MeasurementStates.Complete)
                    .OrderByDescending(x => x.Date).FirstOrDefault();
            }

            return null;
        }

        public MSeriesViewModel GetPreviousMSeries(DateTime date)
        {
            // Searches the current items; Load uses this overload when searchPreviousVm is true.
            return GetPreviousMSeries(this, date);
        }

        protected override void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Date changes trigger re-sorting; the current selection is kept in
            // SelectedItemSave before the sort.
            if (e.PropertyName == nameof(MSeriesViewModel.Date))
            {
                SelectedItemSave = SelectedItem;

                var vm = sender as MSeriesViewModel;
                if (vm != null && !string.IsNullOrEmpty(vm.Name))
                {
                    TimeStampLastTyping = DateTime.Now;
                    // SortIt runs only when SortRequested was not already set, and the flag is set
                    // before calling it.
                    if (!SortRequested)
                    {
                        SortRequested = true;
                        SortIt();
                    }
                }
            }
        }

        internal void Load(Guid mSeriesGLobalId, MSeriesViewModel vm, bool searchPreviousVm = true)
        {
            // A series that is not found marks the view model LoadFailed with an error message and
            // leaves its BusinessObject unassigned.
            var mseries = _dataService.Get(CompanyGlobalId, ProjectGlobalId, MLevelGlobalId, mSeriesGLobalId);
            if (mseries == null)
            {
                vm.Error = true;
                vm.ErrorMessage = UserNotifications.ErrorLoadingThisItem;
                vm.ItemState = ViewModels.MLevels.ItemStates.LoadFailed;
                return;
            }

            if (searchPreviousVm)
            {
                // The previous series is looked up among the current items by the stored date,
                // before the business object is assigned.
                vm.PreviousMSeries = GetPreviousMSeries(mseries.Date);
            }

            vm.Error = false;
            vm.ItemState = ViewModels.MLevels.ItemStates.Ok;
            vm.BusinessObject = mseries;
            // Called after BusinessObject is assigned, since the table is built for the newly
            // loaded series.
            vm.CreateTable();
        }

        /// <summary>
        /// Only a result of Success clears the edit flag; any other result leaves the series marked
        /// as edited.
        /// </summary>
        public async Task<Result> SaveAsync(MSeriesViewModel vm)
        {
            var result = await _dataService.SaveAsync(vm.BusinessObject);
            if (result.ResultType == ResultTypes.Success)
            {
                vm.Edited = false;
            }
            return result;
        }

        public Result Save(MSeriesViewModel vm)
        {
            // Unlike SaveAsync, this leaves the Edited flag untouched.
            return _dataService.Save(vm.BusinessObject);
        }

        public void Remove(MSeriesViewModel item)
        {
            // Only asks the data service to remove the series; the item itself is not taken out of
            // this collection here.
            _dataService.RemoveAsync(CompanyGlobalId, ProjectGlobalId, MLevelGlobalId, item.GlobalId);
        }

        protected override MSeriesViewModel GetItemFromDataManager(Guid mSeriesGlobalId)
        {
            // Items built here search for their previous series and register for series messages;
            // items built in ResetCollection do neither.
            var vm = new MSeriesViewModel(Dispatcher, _messenger, _driverService, _exportService);
            Load(mSeriesGlobalId, vm);
            vm.RegisterForMSeriesMessages();

            return vm;
        }

        public MSeriesViewModel GetLastMSeries()
        {
            if (Items.Any())
            {
                // Skips deleted series and returns the latest by date, or null when none remains.
                return Items.Where(x=> x.BusinessObject.Deleted == false).OrderByDescending(x => x.Date).FirstOrDefault();
            }

            return null;
        }
    }
}
