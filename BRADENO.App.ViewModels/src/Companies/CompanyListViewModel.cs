/*
 * Drives the company list page: one command opens an editor for a brand-new company, and another
 * passes a sync request to every company in the shared collection. The edit view model, the main
 * view model and the settings are resolved from the Ninject kernel each time they are used rather
 * than being stored.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using BRADENO.BusinessObjects;
using Ninject;

namespace BRADENO.App.ViewModels.Companies;

public class CompanyListViewModel : PageViewModelBase
{
    public CompanyListViewModel(ObservableCompanyCollection globalCompanyCollection)
    {
        GlobalCompanyCollection = globalCompanyCollection;
    }

    #region Commands

    private RelayCommand _addCompany;
    public RelayCommand CommandAddCompany => _addCompany ??= new RelayCommand(ExecuteCommandAddCompany, CanExecuteCommandAddCompany);
    /// <summary>
    /// The new company is only wrapped and opened in the editor here; this method does not add it
    /// to GlobalCompanyCollection.
    /// </summary>
    private void ExecuteCommandAddCompany()
    {
        // Create new business object 
        var company = new Company(Guid.NewGuid());

        // Create new ViewModel for company
        var companyViewModel = NinjectKernel.GetStandardKernel().Get<CompanyViewModel>();
        companyViewModel.BusinessObject = company;

        // Create new EditViewModel for company
        var editCompanyViewModel = NinjectKernel.GetStandardKernel().Get<EditCompanyViewModel>();
        editCompanyViewModel.CompanyViewModel = companyViewModel;

        // Navigate
        var mainVm = NinjectKernel.GetStandardKernel().Get<MainViewModel>();
        mainVm.NavigateTo(editCompanyViewModel);
    }
    private bool CanExecuteCommandAddCompany() => true;

    private RelayCommand _sync;
    public RelayCommand CommandSync => _sync ??= new RelayCommand(ExecuteCommandSync, CanExecuteCommandSync);
    private void ExecuteCommandSync()
    {
        // Each item's Execute runs an async void body that returns at its first await, so the
        // companies' syncs run interleaved rather than one after another. Items whose own
        // CanExecute is false are skipped.
        foreach (var item in GlobalCompanyCollection)
        {
            if (item.CommandSync.CanExecute(null))
            {
                item.CommandSync.Execute(null);
            }
        }
    }
    private bool CanExecuteCommandSync()
    {
        var settingsViewModel = SettingsViewModel;
        if (!settingsViewModel.SyncEnabled)
        {
            return false;
        }
        return true;
    }
    #endregion Commands

    /// <summary>
    /// Makes bound controls re-query both CanExecute methods. Nothing here watches SyncEnabled, so
    /// a change to that setting only takes effect in the UI once this is called.
    /// </summary>
    public void NotifyCanExecuteChanged()
    {
        CommandAddCompany.NotifyCanExecuteChanged();
        CommandSync.NotifyCanExecuteChanged();
    }

    public ObservableCompanyCollection GlobalCompanyCollection { get; }

    public SettingsViewModel SettingsViewModel => NinjectKernel.GetStandardKernel().Get<SettingsViewModel>();
}
