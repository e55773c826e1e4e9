/*
 * Backs the page that edits one project by wrapping a ProjectViewModel and forwarding Name and
 * Description to it. Save runs only on an edited project: it rejects a name that another project
 * in the shared collection already uses, otherwise flags the project for sync, saves it through
 * the collection and sends a notification. Undo reloads the stored project into the same wrapped
 * view model. After a save, or when nothing was edited, the page asks the main view model to go
 * back.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using Ninject;

namespace BRADENO.App.ViewModels.Projects;

public class EditProjectViewModel: PageViewModelBase {
    public EditProjectViewModel(ProjectViewModel vm) {
        ProjectViewModel = vm;
    }
    /// <summary>
    /// Resolved from the kernel when the page is constructed, not injected through the constructor.
    /// </summary>
    private readonly IMessenger _messenger = NinjectKernel.GetStandardKernel().Get<IMessenger>();

    public ProjectViewModel ProjectViewModel { get; set; }

    /// <summary>
    /// Changing Name re-evaluates CommandSave, because CanExecuteCommandSave refuses an empty name.
    /// </summary>
    [Required]
    public string Name {
        get => ProjectViewModel.Name;
        set {
            if (ProjectViewModel.Name == value) return;

            ProjectViewModel.Name = value;
            OnPropertyChanged(nameof(Name));
            CommandSave.NotifyCanExecuteChanged();
        }
    }

    public string Description {
        get => ProjectViewModel.Description;
        set {
            if (ProjectViewModel.Description == value) return;

            ProjectViewModel.Description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    private RelayCommand? _save;

    public RelayCommand CommandSave => _save ?? (_save = new RelayCommand(ExecuteCommandSave, CanExecuteCommandSave));

    /// <summary>
    /// Starts true and is not changed in the code shown here, so its check in CanExecuteCommandSave
    /// passes.
    /// </summary>
    private bool _nameIsValid = true;

    /// <summary>
    /// Unedited projects skip the whole block and only navigate back, so nothing is saved or
    /// announced.
    /// </summary>
    private async void ExecuteCommandSave() {
        if (ProjectViewModel.Edited) {
            // Compares names exactly and case-sensitively, excluding this project by GlobalId.
            // "Alpha" clashes with another "Alpha", while "alpha" does not.
            if (ProjectViewModel.GlobalProjectCollection.ToList().Where(x => x.GlobalId != ProjectViewModel.GlobalId && x.Name == ProjectViewModel.Name).Count() > 0) {
                _messenger.Send(new UserNotificationMessage {
                    Type = NotificationType.Error,
                    Message = string.Format(UserNotifications.ItemNotSaved, ProjectViewModel.Name,
                        UserNotifications.NameAlreadyExists)
                });
                // Returns before navigating back, so the user stays on the page to change the
                // name.
                return;
            }

        // Set before SaveAsync so the stored object carries the sync flag.
        ProjectViewModel.SyncNeeded = true;
        await ProjectViewModel.GlobalProjectCollection.SaveAsync(this);
        _messenger.Send(new UserNotificationMessage {
            Type = NotificationType.Information,
            Message = string.Format(UserNotifications.ItemSaved, Name)
        });
        }

        NinjectKernel.GetStandardKernel().Get<MainViewModel>().CommandGoBack.Execute(null);
    }

    /// <summary>
    /// The project's own Error flag blocks saving even when the name is valid.
    /// </summary>
    private bool CanExecuteCommandSave() {
        if (ProjectViewModel.Error) {
            return false;
        }
        if (string.IsNullOrEmpty(Name)) {
            return false;
        }

        if(!_nameIsValid) {
            return false;
        }
        return true;
    }

    private RelayCommand? _undo;
    public RelayCommand CommandUndo => _undo ?? (_undo = new RelayCommand(ExecuteCommandUndo, CanExecuteCommandUndo));

    /// <summary>
    /// Load replaces BusinessObject on the existing view model and resets Error and ItemState.
    /// Edited is cleared explicitly as well.
    /// </summary>
    private void ExecuteCommandUndo() {
        ProjectViewModel.GlobalProjectCollection.Load(ProjectViewModel.BusinessObject.GlobalId, ProjectViewModel);
        ProjectViewModel.Edited = false;
        CommandSave.NotifyCanExecuteChanged();
        // The page's own Name and Description wrap the reloaded object: the view reads them again.
        OnPropertyChanged(string.Empty);
    }

    private bool CanExecuteCommandUndo() {
        return true;
    }
}
