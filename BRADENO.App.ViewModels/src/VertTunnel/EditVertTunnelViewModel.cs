/*
 * View model for the vertical-tunnel edit page. It forwards Name, Description, Diameter and
 * OpcUaEndpoint to the wrapped VertTunnelViewModel and rejects bad input by throwing
 * DataValidationException from setters. After changes that affect saving, it re-evaluates
 * CommandSave. The two measurement-level pickers read and write MLevel1GlobalId and
 * MLevel2GlobalId, resolving them through an m-level collection that the constructor initializes
 * for the selected company and the tunnel's project. Saving creates any level that is still unset,
 * then saves the tunnel and navigates back; undo reloads the tunnel.
 */
using System.ComponentModel.DataAnnotations;
using Avalonia.Data;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using Ninject;
using RelayCommand = CommunityToolkit.Mvvm.Input.RelayCommand;

namespace BRADENO.App.ViewModels.VertTunnel;

public class EditVertTunnelViewModel : PageViewModelBase
{
    private readonly IMessenger _messenger;
    
    /// <summary>
    /// The company comes from the kernel's company collection, so a company must be selected before
    /// this page is built, otherwise SelectedItem.GlobalId throws a NullReferenceException.
    /// GlobalMLevelCollection is already set here, because property initializers run before the
    /// constructor body.
    /// </summary>
    public EditVertTunnelViewModel(VertTunnelViewModel vm)
    {
        _messenger = BusinessObjects.NinjectKernel.GetStandardKernel().Get<IMessenger>();
        
        VertTunnelViewModel = vm;
        var companyGlobalId = BusinessObjects.NinjectKernel.GetStandardKernel()
            .Get<Companies.ObservableCompanyCollection>().SelectedItem.GlobalId;
        GlobalMLevelCollection.Initialize(companyGlobalId, vm.BusinessObject.ProjectGlobalId, "");
    }
    
    public ObservableMLevelCollection GlobalMLevelCollection { get; } = BusinessObjects.NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>();

    public VertTunnelViewModel VertTunnelViewModel { get; private set; }

    public MLevelViewModel SelectedMLevelViewModel1
    {
        get
        {
            // GetItemFromCollection uses FirstOrDefault, so an unset Guid.Empty id, or an id not
            // in the collection, yields null and the picker shows nothing.
            var globalId = VertTunnelViewModel.MLevel1GlobalId;
            return GlobalMLevelCollection.GetItemFromCollection(globalId);
        }
        set
        {
            // The id is stored before the duplicate check, so a duplicate choice is kept and the
            // exception only marks the binding as invalid; CanExecuteCommandSave then blocks
            // saving. A null value throws a NullReferenceException here.
            VertTunnelViewModel.MLevel1GlobalId = value.GlobalId;
            CommandSave.NotifyCanExecuteChanged();
            // Both pickers are notified, so the other picker's duplicate state is refreshed too.
            OnPropertyChanged("SelectedMLevelViewModel1");
            OnPropertyChanged("SelectedMLevelViewModel2");
            if (SelectedMLevelViewModel2 != null &&
                SelectedMLevelViewModel2.GlobalId != Guid.Empty
                && SelectedMLevelViewModel2.GlobalId == value.GlobalId)
                throw new DataValidationException("No duplicate entries allowed");
        }
    }
    
    public MLevelViewModel SelectedMLevelViewModel2
    {
        get
        {
            var globalId = VertTunnelViewModel.MLevel2GlobalId;
            return GlobalMLevelCollection.GetItemFromCollection(globalId);
        }
        set
        {
            VertTunnelViewModel.MLevel2GlobalId = value.GlobalId;
            CommandSave.NotifyCanExecuteChanged();
            OnPropertyChanged("SelectedMLevelViewModel2");
            OnPropertyChanged("SelectedMLevelViewModel1");
            // Mirrors the check in SelectedMLevelViewModel1: the other level must be set to a
            // non-empty id that equals the new one.
            if (SelectedMLevelViewModel1 != null &&
                SelectedMLevelViewModel1.GlobalId != Guid.Empty
                && SelectedMLevelViewModel1.GlobalId == value.GlobalId)
                throw new DataValidationException("No duplicate entries allowed");
        }
    }

