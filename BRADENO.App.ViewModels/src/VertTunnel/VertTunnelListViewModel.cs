/*
 * Backs the page that lists vertical tunnels and offers a command that creates a new tunnel under
 * the project currently selected in the shared project collection, then opens its edit page.
 * Collaborators are resolved from the kernel when they are needed.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using BRADENO.App.ViewModels.DoubleMSeries;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.App.ViewModels.Projects;
using BRADENO.BusinessObjects;
using Ninject;

namespace BRADENO.App.ViewModels.VertTunnel;

public class VertTunnelListViewModel : PageViewModelBase {
    public SettingsViewModel SettingsViewModel => NinjectKernel.GetStandardKernel().Get<SettingsViewModel>();
    private RelayCommand? _addVertTunnel;
    public ObservableVertTunnelCollection GlobalVertTunnelCollection { get; set; }

    /// <summary>
    /// The argument is not stored, and GlobalVertTunnelCollection stays null until a caller assigns
    /// it.
    /// </summary>
    public VertTunnelListViewModel(ObservableVertTunnelCollection vertTunnels) {
    }

    public RelayCommand CommandAddVertTunnel =>
        _addVertTunnel ?? (_addVertTunnel = new RelayCommand(ExecuteCommandAddVertTunnel, CanExecuteCommandAddVertTunnel));

    private void ExecuteCommandAddVertTunnel() {
        // Requires a selected project in the kernel's project collection, because the new tunnel
        // is attached to that project's id.
        var projectGuid = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem.GlobalId;
        // The tunnel gets a fresh id and is stored only when its edit page saves it.
        var vertTunnelBusinessObject = new BusinessObjects.VertTunnel(Guid.NewGuid(), projectGuid);
        var vertTunnelViewModel = NinjectKernel.GetStandardKernel().Get<VertTunnelViewModel>();
        vertTunnelViewModel.BusinessObject = vertTunnelBusinessObject;
        var vm = new EditVertTunnelViewModel(vertTunnelViewModel);
        NinjectKernel.GetStandardKernel().Get<MainViewModel>().NavigateTo(vm);
    }

    private bool CanExecuteCommandAddVertTunnel() {
        return true;
    }

    public void NotifyCanExecuteChanged() {
        CommandAddVertTunnel.NotifyCanExecuteChanged();
    }
}
