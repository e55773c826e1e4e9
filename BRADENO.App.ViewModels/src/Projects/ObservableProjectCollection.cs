/*
 * Holds the projects of one company as view models and keeps them in sync with the project data
 * service. Initialize stores the company and rebuilds the list. Deleted projects are left out of
 * the rebuild, and for those that ShouldFinallyBeDeleted marks, a final removal is started. The
 * base class supplies the messaging, sorting and selection machinery. ProjectMessage notifications
 * reach it through the default weak-reference messenger, and GetItemFromDataManager builds a view
 * model for an id they name. Renaming an item requests a re-sort, and the save and remove calls go
 * straight to the data service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using NLog;

namespace BRADENO.App.ViewModels.Projects;

public class ObservableProjectCollection: SmartObservableCollection<ProjectViewModel, ProjectMessage> {
    private readonly IProjectDataService _dataService;
    private readonly INotificationService _notificationService;
    private readonly IMessenger _messenger;
        
    public ObservableProjectCollection(IDispatcher dispatcher, IMessenger messenger, INotificationService notificationService, IProjectDataService projectDataService) {
        Dispatcher = dispatcher;
        _messenger = messenger;
        _dataService = projectDataService;
        _notificationService = notificationService;
    }

    protected override void Register() {
        // Registers on WeakReferenceMessenger.Default rather than on the injected messenger, so a
        // ProjectMessage must be sent there to reach ReceiveDataManagerMessage.
        WeakReferenceMessenger.Default.Register<ObservableProjectCollection, ProjectMessage>(this, ReceiveDataManagerMessage);
    }

    protected override void Unregister() {
        WeakReferenceMessenger.Default.Unregister<ProjectMessage>(this);
    }

    public override bool Initialize(Guid companyGlobalId, string companyName) {
        // An empty company id clears the list and returns false, and the previous CompanyGlobalId
        // and CompanyName stay set.
        if (companyGlobalId == Guid.Empty) {
            Logger.Error($"Cannot initialize project collection with this id: {companyGlobalId}");
            ClearItems();
            return false;
        }

        CompanyGlobalId = companyGlobalId;
        CompanyName = companyName;
        ResetCollection();

        return true;
    }

    protected sealed override void ResetCollection() {
        RaiseCollectionResetting();
        base.ResetCollection();

        // Items are gathered first and added only after every project loaded, so an exception in
        // the loop adds none of them.
        var list = new List<ProjectViewModel>();
        try {
            foreach (var businessObject in _dataService.Get(CompanyGlobalId)) {
                var vm = new ProjectViewModel(_messenger);
                Load(businessObject.GlobalId, vm);

                // Deleted projects are never shown, but they are still loaded so that
                // ShouldFinallyBeDeleted can be checked on them.
                if (!vm.BusinessObject.Deleted) {
                    list.Add(vm);
                }
                else {
                    Logger.Debug($"Skipping {businessObject} because it is deleted.");

                    if (vm.BusinessObject.ShouldFinallyBeDeleted()) {
                        _dataService.RemoveFinallyAsync(CompanyGlobalId, businessObject.GlobalId); // Do not await here! Deadlock!
                    }
                }
            }

            foreach (var vm in list) {
                AddItem(vm);
            }

            // Sorting before RaiseCollectionResetted means listeners see the list already ordered.
            SortIt();

            RaiseCollectionResetted();
            SelectFirstItem();
        } catch (Exception ex) {
            Logger.Error(ex, $"Load Projects failed: {ex.Message}");
            _notificationService.Error(Resources.AppResources.LoadProjectCollectionError);
            // Resetted is raised on failure too, so every RaiseCollectionResetting is matched even
            // when the list stays empty.
            RaiseCollectionResetted();
        }
    }

    protected override void ItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
        // Only renames affect the sort order, so other property changes are ignored.
        if (e.PropertyName != "Name") return;

        // Keeps the current selection before sorting moves the items around.
        SelectedItemSave = SelectedItem;
        if (sender is ProjectViewModel vm && !string.IsNullOrEmpty(vm.Name)) {
            TimeStampLastTyping = DateTime.Now;
            // While SortRequested is set, further renames only refresh TimeStampLastTyping and do
            // not call SortIt again.
            if (!SortRequested) {
                SortRequested = true;
                SortIt();
            }
        }
    }

    /// <summary>
    /// An empty id throws. A project that the service cannot find marks the view model LoadFailed
    /// with an error message and leaves its BusinessObject unchanged. On success, Error and Edited
    /// are cleared before the project is attached.
    /// </summary>
    internal void Load(Guid projectGlobalId, ProjectViewModel vm) {
        if (projectGlobalId == Guid.Empty) {
            throw new ArgumentOutOfRangeException(nameof(projectGlobalId));
        }

        var project = _dataService.Get(CompanyGlobalId, projectGlobalId);
        if (project == null) {
            vm.Error = true;
            vm.ErrorMessage = UserNotifications.ErrorLoadingThisItem;
            vm.ItemState = MLevels.ItemStates.LoadFailed;
            return;
        }

        vm.Error = false;
        vm.ItemState = MLevels.ItemStates.Ok;
        vm.Edited = false;

        vm.BusinessObject = project;
    }

    /// <summary>
    /// Edited is cleared only after the awaited save returns, so a failing save leaves the project
    /// marked as edited.
    /// </summary>
    public async Task SaveAsync(EditProjectViewModel vm) {
        await _dataService.SaveAsync(vm.ProjectViewModel.BusinessObject, false); // We don't need the result here because vm is handled via ref.
        vm.ProjectViewModel.Edited = false;
    }

    public void Remove(ProjectViewModel item) {
        // Only asks the data service to remove the project, and the item list is not changed here.
        _dataService.RemoveAsync(CompanyGlobalId, item.GlobalId); // Do not await here! Deadlock!
    }

    /// <summary>
    /// Builds a fresh view model for the id named by a data message, loaded the same way as during
    /// a reset.
    /// </summary>
    protected override ProjectViewModel GetItemFromDataManager(Guid globalId) {
        var vm = new ProjectViewModel(_messenger);
        Load(globalId, vm);
        return vm;
    }
}
