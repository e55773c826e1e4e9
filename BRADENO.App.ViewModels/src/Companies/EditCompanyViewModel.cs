using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using Ninject;
using NLog;

namespace BRADENO.App.ViewModels.Companies;

/// <summary>
/// Edit page for one company; changes go straight to the wrapped CompanyViewModel and are kept
/// until saved or undone.
/// </summary>
public class EditCompanyViewModel : PageViewModelBase
{
    private readonly Logger _logger = LogManager.GetLogger(nameof(EditCompanyViewModel));
    private readonly IMessenger _messenger = NinjectKernel.GetStandardKernel().Get<IMessenger>();

    public CompanyViewModel CompanyViewModel { get; set; }

    /// <summary>
    /// Access data handed to the program from outside (App.SetupAccountData).
    /// </summary>
    public string EncryptedAccessData { get; set; }

    private ObservableCompanyCollection GlobalCompanyCollection => NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>();

    [Required]
    public string Name
    {
        get => CompanyViewModel.Name;
        set
        {
            if (CompanyViewModel.Name == value) return;

            CompanyViewModel.Name = value;
            OnPropertyChanged(nameof(Name));
            CommandSave.NotifyCanExecuteChanged();
        }
    }

    public string Description
    {
        get => CompanyViewModel.Description;
        set
        {
            if (CompanyViewModel.Description == value) return;

            CompanyViewModel.Description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    private RelayCommand? _save;
    public RelayCommand CommandSave => _save ??= new RelayCommand(ExecuteCommandSave, CanExecuteCommandSave);

    /// <summary>
    /// Unedited companies skip saving and only go back. A name already used by another company
    /// blocks the save and keeps the page open.
    /// </summary>
    private async void ExecuteCommandSave()
    {
        if (CompanyViewModel.Edited)
        {
            if (GlobalCompanyCollection.Any(x => x.GlobalId != CompanyViewModel.GlobalId && x.Name == CompanyViewModel.Name))
            {
                _messenger.Send(new UserNotificationMessage
                {
                    Type = NotificationType.Error,
                    Message = string.Format(UserNotifications.ItemNotSaved, CompanyViewModel.Name, UserNotifications.NameAlreadyExists)
                });
                return;
            }

            await GlobalCompanyCollection.SaveAsync(this);
            _messenger.Send(new UserNotificationMessage
            {
                Type = NotificationType.Information,
                Message = string.Format(UserNotifications.ItemSaved, Name)
            });
        }

        NinjectKernel.GetStandardKernel().Get<MainViewModel>().CommandGoBack.Execute(null);
    }

    private bool CanExecuteCommandSave() => !CompanyViewModel.Error && !string.IsNullOrEmpty(Name);

    private RelayCommand? _undo;
    public RelayCommand CommandUndo => _undo ??= new RelayCommand(ExecuteCommandUndo);

    /// <summary>
    /// Reloads the stored company into the same view model, dropping unsaved edits.
    /// </summary>
    private void ExecuteCommandUndo()
    {
        GlobalCompanyCollection.Load(CompanyViewModel.GlobalId, CompanyViewModel);
        CompanyViewModel.Edited = false;
        CommandSave.NotifyCanExecuteChanged();
        // The page's own Name and Description wrap the reloaded object: the view reads them again.
        OnPropertyChanged(string.Empty);
    }

    private RelayCommand? _readEncryptedAccessData;
    public RelayCommand CommandReadEncryptedAccessData => _readEncryptedAccessData ??= new RelayCommand(ExecuteCommandReadEncryptedAccessData);

    /// <summary>
    /// The key and format of the encrypted access data are not part of this program, so the data
    /// is not read: the user is told so and the company's access data stay as they are.
    /// </summary>
    private void ExecuteCommandReadEncryptedAccessData()
    {
        if (string.IsNullOrEmpty(EncryptedAccessData)) return;

        _logger.Warn("Encrypted access data can't be read: their format is unknown.");
        _messenger.Send(new UserNotificationMessage
        {
            Type = NotificationType.Error,
            Message = AppResources.NotSupported
        });
    }
}
