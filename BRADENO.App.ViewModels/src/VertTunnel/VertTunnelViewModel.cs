/*
 * Wraps one vertical tunnel business object for the UI. It forwards its measuring-level ids,
 * diameter, OPC UA endpoint and last export date, and marks the item edited on each accepted
 * change. Its commands reload and edit the tunnel, remove it after a confirmation dialog, or
 * select it. Selecting initializes the double-M-series list for the selected company and project
 * and the tunnel's two level ids, then navigates there. Items sort by name without regard to case.
 * The tunnel collection and the main and settings view models come from the kernel.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.App.ViewModels.Companies;
using BRADENO.App.ViewModels.DoubleMSeries;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.App.ViewModels.Projects;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using Ninject;

namespace BRADENO.App.ViewModels.VertTunnel;

public class VertTunnelViewModel : ViewModelBase<BusinessObjects.VertTunnel>, ILannelioObject, IComparable, ISelectable, IDisposable {
    private IMessenger _messenger;
    public VertTunnelViewModel(IMessenger messenger) {
        _messenger = messenger;
    }

    public void Dispose() {
        // Unregisters this instance from the injected messenger.
        _messenger.UnregisterAll(this);
    }

    public override string ToString() {
        return $"VertTunnelViewModel {GlobalId}";
    }
    public MainViewModel MainViewModel => NinjectKernel.GetStandardKernel().Get<MainViewModel>();
    public SettingsViewModel SettingsViewModel => NinjectKernel.GetStandardKernel().Get<SettingsViewModel>();
    /// <summary>
    /// A public field filled from the kernel when the view model is constructed, not on each
    /// access.
    /// </summary>
    public ObservableVertTunnelCollection GlobalVertTunnelCollection = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>();

    public int CompareTo(object? obj) {
        if (obj is not VertTunnelViewModel vertTunnel) {
            throw new ArgumentException("Object is not CompanyViewModel");
        }

        // Ordinal comparison that ignores case: "abc" against "ABD" is negative, and "abc" against
        // "ABC" is zero.
        return string.Compare(Name, vertTunnel.Name, StringComparison.OrdinalIgnoreCase);
    }

    private RelayCommand? _editVertTunnel;
    public RelayCommand CommandEditVertTunnel => _editVertTunnel ?? (_editVertTunnel = new RelayCommand(ExecuteCommandEditVertTunnel, CanExecuteCommandEditVertTunnel));

    private void ExecuteCommandEditVertTunnel() {
        // Reloads a fresh copy from storage first, so the edit page starts from stored values
        // rather than unsaved changes.
        GlobalVertTunnelCollection.Load(GlobalId, this);
        var vm = new EditVertTunnelViewModel(this);
        IsSelected = true;
        MainViewModel.NavigateTo(vm);
    }

    private bool CanExecuteCommandEditVertTunnel() {
        if (Error) {
            return false;
        }
        return true;
    }

    private RelayCommand? _selectVertTunnel;
    public RelayCommand CommandSelectVertTunnel => _selectVertTunnel ?? (_selectVertTunnel = new RelayCommand(ExecuteCommandSelectVertTunnel, CanExecuteCommandSelectVertTunnel));

    private void ExecuteCommandSelectVertTunnel() {
        GlobalVertTunnelCollection.SelectedItem = this;
        NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem = this;

        // Requires selected items in both the company and the project collections, because their
        // ids identify the series to load.
        var companyGuid = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>().SelectedItem.GlobalId;
        var projectGuid = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem.GlobalId;
        Guid mLevel1Guid = MLevel1GlobalId;
        Guid mLevel2Guid = MLevel2GlobalId;

        var vm = NinjectKernel.GetStandardKernel().Get<DoubleMSeriesListViewModel>();
        vm.GlobalDoubleMSeriesCollection = NinjectKernel.GetStandardKernel().Get<ObservableDoubleMSeriesCollection>();
        // On failure the item shows an error and the view stays put, and the list page is opened
        // only after a successful initialization.
        if (!vm.GlobalDoubleMSeriesCollection.Initialize(companyGuid, projectGuid, mLevel1Guid, mLevel2Guid)) {
            Error = true;
            ErrorMessage = "Can't read items!";
        } else {
            MainViewModel.NavigateTo(vm);
        }
    }

    private bool CanExecuteCommandSelectVertTunnel() {
        return true;
    }

    private RelayCommand? _removeVertTunnel;
    public RelayCommand CommandRemoveVertTunnel => _removeVertTunnel ?? (_removeVertTunnel = new RelayCommand(ExecuteCommandRemoveVertTunnel, CanExecuteCommandRemoveVertTunnel));

    private async void ExecuteCommandRemoveVertTunnel() {
        var result = await NinjectKernel.GetStandardKernel().Get<IMessageBox>().ShowDialogAsync(string.Format(UserNotifications.VertTunnelLoeschen, Name), NotificationType.Error, DialogType.YesNo);
        // Anything but an affirmative answer cancels without touching the data.
        if (result != MessageDialogResult.Affirmative) return;

        GlobalVertTunnelCollection.Remove(this);
        // Selects the first item still in the collection after the removal has been requested.
        if (GlobalVertTunnelCollection.Any()) {
            GlobalVertTunnelCollection.SelectedItem = GlobalVertTunnelCollection.First();
        }
    }

    private bool CanExecuteCommandRemoveVertTunnel() {
        if (Error) {
            return false;
        }
        return true;
    }

    /**
     * *********************************************************************************************
     * Property forwarding
     * *********************************************************************************************
     */
    public Guid MLevel1GlobalId {
        // Setting a level id has no equality check, so every assignment marks the tunnel edited
        // and raises a change.
        get => BusinessObject.MLevel1GlobalId;
        set {
            BusinessObject.MLevel1GlobalId = value;
            Edited = true;
            OnPropertyChanged(nameof(MLevel1GlobalId));
        }
    }

    public Guid MLevel2GlobalId {
        get => BusinessObject.MLevel2GlobalId;
        set {
            BusinessObject.MLevel2GlobalId = value;
            Edited = true;
            OnPropertyChanged(nameof(MLevel2GlobalId));
        }
    }

    public double Diameter {
        get => BusinessObject.Diameter;
        set {
            // Changes below 0.001 are ignored: 2.0 to 2.0005 is dropped, while 2.0 to 2.002 is
            // stored and marks the tunnel edited.
            if (Math.Abs(BusinessObject.Diameter - value) < 0.001) return;
            BusinessObject.Diameter = value;
            Edited = true;
            OnPropertyChanged(nameof(Diameter));
        }
    }

    public string? OpcUaEndpoint {
        get => BusinessObject.OpcUaEndpoint;
        set {
            if (BusinessObject.OpcUaEndpoint == value) {
                return;
            }
            // The null-forgiving operator only silences the compiler; a null value is stored as
            // given.
            BusinessObject.OpcUaEndpoint = value!;
            Edited = true;
            OnPropertyChanged(nameof(OpcUaEndpoint));
        }
    }

    public DateTime LastExportedMSeriesDate {
        get => BusinessObject.LastExportedMSeriesDate;
        set {
            if (BusinessObject.LastExportedMSeriesDate == value) {
                return;
            }

            BusinessObject.LastExportedMSeriesDate = value;
            Edited = true;
            OnPropertyChanged(nameof(LastExportedMSeriesDate));
        }
    }
}
