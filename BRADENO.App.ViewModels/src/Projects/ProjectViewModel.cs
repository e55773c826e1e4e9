/*
 * A view model for one project that offers commands to edit or remove it, sync its data, or open
 * its measurement levels or vertical tunnels. Each command is created on first use and kept in a
 * field. Collaborators, including the shared project collection, come from the Ninject kernel each
 * time they are needed. Every navigating command sets this project as the selected item or marks
 * it selected, then hands a target view model to the main view model. Sync progress is published
 * through the messenger from the constructor, and Dispose unregisters this object from it.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using NLog;

namespace BRADENO.App.ViewModels.Projects
{
    public class ProjectViewModel : ViewModelBase<Project>, ILannelioObject, IComparable, ISelectable, IDisposable
    {
        #region fields

        /// <summary>
        /// Only the one-parameter constructor assigns this.
        /// </summary>
        readonly IMessenger _messenger;

        RelayCommand? _editProject;
        RelayCommand? _selectMLevels;
        RelayCommand? _removeProject;
        RelayCommand? _syncData;
        RelayCommand? _selectVertTunnels;

        /// <summary>
        /// These initializers run for both constructors, so each instance resolves them from the
        /// kernel when it is created.
        /// </summary>
        readonly MainViewModel _mainViewModel = NinjectKernel.GetStandardKernel().Get<MainViewModel>();
        readonly SettingsViewModel _settingsViewModel = NinjectKernel.GetStandardKernel().Get<SettingsViewModel>();
        #endregion

        #region public

        public ProjectViewModel()
        {
        }

        public ProjectViewModel(IMessenger messenger)
        {
            _messenger = messenger;
        }

        public void Dispose()
        {
            _messenger.UnregisterAll(this);
        }

        public override string ToString()
        {
            return $"ProjectViewModel {GlobalId}";
        }

        /// <summary>
        /// Sorts projects by Name using an ordinal, case-insensitive comparison, so "alpha" comes
        /// before "Beta". Any argument that is not a project view model throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is not ProjectViewModel viewModel)
                throw new ArgumentException("Object is not CompanyViewModel");

            return string.Compare(Name, viewModel.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Created on first access and reused, so bindings always get the same command instance.
        /// </summary>
        public RelayCommand CommandEditProject => _editProject ??= new RelayCommand(ExecuteCommandEditProject, CanExecuteCommandEditProject);

        void ExecuteCommandEditProject()
        {
            // Loads this project's data by GlobalId into this instance before the edit view model
            // wraps it.
            GlobalProjectCollection.Load(GlobalId, this);
            var viewModel = new EditProjectViewModel(this);
            IsSelected = true;
            _mainViewModel.NavigateTo(viewModel);
        }

        /// <summary>
        /// Returns false only when Error is exactly true.
        /// </summary>
        bool CanExecuteCommandEditProject()
        {
            if (Error == true)
                return false;

            return true;
        }

        public RelayCommand CommandSelectMLevels => _selectMLevels ??= new RelayCommand(ExecuteCommandSelectMLevels, CanExecuteCommandSelectMLevels);

        void ExecuteCommandSelectMLevels()
        {
            GlobalProjectCollection.SelectedItem = this;
            var viewModel = NinjectKernel.GetStandardKernel().Get<MLevelListViewModel>();

            // Initialize returns whether the levels could be read. On failure the view does not
            // change, and this project is flagged with an error, which also disables edit and
            // remove.
            if (viewModel.GlobalMLevelCollection.Initialize(BusinessObject.CompanyGlobalId, BusinessObject.GlobalId, Name))
            {
                _mainViewModel.NavigateTo(viewModel);
            }
            else
            {
                Error = true;
                ErrorMessage = "Can't read items!";
            }
        }

        bool CanExecuteCommandSelectMLevels()
        {
            return true;
        }

        public RelayCommand CommandRemoveProject => _removeProject ??= new RelayCommand(ExecuteCommandRemoveProject, CanExecuteCommandRemoveProject);

        /// <summary>
        /// The removal waits for the yes/no dialog, and only an Affirmative answer removes the
        /// project.
        /// </summary>
        async void ExecuteCommandRemoveProject()
        {
            if (await NinjectKernel.GetStandardKernel().Get<IMessageBox>().ShowDialogAsync(string.Format(UserNotifications.MessprojektLoeschen, Name), NotificationType.Information, DialogType.YesNo) ==
                MessageDialogResult.Affirmative)
            {
                GlobalProjectCollection.Remove(this);
                // After the removal the first remaining project becomes selected. An empty
                // collection leaves the selection as it is.
                if (GlobalProjectCollection.Any())
                {
                    GlobalProjectCollection.SelectedItem = GlobalProjectCollection.First();
                }
            }
        }

        bool CanExecuteCommandRemoveProject()
        {
            if (Error == true)
                return false;

            return true;
        }

        /// <summary>
        /// The collection is looked up in the kernel on every access and is not stored.
        /// </summary>
        public ObservableProjectCollection GlobalProjectCollection => NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>();

        public RelayCommand CommandSyncData => _syncData ??= new RelayCommand(ExecuteCommandSyncData, CanExecuteCommandSyncData);

        /// <summary>
        /// Requires both Windows and the license flag from settings, the same test that enables
        /// CommandSelectVertTunnels.
        /// </summary>
        public bool HKVerticalIsLicensed => OperatingSystem.IsWindows() && _settingsViewModel.HKVerticalIsLicensed;

        public RelayCommand CommandSelectVertTunnels => _selectVertTunnels ??= new RelayCommand(ExecuteCommandSelectVertTunnels, CanExecuteCommandSelectVertTunnels);

        void ExecuteCommandSelectVertTunnels()
        {
            GlobalProjectCollection.SelectedItem = this;

            // The tunnel collection is scoped to this project's GlobalId and Name, then given to
            // the list view model before navigation.
            var vertTunnelCollection = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>();
            vertTunnelCollection.Initialize(GlobalId, Name);
            var vertTunnelListViewModel = NinjectKernel.GetStandardKernel().Get<VertTunnelListViewModel>();
            vertTunnelListViewModel.GlobalVertTunnelCollection = vertTunnelCollection;
            _mainViewModel.NavigateTo(vertTunnelListViewModel);
        }

        bool CanExecuteCommandSelectVertTunnels()
        {
            if (OperatingSystem.IsWindows() && _settingsViewModel.HKVerticalIsLicensed)
                return true;

            return false;
        }

        /// <summary>
        /// Shows a progress indicator, reads the owning company to get its host address, password
        /// and user id for the sync service, then awaits the sync for this project. The result
        /// becomes an Ok or Failed progress message under the same text.
        /// </summary>
        async void ExecuteCommandSyncData()
        {
            _messenger.Send(new ProgressInformationMessage()
            {
                ProgressBarState = ProgressBarStates.Show, ProgressMessage = AppResources.SyncingData,
            });

            Company company = NinjectKernel.GetStandardKernel().Get<ICompanyDataService>().Get(BusinessObject.CompanyGlobalId);
            var service = NinjectKernel.GetStandardKernel().Get<ILannolixSyncService>();
            service.Init(company.LannolixHostAddress, company.LannolixPassword, company.LannolixUserId, BusinessObject.CompanyGlobalId);

            // The first argument is passed as its default value, and the second names this
            // project.
            Result result = await service.SyncInclinometerDataAsync(default, BusinessObject.GlobalId);
            switch (result.ResultType)
            {
                // A server-side exception is reported as Failed, the same way as the default
                // branch.
                case ResultTypes.ServerSideException:
                    _messenger.Send(new ProgressInformationMessage()
                    {
                        ProgressBarState = ProgressBarStates.Failed, ProgressMessage = AppResources.SyncingData,
                    }
                            );
                    break;
                case ResultTypes.Success:
                    _messenger.Send(new ProgressInformationMessage()
                    {
                        ProgressBarState = ProgressBarStates.Ok, ProgressMessage = AppResources.SyncingData,
                    }
                            );
                    break;
                // An exception on this side and any other result are reported as failed.
                case ResultTypes.AppSideGeneralException:
                default:
                    _messenger.Send(new ProgressInformationMessage()
                    {
                        ProgressBarState = ProgressBarStates.Failed, ProgressMessage = AppResources.SyncingData,
                    }
                            );
                    break;
            }
        }

        /// <summary>
        /// Sync is offered only when it is enabled in settings and the company has access data. The
        /// company is looked up again each time this check runs.
        /// </summary>
        bool CanExecuteCommandSyncData()
        {
            if (_settingsViewModel.SyncEnabled == false)
                return false;

            Company company = NinjectKernel.GetStandardKernel().Get<ICompanyDataService>().Get(BusinessObject.CompanyGlobalId);
            if (company.LannolixAccessDataIsEmpty)
                return false;

            return true;
        }

        #endregion
    }
}
