/*
 * Holds the vertical tunnels of one project as view models and keeps them in sync with the tunnel
 * data service. Both Initialize overloads rebuild the list through ResetCollection: the one
 * without arguments reuses the stored ProjectGlobalId, and the other replaces it first. Each
 * tunnel is loaded into its own copy, so edits stay in the view model until SaveAsync writes them.
 * ProjectMessage-style updates arrive as VertTunnelMessage on the default weak-reference
 * messenger, and GetItemFromDataManager builds items for the ids they name.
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
using Omu.ValueInjecter;

namespace BRADENO.App.ViewModels.VertTunnel;

public class ObservableVertTunnelCollection : SmartObservableCollection<VertTunnelViewModel, VertTunnelMessage> {
    private readonly IVertTunnelDataService _dataService;
    private readonly INotificationService _notificationService;
    private IMessenger _messenger;

    public ObservableVertTunnelCollection(
        IDispatcher dispatcher,
        INotificationService notificationService,
        IVertTunnelDataService vertTunnelDataService,
        IMessenger messenger) {
        Dispatcher = dispatcher;
        _dataService = vertTunnelDataService;
        _notificationService = notificationService;
        _messenger = messenger;
    }

    protected override void Register() {
        // Registers on WeakReferenceMessenger.Default, not on the injected messenger, so a
        // VertTunnelMessage must be sent there to reach ReceiveDataManagerMessage.
        WeakReferenceMessenger.Default.Register<ObservableVertTunnelCollection, VertTunnelMessage>(this, ReceiveDataManagerMessage);
    }

    protected override void Unregister() {
        WeakReferenceMessenger.Default.Unregister<VertTunnelMessage>(this);
    }

    public override bool Initialize() {
        ResetCollection();
        return true;
    }

    /// <summary>
    /// Unlike the project collection, an empty id is accepted here and still triggers a reload.
    /// </summary>
    public override bool Initialize(Guid projectGlobalId, string projectName) {
        ProjectGlobalId = projectGlobalId;
        ProjectName = projectName;
        ResetCollection();
        return true;
    }

    protected sealed override void ResetCollection() {
        RaiseCollectionResetting();
        base.ResetCollection();

        // All tunnels are loaded before any is added, so an exception during loading leaves the
        // list empty.
        var list = new List<VertTunnelViewModel>();
        try {
            // No deleted-item filter is applied; every tunnel that the service returns for the
            // project is listed.
            foreach (var businessObject in _dataService.Get(ProjectGlobalId, true)) {
                var vm = new VertTunnelViewModel(_messenger);
                Load(businessObject.GlobalId, vm);
                list.Add(vm);
            }

            foreach (var vm in list) {
                AddItem(vm);
            }

            SortIt();

            RaiseCollectionResetted();
            SelectFirstItem();
        } catch (Exception ex) {
            Logger.Error(ex, "Load VertTunnels failed inner exception:");
            _notificationService.Error(Resources.AppResources.LoadCompanyCollectionError);
            // Resetted is raised on failure too, matching the earlier RaiseCollectionResetting.
            RaiseCollectionResetted();
        }
    }

    protected override void ItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (e.PropertyName != "Name") return;

        // Keeps the current selection before a sort reorders the items.
        SelectedItemSave = SelectedItem;
        if (sender is VertTunnelViewModel vm && !string.IsNullOrEmpty(vm.Name)) {
            TimeStampLastTyping = DateTime.Now;
            // While SortRequested is set, later renames only refresh TimeStampLastTyping.
            if (!SortRequested) {
                SortRequested = true;
                SortIt();
            }
        }
    }

    /// <summary>
    /// An empty id throws. A tunnel that cannot be found becomes a LoadFailed item named by its id
    /// in "D" format (hyphenated hex), so it still has a sortable, visible name.
    /// </summary>
    internal void Load(Guid globalId, VertTunnelViewModel vm) {
        if (globalId == Guid.Empty) {
            throw new ArgumentOutOfRangeException(nameof(globalId));
        }

        var vertTunnel = _dataService.Get(globalId);
        if (vertTunnel == null) {
            vm.Name = globalId.ToString("D");
            vm.Error = true;
            vm.ErrorMessage = UserNotifications.ErrorLoadingThisItem;
            vm.ItemState = MLevels.ItemStates.LoadFailed;
            return;
        }

        vm.Error = false;
        vm.ItemState = MLevels.ItemStates.Ok;
        vm.Edited = false;

        // The view model edits its own copy of the cached tunnel, so Undo reloads stored values.
        vm.BusinessObject = (BusinessObjects.VertTunnel)new BusinessObjects.VertTunnel().InjectFrom(vertTunnel);
    }

    /// <summary>
    /// Edited is cleared only after the awaited save completes.
    /// </summary>
    public async Task SaveAsync(VertTunnelViewModel vm) {
        await _dataService.SaveAsync(vm.BusinessObject); // We don't need the result here because vm is handled via ref.
        vm.Edited = false;
    }

    /// <summary>
    /// Saves the tunnel wrapped by an edit page, the same way as the overload above.
    /// </summary>
    public async Task SaveAsync(EditVertTunnelViewModel vm) {
        await _dataService.SaveAsync(vm.VertTunnelViewModel.BusinessObject); // We don't need the result here because vm is handled via ref.
        vm.VertTunnelViewModel.Edited = false;
    }
    
    public void Remove(VertTunnelViewModel item) {
        // Only asks the data service to remove the tunnel; the list itself is not changed here.
        _dataService.RemoveAsync(item.GlobalId); // Do not await here! Deadlock!
    }

    /// <summary>
    /// Builds a fresh view model for the id named by a data message, loaded like the items of a
    /// reset.
    /// </summary>
    protected override VertTunnelViewModel GetItemFromDataManager(Guid vertTunnelGlobalId) {
        var vm = new VertTunnelViewModel(_messenger);
        Load(vertTunnelGlobalId, vm);
        return vm;
    }
}