    [Required]
    public string Name
    {
        get => VertTunnelViewModel.Name; 
        set
        {
            // Returning on an unchanged value means clearing an already empty name does not throw
            // a second time.
            if (VertTunnelViewModel.Name == value) return;
            VertTunnelViewModel.Name = value;

            // The empty name is written to the model before the throw, so the model holds it;
            // CanExecuteCommandSave then refuses to save because of its IsNullOrEmpty check.
            if (string.IsNullOrEmpty(value))
            {
                CommandSave.NotifyCanExecuteChanged();
                throw new DataValidationException("Name ist erforderlich");
            }

            OnPropertyChanged("Name");

            CommandSave.NotifyCanExecuteChanged();
        }
    }

    public string Description
    {
        get => VertTunnelViewModel.Description;
        set
        {
            if (VertTunnelViewModel.Description == value) return;
            VertTunnelViewModel.Description = value;
            OnPropertyChanged("Description");
        }
    }

    public double Diameter
    {
        get => VertTunnelViewModel.Diameter;
        set
        {
            // Validation comes before the write, so 0 or -1.5 throws and the model keeps its
            // previous diameter.
            if(value <= 0)
                throw new DataValidationException(UserNotifications.ValGreaterZero);
            if (VertTunnelViewModel.Diameter == value) return;
            VertTunnelViewModel.Diameter = value;
            OnPropertyChanged("Diameter");
        }
    }

    public string OpcUaEndpoint
    {
        get => VertTunnelViewModel.OpcUaEndpoint;
        set
        {
            if (VertTunnelViewModel.OpcUaEndpoint == value) return;
            VertTunnelViewModel.OpcUaEndpoint = value;
            OnPropertyChanged(nameof(OpcUaEndpoint));
            CommandSave.NotifyCanExecuteChanged();
        }
    }
    
    private RelayCommand _save;
    /// <summary>
    /// Created once on first access; the CanExecute delegate is re-evaluated on each
    /// NotifyCanExecuteChanged call.
    /// </summary>
    public RelayCommand CommandSave =>
        _save ?? (_save = new RelayCommand(ExecuteCommandSave, CanExecuteCommandSave));

