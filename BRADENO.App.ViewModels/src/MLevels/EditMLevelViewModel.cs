/*
 * Wraps one MLevelViewModel for an edit page. Name, Description and Orientation read and write
 * straight through to the wrapped object and raise change notifications on this page. Save runs
 * only for an edited level: it rejects a name used by another level in the shared collection,
 * saves through that collection, reports through the messenger and then navigates back. Undo
 * reloads the wrapped object from the collection. OrientationEditable queries the series data
 * service on every read.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace BRADENO.App.ViewModels.MLevels
{
    public class EditMLevelViewModel : PageViewModelBase
    {
        private RelayCommand _save;
        private RelayCommand _undo;
        /// <summary>
        /// Resolved once when the page is built; every notification from save goes through this
        /// instance.
        /// </summary>
        private readonly IMessenger _messenger = NinjectKernel.GetStandardKernel().Get<IMessenger>();
        private bool _nameIsValid = true;

        public EditMLevelViewModel(MLevelViewModel vm)
        {
            MLevelViewModel = vm;
        }

        public MLevelViewModel MLevelViewModel { get; set; }

        [Required]
        public string Name
        {
            get => MLevelViewModel.Name;
            set
            {
                // Equal values return early, so no notification is raised and Save is not
                // re-evaluated.
                if (MLevelViewModel.Name == value) return;

                MLevelViewModel.Name = value;
                OnPropertyChanged(nameof(Name));

                // Save is disabled for a null or empty name, so its state must be recomputed on
                // every name change.
                CommandSave.NotifyCanExecuteChanged();
            }
        }

        public string Description
        {
            get => MLevelViewModel.Description;
            set
            {
                if (MLevelViewModel.Description == value) return;

                MLevelViewModel.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public int Orientation
        {
            get => MLevelViewModel.Orientation;
            set
            {
                if (MLevelViewModel.Orientation == value) return;

                MLevelViewModel.Orientation = value;
                OnPropertyChanged(nameof(Orientation));
            }
        }

        public bool OrientationEditable
        {
            get
            {
                // Resolved and queried on each read, so every binding refresh hits the data
                // service.
                var mSeriesDataService = NinjectKernel.GetStandardKernel().Get<IMSeriesDataService>();
                // Looks up the series stored under this level's company, project and own id; a
                // single series makes orientation read-only.
                var mSerieses = mSeriesDataService.Get(MLevelViewModel.BusinessObject.CompanyGlobalId,
                    MLevelViewModel.BusinessObject.ProjectGlobalId, MLevelViewModel.BusinessObject.GlobalId);

                if (mSerieses.Any())
                {
                    return false;
                }

                return true;
            }
        }

        public RelayCommand CommandSave => _save ?? (_save = new RelayCommand(ExecuteCommandSave, CanExecuteCommandSave));

        private bool CanExecuteCommandSave()
        {
            // A set error flag, or a null or empty name, keeps Save disabled.
            if (MLevelViewModel.Error) return false;

            if (string.IsNullOrEmpty(MLevelViewModel.Name))
            {
                return false;
            }

            if (!_nameIsValid)
            {
                return false;
            }

            return true;
        }

        public async void ExecuteCommandSave()
        {
            // An unedited level skips the duplicate check, the save and the success message, and
            // only navigates back.
            if (MLevelViewModel.Edited)
            {
                // Counts other levels, those with a different GlobalId, whose name matches exactly
                // with case-sensitive comparison. For example, renaming a level to "P1" while
                // another level is named "P1" gives a counter of 1: an information message is sent
                // and the page stays open. Renaming it to "p1" passes the check.
                int counter = MLevelViewModel.GlobalMLevelCollection.Where(x =>
                    x.GlobalId != MLevelViewModel.GlobalId && x.Name == MLevelViewModel.Name).ToList().Count;
                if (counter > 0)
                {
                    _messenger.Send(new UserNotificationMessage()
                    {
                        Type = NotificationType.Information, Message = string.Format(UserNotifications.ItemNotSaved,
                            MLevelViewModel.Name, UserNotifications.NameAlreadyExists)
                    });
                    return;
                }

                // Set before the save call, so the flag is already on the object when the
                // collection saves it.
                MLevelViewModel.SyncNeeded = true;
                await MLevelViewModel.GlobalMLevelCollection.SaveAsync(MLevelViewModel);

                _messenger.Send(new UserNotificationMessage()
                { Type = NotificationType.Success, Message = string.Format(UserNotifications.ItemSaved, Name) });
            }

            // Reached both after a save and for an unedited level, but not after a rejected
            // duplicate name.
            MLevelViewModel.MainViewModel.CommandGoBack.Execute(null);
        }

        public RelayCommand CommandUndo => _undo ?? (_undo = new RelayCommand(ExecuteCommandUndo, CanExecuteCommandUndo));

        private void ExecuteCommandUndo()
        {
            // Refills the same view model from storage by its id, discarding unsaved edits.
            MLevelViewModel.GlobalMLevelCollection.Load(MLevelViewModel.BusinessObject.GlobalId, MLevelViewModel);
            MLevelViewModel.Edited = false;
            // The reload can change the name and the error flag, and Save depends on both.
            CommandSave.NotifyCanExecuteChanged();
            // The page's own Name, Description and Orientation wrap the reloaded object: the view reads them again.
            OnPropertyChanged(string.Empty);
        }

        private bool CanExecuteCommandUndo()
        {
            return true;
        }
    }
}
