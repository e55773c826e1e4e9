/*
 * Wraps one Company business object for display and editing, and carries its commands for syncing
 * with the remote service, editing, opening its projects and removal. The three credential
 * properties write straight through to the business object and flag it as edited. Before each
 * call, the sync commands pass those credentials and GlobalId to the sync service's Init. Progress
 * is reported only as ProgressInformationMessage objects sent over the messenger. Navigation goes
 * through the MainViewModel resolved from the Ninject kernel.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.Projects;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using Ninject;

namespace BRADENO.App.ViewModels.Companies;
public class CompanyViewModel : ViewModelBase<Company>, ILannelioObject, IComparable, ISelectable, IDisposable
{
    private readonly IMessenger? _messenger;
    private readonly IMessageBox? _messageBox;
    private readonly ObservableCompanyCollection? _globalCompanyCollection;
    private readonly ObservableProjectCollection? _globalProjectCollection;
    private readonly ILannolixSyncService? _lannolixSyncService;

    public override string ToString() => $"CompanyViewModel {GlobalId}";

    /// <summary>
    /// Leaves every service field null, so only members that don't touch those fields are usable.
    /// The design-time subclasses build on this constructor.
    /// </summary>
    public CompanyViewModel()
    {
    }

    public CompanyViewModel(
        IMessenger messenger, 
        IMessageBox messageBox,
        ObservableCompanyCollection globalCompanyCollection, 
        ObservableProjectCollection globalProjectCollection,
        ILannolixSyncService lannolixSyncService)
    {
        _messenger = messenger;
        _messageBox = messageBox;
        _globalCompanyCollection = globalCompanyCollection;
        _globalProjectCollection = globalProjectCollection;

        _lannolixSyncService = lannolixSyncService;
    }

    #region Commands

    // CommandSync
    private RelayCommand _sync;
    public RelayCommand CommandSync => _sync ??= new RelayCommand(ExecuteCommandSync, CanExecuteCommandSync);
    /// <summary>
    /// Projects are synced and awaited first. The data sync then starts through its command, and
    /// its own async void body is not awaited here.
    /// </summary>
    private async void ExecuteCommandSync()
    {
        if (CommandSyncProjects.CanExecute(null))
        {
            await SyncProjectsAsync();
        }
        if (CommandSyncData.CanExecute(null))
        {
            CommandSyncData.Execute(null);
        }
    }
    /// <summary>
    /// Stricter than the two sub-commands: besides the three credentials, the SyncEnabled setting
    /// must be on. A company with complete credentials still can't sync while syncing is switched
    /// off.
    /// </summary>
    private bool CanExecuteCommandSync()
    {
        var settingsViewModel = NinjectKernel.GetStandardKernel().Get<SettingsViewModel>();
        if (!settingsViewModel.SyncEnabled)
        {
            return false;
        }
        if (string.IsNullOrEmpty(LannolixHostAddress))
        {
            return false;
        }
        if (string.IsNullOrEmpty(LannolixPassword))
        {
            return false;
        }
        if (string.IsNullOrEmpty(LannolixUserId))
        {
            return false;
        }
        return true;
    }


    // CommandSyncProjects
    private RelayCommand _syncProjects;
    public RelayCommand CommandSyncProjects => _syncProjects ??= new RelayCommand(ExecuteCommandSyncProjects, CanExecuteCommandSyncProjects);
    private async void ExecuteCommandSyncProjects()
    {
        await SyncProjectsAsync();
    }

    /// <summary>
    /// Sends Show before the service call and then Ok or Failed depending on the result type. Every
    /// message carries the same text, so the progress entry keeps one label throughout.
    /// </summary>
    private async Task SyncProjectsAsync()
    {
        _messenger.Send(new ProgressInformationMessage 
        { 
            ProgressBarState = ProgressBarStates.Show, 
            ProgressMessage = AppResources.SyncingProjects
        });

        // Init runs before every sync call so the service receives this company's current
        // credentials and GlobalId.
        _lannolixSyncService.Init(LannolixHostAddress, LannolixPassword, LannolixUserId, GlobalId);
        var syncResult  = await _lannolixSyncService.SyncProjectsAsync(CancellationToken.None);

        // Any result other than Success or ServerSideException is shown as Failed as well.
        switch (syncResult.ResultType)
        {
            case ResultTypes.Success:
                _messenger.Send(new ProgressInformationMessage
                {
                    ProgressBarState = ProgressBarStates.Ok,
                    ProgressMessage = AppResources.SyncingProjects
                });
                break;
            case ResultTypes.ServerSideException:
                _messenger.Send(new ProgressInformationMessage
                {
                    ProgressBarState = ProgressBarStates.Failed,
                    ProgressMessage = AppResources.SyncingProjects
                });
                break;
            default:
                _messenger.Send(new ProgressInformationMessage
                {
                    ProgressBarState = ProgressBarStates.Failed,
                    ProgressMessage = AppResources.SyncingProjects
                });
                break;
        }
    }

    private bool CanExecuteCommandSyncProjects()
    {
        if (string.IsNullOrEmpty(LannolixHostAddress))
        {
            return false;
        }
        if (string.IsNullOrEmpty(LannolixPassword))
        {
            return false;
        }
        if (string.IsNullOrEmpty(LannolixUserId))
        {
            return false;
        }
        return true;
    }


    // CommandSyncData
    private RelayCommand _syncData;
    public RelayCommand CommandSyncData => _syncData ??= new RelayCommand(ExecuteCommandSyncData, CanExecuteCommandSyncData);
    /// <summary>
    /// Sends Ok as soon as the awaited call returns. Its result isn't inspected, so only an
    /// exception prevents the Ok message from being sent.
    /// </summary>
    private async void ExecuteCommandSyncData()
    {
        _messenger.Send(new ProgressInformationMessage
        {
            ProgressBarState = ProgressBarStates.Show,
            ProgressMessage = "Syncing data"
        });

        _lannolixSyncService.Init(LannolixHostAddress, LannolixPassword, LannolixUserId, GlobalId);
        await _lannolixSyncService.SyncInclinometerDataAsync(CancellationToken.None);

        _messenger.Send(new ProgressInformationMessage
        {
            ProgressBarState = ProgressBarStates.Ok,
            ProgressMessage = "Syncing data"
        });
    }

    /// <summary>
    /// Needs only the three credentials, not SyncEnabled, so this command can run even when the
    /// combined sync command is disabled.
    /// </summary>
    private bool CanExecuteCommandSyncData()
    {
        if (string.IsNullOrEmpty(LannolixHostAddress))
        {
            return false;
        }
        if (string.IsNullOrEmpty(LannolixPassword))
        {
            return false;
        }
        if (string.IsNullOrEmpty(LannolixUserId))
        {
            return false;
        }
        return true;
    }


    // CommandEditCompany
    private RelayCommand _editCompany;
    public RelayCommand CommandEditCompany => _editCompany ??= new RelayCommand(ExecuteCommandEditCompany, CanExecuteCommandEditCompany);
    /// <summary>
    /// Passes this instance and its GlobalId to the global collection's Load before handing it to
    /// the editor. The edit page therefore works on this same view model rather than a new one.
    /// </summary>
    private void ExecuteCommandEditCompany()
    {
        _globalCompanyCollection.Load(GlobalId, this);

        var editCompanyViewModel = NinjectKernel.GetStandardKernel().Get<EditCompanyViewModel>();
        editCompanyViewModel.CompanyViewModel = this;
        IsSelected = true;

        var mainVm = NinjectKernel.GetStandardKernel().Get<MainViewModel>();
        mainVm.NavigateTo(editCompanyViewModel);
    }
    /// <summary>
    /// Disabled while Error is set; the project selection sets Error when the project collection
    /// can't be initialized.
    /// </summary>
    private bool CanExecuteCommandEditCompany()
    {
        if (Error)
        {
            return false;
        }
        return true;
    }

    // CommandSelectProjects
    private RelayCommand _selectProjects;
    public RelayCommand CommandSelectProjects => _selectProjects ??= new RelayCommand(ExecuteCommandSelectProjects, CanExecuteCommandSelectProjects);
    /// <summary>
    /// Selects this company in the global collection first, then initializes the project collection
    /// with GlobalId and Name. Navigation only happens when that initialization reports success.
    /// </summary>
    private void ExecuteCommandSelectProjects()
    {
        _globalCompanyCollection.SelectedItem = this;

        if (_globalProjectCollection.Initialize(GlobalId, Name))
        {
            var projectListViewModel = NinjectKernel.GetStandardKernel().Get<ProjectListViewModel>();
            var mainVm = NinjectKernel.GetStandardKernel().Get<MainViewModel>();
            mainVm.NavigateTo(projectListViewModel);
        }
        else
        {
            // Setting Error here makes the CanExecute of the edit and remove commands return
            // false.
            Error = true;
            ErrorMessage = "Can't read items!";
        }
    }
    private bool CanExecuteCommandSelectProjects()
    {
        return true;
    }


    // CommandRemoveCompany
    private RelayCommand _removeCompany;
    public RelayCommand CommandRemoveCompany => _removeCompany ??= new RelayCommand(ExecuteCommandRemoveCompany, CanExecuteCommandRemoveCompany);
    /// <summary>
    /// Removal needs an Affirmative answer to the OkCancel dialog. Afterwards the first remaining
    /// company becomes selected; if the collection is empty, the selection is left untouched.
    /// </summary>
    private async void ExecuteCommandRemoveCompany()
    {
        string message = string.Format(UserNotifications.CompanyLoeschen, Name);
        MessageDialogResult dialogResult = await _messageBox.ShowDialogAsync(message, NotificationType.Question, DialogType.OkCancel);
        if (dialogResult == MessageDialogResult.Affirmative)
        {
            _globalCompanyCollection.Remove(this);
            if (_globalCompanyCollection.Any())
            {
                _globalCompanyCollection.SelectedItem = _globalCompanyCollection.First();
            }
        }
    }
    private bool CanExecuteCommandRemoveCompany()
    {
        if (Error)
        {
            return false;
        }
        return true;
    }

    #endregion Commands

    /// <summary>
    /// Orders by Name, ordinal and case-insensitive: "alpha" against "Beta" compares 'A' with 'B'
    /// and gives a negative result. Anything other than a CompanyViewModel, including null, throws
    /// ArgumentException.
    /// </summary>
    public int CompareTo(object? obj)
    {
        if (obj is not CompanyViewModel companyViewModel)
        {
            throw new ArgumentException("Object is not CompanyViewModel");
        }
        return string.Compare(Name, companyViewModel.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Drops every messenger registration of this instance, so the messenger stops delivering
    /// messages to it.
    /// </summary>
    public void Dispose()
    {
        _messenger.UnregisterAll(this);
    }

    #region Public Properties

    /// <summary>
    /// Each credential setter skips an unchanged value, so Edited is set and PropertyChanged raised
    /// only on a real change. An empty value makes all three sync commands unavailable.
    /// </summary>
    public string LannolixHostAddress
    {
        get => BusinessObject.LannolixHostAddress;
        set
        {
            if (BusinessObject.LannolixHostAddress == value)
            {
                return;
            }
            BusinessObject.LannolixHostAddress = value;
            Edited = true;
            OnPropertyChanged(nameof(LannolixHostAddress));
        }
    }

    public string LannolixPassword
    {
        get => BusinessObject.LannolixPassword;
        set
        {
            if (BusinessObject.LannolixPassword == value)
            {
                return;
            }
            BusinessObject.LannolixPassword = value;
            Edited = true;
            OnPropertyChanged(nameof(LannolixPassword));
        }
    }

    public string LannolixUserId
    {
        get => BusinessObject.LannolixUserId;
        set
        {
            if (BusinessObject.LannolixUserId == value)
            {
                return;
            }
            BusinessObject.LannolixUserId = value;
            Edited = true;
            OnPropertyChanged(nameof(LannolixUserId));
        }
    }

    #endregion Public Properties
}