    /// <summary>
    /// Does real work only when the tunnel was edited; an unedited tunnel just navigates back.
    /// </summary>
    private async void ExecuteCommandSave()
    {
        if (VertTunnelViewModel.Edited)
        {
            // For an unset level, a new vertical MLevel is created in the collection's company and
            // project and named after the tunnel, for example "Shaft A - <Measurement text> 1".
            if (VertTunnelViewModel.MLevel1GlobalId == Guid.Empty)
            {
                var newMLevel = new BusinessObjects.MLevel(GlobalMLevelCollection.CompanyGlobalId, GlobalMLevelCollection.ProjectGlobalId, Guid.NewGuid())
                {
                    Orientation = SELDANOR.Drivers.Orientierung.Vertikal
                };
                
                var newMLevelVm = BusinessObjects.NinjectKernel.GetStandardKernel().Get<MLevelViewModel>();
                newMLevelVm.BusinessObject = newMLevel;
                newMLevelVm.Name = VertTunnelViewModel.Name + " - "+ AppResources.Measurement +" 1";
                
                // Only non-deleted levels count as a name clash.
                var sameNamedMLevel = newMLevelVm.GlobalMLevelCollection
                    .FirstOrDefault(x => x.BusinessObject.Deleted == false && x.Name == newMLevelVm.Name);
                
                if (sameNamedMLevel != null)
                {
                    _messenger.Send<UserNotificationMessage>(new()
                    {
                        Type = NotificationType.Error,
                        Message = UserNotifications.ItemAlreadyExists
                    });
                    
                    // Returning here skips saving the tunnel and navigating back. If level 1 was
                    // already created in this run, it stays saved and its id stays assigned.
                    return;
                }
                
                await GlobalMLevelCollection.SaveAsync(newMLevelVm);
                
                _messenger.Send<UserNotificationMessage>(new()
                {
                    Type = NotificationType.Success,
                    Message = string.Format(UserNotifications.ItemSaved, newMLevelVm.Name)
                });  

                // The id is assigned only after the level is saved, so the tunnel saved below
                // refers to a stored level.
                VertTunnelViewModel.MLevel1GlobalId = newMLevelVm.GlobalId;
            }
            
            if (VertTunnelViewModel.MLevel2GlobalId == Guid.Empty)
            {
                var newMLevel = new BusinessObjects.MLevel(GlobalMLevelCollection.CompanyGlobalId, GlobalMLevelCollection.ProjectGlobalId, Guid.NewGuid())
                {
                    Orientation = SELDANOR.Drivers.Orientierung.Vertikal
                };
                
                var newMLevelVm = BusinessObjects.NinjectKernel.GetStandardKernel().Get<MLevelViewModel>();
                newMLevelVm.BusinessObject = newMLevel;
                newMLevelVm.Name = VertTunnelViewModel.Name + " - "+ AppResources.Measurement +" 2";
                
                var sameNamedMLevel = newMLevelVm.GlobalMLevelCollection
                    .FirstOrDefault(x => x.BusinessObject.Deleted == false && x.Name == newMLevelVm.Name);
                
                if (sameNamedMLevel != null)
                {
                    _messenger.Send<UserNotificationMessage>(new()
                    {
                        Type = NotificationType.Error,
                        Message = UserNotifications.ItemAlreadyExists
                    });
                    
                    return;
                }
                
                await GlobalMLevelCollection.SaveAsync(newMLevelVm);
                
                _messenger.Send<UserNotificationMessage>(new()
                {
                    Type = NotificationType.Success,
                    Message = string.Format(UserNotifications.ItemSaved, newMLevelVm.Name)
                });  

                VertTunnelViewModel.MLevel2GlobalId = newMLevelVm.GlobalId;
            }
            
            // The tunnel is saved only after both level ids are set. Edited is cleared afterwards,
            // so a repeated Save only navigates back.
            await VertTunnelViewModel.GlobalVertTunnelCollection.SaveAsync(this);
            VertTunnelViewModel.Edited = false;
            
            _messenger.Send<UserNotificationMessage>(new()
            {
                Type = NotificationType.Success,
                Message = string.Format(UserNotifications.ItemSaved, Name)
            });  
            
            
        }
        // Runs after a save or when nothing was edited, but not after a name clash.
        VertTunnelViewModel.MainViewModel.CommandGoBack.Execute(null);
    }

    private bool CanExecuteCommandSave()
    {
        if (VertTunnelViewModel.Error)
            return false;

        if (string.IsNullOrEmpty(Name))
            return false;

        // Two unset pickers (both null) pass this check, so saving creates both levels. Only two
        // identical, resolved levels are refused.
        if (SelectedMLevelViewModel1 != null && 
            SelectedMLevelViewModel2 != null &&
            SelectedMLevelViewModel1.GlobalId == SelectedMLevelViewModel2.GlobalId)
            return false;
        
        return true;
    }

    private RelayCommand _undo; 
    public RelayCommand CommandUndo =>
        _undo ?? (_undo = new RelayCommand(ExecuteCommandUndo, CanExecuteCommandUndo));
    
    private void ExecuteCommandUndo()
    {
        // The collection reloads the stored state for this id into VertTunnelViewModel. Edited is
        // then cleared so the reverted tunnel counts as unchanged.
        VertTunnelViewModel.GlobalVertTunnelCollection.Load(VertTunnelViewModel.BusinessObject.GlobalId, VertTunnelViewModel);
        VertTunnelViewModel.Edited = false;
        CommandSave.NotifyCanExecuteChanged();
        // The page binds the forwarding properties of this view model, so all of them change.
        OnPropertyChanged(string.Empty);
    }
 
    private bool CanExecuteCommandUndo()
    {
        // Undo is always available.
        return true;
    }
}
