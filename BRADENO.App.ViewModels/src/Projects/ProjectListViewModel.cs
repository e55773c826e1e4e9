/*
 * Backs the page that lists the projects of the current company, held in the shared project
 * collection. Sync runs each project's own sync command, and is allowed only when the company is
 * configured for sync and sync is enabled in the settings. Add creates a new project for the
 * collection's company and opens the edit page for it.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.App.ViewModels.Companies;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;

namespace BRADENO.App.ViewModels.Projects;

public class ProjectListViewModel : PageViewModelBase {
    public ObservableProjectCollection GlobalProjectCollection { get; }
    private readonly SettingsViewModel _settingsViewModel;
    private readonly MainViewModel _mainViewModel;
    private readonly ICompanyDataService _companyDataService;
    public ProjectListViewModel(IMessenger messenger, ICompanyDataService companyDataService, ObservableProjectCollection projects, SettingsViewModel settingsViewModel, MainViewModel mainViewModel) {
        _settingsViewModel = settingsViewModel;
        _mainViewModel = mainViewModel;
        GlobalProjectCollection = projects;
        _companyDataService = companyDataService;
    }

    // The one list page shows the projects of whichever company was opened last, so the company's
    // sync configuration is read each time; a missing company counts as not configured.
    private bool _companyIsConfiguredForSync => _companyDataService.Get(GlobalProjectCollection.CompanyGlobalId)?.IsConfiguredForSync() ?? false;

    private RelayCommand? _sync;
    public RelayCommand CommandSync => _sync ?? (_sync = new RelayCommand(ExecuteCommandSync, CanExecuteCommandSync));

    /// <summary>
    /// Projects whose own sync command cannot execute are skipped silently.
    /// </summary>
    private void ExecuteCommandSync() {
        foreach (var projectViewModel in GlobalProjectCollection) {
            if (projectViewModel.CommandSyncData.CanExecute(null)) {
                projectViewModel.CommandSyncData.Execute(null);
            }
        }
    }

    /// <summary>
    /// Both the company configuration and the global setting must allow sync, and the company is
    /// looked up anew on each check.
    /// </summary>
    private bool CanExecuteCommandSync() {
        if (!_companyIsConfiguredForSync) {
            return false;
        }

        if (!_settingsViewModel.SyncEnabled) {
            return false;
        }

        return true;
    }

    private RelayCommand? _addProject;
    public RelayCommand CommandAddProject => _addProject ?? (_addProject = new RelayCommand(ExecuteCommandAddProject, CanExecuteCommandAddProject));

    /// <summary>
    /// The new project is not added to the collection here. It reaches storage only when the edit
    /// page saves it.
    /// </summary>
    private void ExecuteCommandAddProject() {
        var project = new Project(GlobalProjectCollection.CompanyGlobalId, GlobalProjectCollection.CompanyName, Guid.NewGuid());
        var vm = NinjectKernel.GetStandardKernel().Get<ProjectViewModel>();
        vm.BusinessObject = project;
        var editProjectViewModel = new EditProjectViewModel(vm);
        _mainViewModel.NavigateTo(editProjectViewModel);
    }

    private bool CanExecuteCommandAddProject() {
        return true;
    }

    /// <summary>
    /// Refreshes only CommandAddProject; CommandSync is left to its own notifications.
    /// </summary>
    public void NotifyCanExecuteChanged() {
        CommandAddProject.NotifyCanExecuteChanged();
    }
}
