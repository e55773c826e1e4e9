/*
 * Holds the measuring-level view models of one company and project, and rebuilds itself from the
 * MLevel data service. Only the overload taking a company id, project id and project name is
 * implemented. It checks both ids, stores them and calls ResetCollection. Load, SaveAsync, Remove
 * and GetItemFromDataManager all read the stored ids, so Initialize must succeed first.
 * MLevelMessage notifications arrive through WeakReferenceMessenger, and renaming an item triggers
 * a sort.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Resources;


namespace BRADENO.App.ViewModels.MLevels
{
    public class ObservableMLevelCollection : SmartObservableCollection<MLevelViewModel, MLevelMessage>
    {
        private readonly IMLevelDataService _dataService;

        private readonly INotificationService _notificationService;

        /// <summary>
        /// The dispatcher goes to the base class's Dispatcher property, while the notification and
        /// data services stay private here.
        /// </summary>
        public ObservableMLevelCollection(IDispatcher dispatcher, INotificationService notificationService, IMLevelDataService dataService)
        {
            Dispatcher = dispatcher;
            _dataService = dataService;
            _notificationService = notificationService;
        }

        public override bool Initialize()
        {
            throw new NotImplementedException();
        }

        public override bool Initialize(Guid companyGlobalId, string companyName)
        {
            throw new NotImplementedException();
        }

        public override bool Initialize(Guid companyGlobalId, Guid projectGuid, string projectName)
        {
            // An empty company or project id logs an error, empties the list and returns false,
            // and the previously stored ids stay as they were.
            if (companyGlobalId == Guid.Empty)
            {
                Logger.Error($"Cannot initialize mlevel collection with this companyGlobalId: {companyGlobalId}");
                ClearItems();
                return false;
            }

            if (projectGuid == Guid.Empty)
            {
                Logger.Error($"Cannot initialize mlevel collection with this projectGuid: {projectGuid}");
                ClearItems();
                return false;
            }

            // The ids have to be stored before ResetCollection, because its data service calls
            // read CompanyGlobalId and ProjectGlobalId.
            CompanyGlobalId = companyGlobalId;
            ProjectGlobalId = projectGuid;
            ProjectName = projectName;
            ResetCollection();
            return true;
        }

        public override bool Initialize(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string mLevelName)
        {
            throw new NotImplementedException();
        }

        protected override void Register()
        {
            // WeakReferenceMessenger holds this collection only weakly, so this registration alone
            // does not keep the collection alive.
            WeakReferenceMessenger.Default.Register<ObservableMLevelCollection, MLevelMessage>(this, ReceiveDataManagerMessage);
        }

        protected override void Unregister()
        {
            WeakReferenceMessenger.Default.Unregister<MLevelMessage>(this);
        }

        protected sealed override void ResetCollection()
        {
            RaiseCollectionResetting();
            base.ResetCollection();
            // Items are gathered in a separate list and added only after the whole loop succeeds,
            // so an exception partway through adds none of them.
            var newCollection = new List<MLevelViewModel>();
            try
            {
                foreach (var item in _dataService.Get(CompanyGlobalId, ProjectGlobalId, false))
                {
                    var vm = new MLevelViewModel();
                    // Each level is loaded again by its GlobalId into a new view model, which
                    // gives it its Error, Edited and ItemState values.
                    Load(item.GlobalId, vm);



                    if (!vm.BusinessObject.Deleted)
                        newCollection.Add(vm);
                    else
                    {
                        Logger.Debug($"Skipping {item} because it is deleted.");
                        // Deleted levels are never shown, and only those whose
                        // ShouldFinallyBeDeleted returns true are passed on for final removal.
                        if (vm.BusinessObject.ShouldFinallyBeDeleted())
                            _dataService.RemoveFinallyAsync(CompanyGlobalId, ProjectGlobalId, item.GlobalId);
                    }
                }
                foreach (var dg in newCollection)
                {
                    AddItem(dg);
                }
                SortIt();
                RaiseCollectionResetted();
                SelectFirstItem();
            }
            catch (Exception e)
            {
                Logger.Debug(e, "Load MLevels failed inner exception:");
                _notificationService.Error(AppResources.LoadMLevelCollectionError);
                // Resetted is raised on failure too, so each RaiseCollectionResetting is matched
                // by a closing event.
                RaiseCollectionResetted();
                return;

            }
        }


        protected override void ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Name changes matter here, and an empty or null name neither updates the typing
            // timestamp nor starts a sort.
            if (e.PropertyName == "Name")
            {
                SelectedItemSave = SelectedItem;
                if (sender is MLevelViewModel vm && !string.IsNullOrEmpty(vm.Name))
                {
                    TimeStampLastTyping = DateTime.Now;
                    if (!SortRequested)
                    {
                        // delayed sort
                        SortRequested = true;
                        SortIt();
                    }
                }
            }
        }

        public void Load(Guid mLevelGlobalId, MLevelViewModel vm)
        {
            var bo = _dataService.Get(CompanyGlobalId, ProjectGlobalId, mLevelGlobalId);
            // When the business object is missing, the view model is marked LoadFailed with a
            // user-facing message, and its previous BusinessObject is kept.
            if (bo is null)
            {
                vm.Error = true;
                vm.ErrorMessage = UserNotifications.ErrorLoadingThisItem;
                vm.ItemState = ItemStates.LoadFailed;
                return;
            }

            vm.Error = false;
            vm.BusinessObject = bo;
            // Edited is cleared because the view model now matches what is stored.
            vm.Edited = false;
            vm.ItemState = ItemStates.Ok;
        }

        public async Task SaveAsync(MLevelViewModel vm)
        {
            // Edited is cleared only after the save completes, so if the save throws, the item
            // stays marked as edited.
            await _dataService.SaveAsync(vm.BusinessObject);
            vm.Edited = false;
        }

        public void Remove(MLevelViewModel item)
        {
            // Only the data service is called here, and the view model itself is not removed from
            // the list by this method.
            _dataService.RemoveAsync(CompanyGlobalId, ProjectGlobalId, item.GlobalId);
        }

        protected override MLevelViewModel GetItemFromDataManager(Guid mLevelGlobalId)
        {
            var vm = new MLevelViewModel();
            // The view model is returned even when loading fails, in which case it carries the
            // LoadFailed state.
            Load(mLevelGlobalId, vm);
            return vm;
        }
    }
}
