/*
 * Keeps one CompanyViewModel per stored company, sorted by name, and rebuilds the whole list on
 * reset. Load is the one path from a stored Company to a view model: ResetCollection,
 * GetItemFromDataManager and the edit page's undo all use it, and each gets its own copy of the
 * stored object. While registered, CompanyMessages are routed to ReceiveDataManagerMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using Omu.ValueInjecter;

namespace BRADENO.App.ViewModels.Companies;

/// <summary>
/// Holds all companies, filled from the data service and kept sorted by name.
/// </summary>
public class ObservableCompanyCollection : SmartObservableCollection<CompanyViewModel, CompanyMessage>
{
    private readonly ICompanyDataService _dataService;
    private readonly INotificationService _notificationService;

    public ObservableCompanyCollection(IDispatcher dispatcher, INotificationService notificationService, ICompanyDataService companyDataService)
    {
        Dispatcher = dispatcher;
        _dataService = companyDataService;
        _notificationService = notificationService;
    }

    protected override void Register()
    {
        WeakReferenceMessenger.Default.Register<ObservableCompanyCollection, CompanyMessage>(this, ReceiveDataManagerMessage);
    }

    protected override void Unregister()
    {
        WeakReferenceMessenger.Default.Unregister<CompanyMessage>(this);
    }

    public override bool Initialize()
    {
        ResetCollection();
        return true;
    }

    protected sealed override void ResetCollection()
    {
        RaiseCollectionResetting();
        base.ResetCollection();

        // All view models are built before any is added, so an exception while reading from the
        // data service leaves the collection empty after the base reset instead of half filled.
        var list = new List<CompanyViewModel>();
        try
        {
            foreach (var company in _dataService.Get(false))
            {
                var vm = NinjectKernel.GetStandardKernel().Get<CompanyViewModel>();
                // Each company is read again by GlobalId through Load, so one that now reads as
                // null still yields a view model, flagged LoadFailed, instead of being skipped.
                Load(company.GlobalId, vm);
                list.Add(vm);
            }

            foreach (var vm in list)
            {
                AddItem(vm);
            }

            SortIt();

            RaiseCollectionResetted();
            SelectFirstItem();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Load Companies failed: {ex.Message}");
            _notificationService.Error(AppResources.LoadCompanyCollectionError);
            // The failure path also raises Resetted, pairing the Resetting sent at the start, but
            // selects no item.
            RaiseCollectionResetted();
        }
    }

    protected override void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != "Name") return;

        SelectedItemSave = SelectedItem;
        // An empty name neither stamps the typing time nor sorts; while SortRequested is already
        // set, a rename only updates TimeStampLastTyping.
        if (sender is CompanyViewModel vm && !string.IsNullOrEmpty(vm.Name))
        {
            TimeStampLastTyping = DateTime.Now;
            if (!SortRequested)
            {
                SortRequested = true;
                SortIt();
            }
        }
    }

    /// <summary>
    /// A company that can't be read leaves the view model flagged as failed instead of throwing.
    /// </summary>
    public void Load(Guid companyGlobalId, CompanyViewModel vm)
    {
        var company = _dataService.Get(companyGlobalId);
        if (company == null)
        {
            // On a miss the BusinessObject and Edited flag stay as they were; only the error
            // fields and the LoadFailed state are set.
            vm.Error = true;
            vm.ErrorMessage = UserNotifications.ErrorLoadingThisItem;
            vm.ItemState = ItemStates.LoadFailed;
            return;
        }

        vm.Error = false;
        vm.ItemState = ItemStates.Ok;
        // The data service hands out its cached instance, which the services share; the view model
        // edits its own copy, so unsaved edits stay out of the cache and Undo reloads stored values.
        vm.BusinessObject = (Company)new Company().InjectFrom(company);
        // A freshly loaded view model counts as unchanged, so saving it on the edit page only
        // navigates back.
        vm.Edited = false;
    }

    public async Task SaveAsync(EditCompanyViewModel vm)
    {
        // Edited is cleared only after the store completes; if SaveAsync throws, the flag stays
        // set and the edits remain in the view model.
        await _dataService.SaveAsync(vm.CompanyViewModel.BusinessObject);
        vm.CompanyViewModel.Edited = false;
    }

    public void Remove(CompanyViewModel item)
    {
        _dataService.RemoveAsync(item.GlobalId);
    }

    protected override CompanyViewModel GetItemFromDataManager(Guid globalId)
    {
        // For an unknown id this returns a view model flagged LoadFailed, not null.
        var vm = NinjectKernel.GetStandardKernel().Get<CompanyViewModel>();
        Load(globalId, vm);
        return vm;
    }
}
