/*
 * Acts as the application shell's view model. It tracks the current page, chooses the back target
 * of each page and sets the header text shown above it. It also turns messenger messages about the
 * device and about long-running work into probe flags and a progress dialog. Init must run first:
 * it registers the message handlers and asks the settings view model to load its configuration and
 * driver. Each NavigateTo call then swaps the page and recomputes the back-command state and the
 * header. The first NavigateTo also tries to reopen the list page saved by
 * SaveLastVisitedViewAndIds on an earlier run. Most collaborators are resolved from the shared
 * Ninject kernel at the moment they are needed, so this class and the page view models share the
 * company, project, level and tunnel collections and their SelectedItem values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.App.ViewModels.Companies;
using BRADENO.App.ViewModels.DoubleMSeries;
using BRADENO.App.ViewModels.Measurement;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.App.ViewModels.Projects;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using NLog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using BRADENO.Resources;

namespace BRADENO.App.ViewModels
{
    /// <summary>
    /// Derives from ObservableRecipient, so property changes can be raised with OnPropertyChanged
    /// and also broadcast with SetProperty (see CurrentHeader).
    /// </summary>
    public class MainViewModel : ObservableRecipient
    {
        /// <summary>
        /// Injected messenger on which Init registers the device and progress handlers.
        /// </summary>
        private readonly IMessenger _messenger;
        /// <summary>
        /// Driver service used only by the T4 extend and retract commands.
        /// </summary>
        private readonly IDriverService _driverService;

        /// <summary>
        /// The page that was current before the latest NavigateTo. It is null only until the first
        /// navigation, and that null is what triggers the restore of the last visited view. Going
        /// back from settings returns to this page.
        /// </summary>
        private PageViewModelBase PreviousPage { get; set; }

        /// <summary>
        /// The current active page in the application.
        /// </summary>
        private PageViewModelBase _currentPage;
        /// <summary>
        /// Assigning this directly raises PropertyChanged and nothing else; the back command, its
        /// visibility and the header are refreshed only inside NavigateTo, so pages should be
        /// changed through NavigateTo.
        /// </summary>
        public PageViewModelBase CurrentPage
        {
            get => _currentPage;
            set
            {

                _currentPage = value;
                // Raised on every assignment, even when the same page is set again, because the
                // setter does not compare values.
                base.OnPropertyChanged(nameof(CurrentPage));
            }
        }

        private readonly Logger _logger = LogManager.GetLogger(nameof(MainViewModel));

        private readonly SettingsViewModel _settingsVm;

        /// <summary>
        /// Until the first navigation sets a real header, the header holds the text of the
        /// property's own name.
        /// </summary>
        private string _currentHeader = nameof(CurrentHeader);

        /// <summary>
        /// This constructor leaves the messenger, driver service and settings view model null, and
        /// Init, NavigateTo and the T4 commands dereference them.
        /// </summary>
        public MainViewModel()
        {
        }

        /// <summary>
        /// The settings view model is kept for the whole lifetime, both as the settings page itself
        /// and as the source of the saved navigation state and the sync and licence switches.
        /// </summary>
        public MainViewModel(SettingsViewModel settingsVm, IDriverService driverService,
            IMessenger messenger)
        {
            _messenger = messenger;
            _driverService = driverService;

            _settingsVm = settingsVm;
        }

        public void Init()
        {
            // Both handlers are registered before the configuration and driver are loaded, so any
            // device or progress message sent during that loading already reaches this view model.
            _messenger.Register<DeviceInfoMessage>(this, HandleDeviceInfoMessage);
            _messenger.Register<ProgressInformationMessage>(this, HandleProgressInformation);

            _settingsVm.LoadConfig();
            _settingsVm.LoadDriverAsync();

            _logger.Info("Initialized.");
        }

        /// <summary>
        /// Hands teardown to the ObservableRecipient deactivation hook; nothing else is released
        /// here.
        /// </summary>
        public void Cleanup()
        {
            OnDeactivated();
        }

        /// <summary>
        /// Copies the probe flags into this view model and into the measurement view model. A T4
        /// sensor state of WithElectricalContact means extended and Neutral means retracted; any other state leaves
        /// the retract flag as it was.
        /// </summary>
        private void HandleDeviceInfoMessage(object recipient, DeviceInfoMessage message)
        {
            var sb = new StringBuilder();
            sb.Append(message.Channels);
            IsExProbe = message.IsExProbe;
            ExModeActive = message.ExMode;
            IsT4Probe = message.IsT4Probe;
            // A probe that is not a T4 is always reported as not retracted, whatever the previous
            // value was.
            if(message.IsT4Probe)
            {
                switch (message.T4SensorsState)
                {
                    case BusinessObjects.Enums.T4SensorsStates.WithElectricalContact:
                        IsT4ProbeRetracted = false;
                        break;
                    case BusinessObjects.Enums.T4SensorsStates.Neutral:
                        IsT4ProbeRetracted = true;
                        break;
                }
            }
            else
            {
                IsT4ProbeRetracted = false;
            }

            // The measurement view model comes from the kernel rather than from a field. The
            // retract flag is copied after the switch above has updated it, so the measurement
            // page sees the same state as the shell.
            MeasurementViewModel vm = NinjectKernel.GetStandardKernel().Get<MeasurementViewModel>();
            vm.IsCal8Probe = message.IsKAL8Probe;
            vm.IsCal4Probe = message.IsKAL4Probe;
            vm.IsT4Probe = message.IsT4Probe;
            vm.IsT4ProbeRetracted = IsT4ProbeRetracted;
        }

        /// <summary>
        /// Runs as an async void handler, so the messenger does not wait for the dialog calls. One
        /// message can open or update the dialog, close it, and set the percentage, in that order.
        /// </summary>
        private async void HandleProgressInformation(object recipient, ProgressInformationMessage message)
        {
            var messageBox = NinjectKernel.GetStandardKernel().Get<IMessageBox>();

            // Show and Progress are handled alike and only when a text is present. Example: Show
            // with an empty message opens no dialog, but a positive Percent is still applied
            // below.
            switch (message.ProgressBarState)
            {
                case ProgressBarStates.Show:
                case ProgressBarStates.Progress:
                    if (!string.IsNullOrEmpty(message.ProgressMessage))
                    {
                        messageBox.SetOverlayVisible.Invoke(true);
                        // The dialog is awaited, so the percentage below is set only after this
                        // call completes.
                        await messageBox.ShowProgressDialogAsync(message.ProgressMessage, "", false);
                    }
                    break;
            }
            // Each final state closes the dialog and then hides the overlay. Hide closes with an
            // empty text; Ok, Failed, Timeout and Canceled pass their resource text and their own
            // number to the close call.
            switch (message.ProgressBarState)
            {
                case ProgressBarStates.Hide: await messageBox.CloseProgressDialogAsync(string.Empty, 1); messageBox.SetOverlayVisible.Invoke(false); break;
                case ProgressBarStates.Ok: await messageBox.CloseProgressDialogAsync(AppResources.Ok, 2); messageBox.SetOverlayVisible.Invoke(false); break;
                case ProgressBarStates.Failed: await messageBox.CloseProgressDialogAsync(AppResources.Failed, 4); messageBox.SetOverlayVisible.Invoke(false); break;
                case ProgressBarStates.Timeout: await messageBox.CloseProgressDialogAsync(AppResources.Timeout2, 4); messageBox.SetOverlayVisible.Invoke(false); break;
                case ProgressBarStates.Canceled: await messageBox.CloseProgressDialogAsync(AppResources.Canceled, 4); messageBox.SetOverlayVisible.Invoke(false); break;
            }
            // A zero or negative Percent leaves the progress value untouched, so messages that
            // only change the state do not reset the bar.
            if (message.Percent > 0)
            {
                messageBox.SetProgress(message.Percent);
            }
        }

        private RelayCommand<string> _navigateTo;
        /// <summary>
        /// Created on first access and then reused, so the CanExecute refresh sent from
        /// MeasurementActive reaches the same instance the view binds to.
        /// </summary>
        public RelayCommand<string> CommandNavigateTo => _navigateTo ??=
            new RelayCommand<string>(ExecuteCommandNavigateTo, CanExecuteCommandNavigateTo);


        /// <summary>
        /// Only "manual" and "onlinehelp" do anything. The other known names and any unknown name
        /// are logged and then ignored, and the current page does not change.
        /// </summary>
        private void ExecuteCommandNavigateTo(string pageName)
        {
            _logger.Info("Navigating to " + pageName);
            switch (pageName)
            {
                case "programSettings": break;
                case "info": break;
                // Opens the manual from the application folder with the shell's default handler; a
                // missing file or handler is only reported to the debugger, as for the online help.
                case "manual":
                    // The document path is built from the application's base directory, not from
                    // the working directory, so it resolves the same way however the program was
                    // started. UseShellExecute hands the file to the shell's default viewer.
                    try { Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Documentation\\LANNELIO.pdf")) { UseShellExecute = true }); }
                    catch (System.Exception other) { System.Diagnostics.Debug.WriteLine(other.Message); }
                    break;
                // Opens the help address in the default browser through the shell. Failures are
                // caught so the command never throws into the UI.
                case "onlinehelp":
                    string site = "https://onlinehelp.example/lannelio";
                    try { Process.Start(new ProcessStartInfo(site) { UseShellExecute = true }); }
                    catch (System.ComponentModel.Win32Exception noBrowser) { if (noBrowser.ErrorCode == -2147467259) System.Diagnostics.Debug.WriteLine(noBrowser.Message); }
                    catch (System.Exception other) { System.Diagnostics.Debug.WriteLine(other.Message); }
                    break;
                case "sync": break;
                default: break;
            }
        }

        /// <summary>
        /// While a measurement runs, navigation is disabled for every page name. Otherwise every
        /// name, listed or not, returns true.
        /// </summary>
        private bool CanExecuteCommandNavigateTo(string pageName)
        {
            if (MeasurementActive)
                return false;
            switch (pageName)
            {
                case "programSettings": return true;
                case "errorView": return true;
                case "info": return true;
                case "sync": return true;
                default: return true;
            }
        }

        /// <summary>
        /// Navigates to the settings page.
        /// </summary>
        public void NavigateToSettings()
        {
            _logger.Info($"Navigating to settings");
            // Opened again from itself, the settings page would become its own previous page and
            // going back (or saving) would never leave it.
            if (CurrentPage is SettingsViewModel)
                return;
            NavigateTo(_settingsVm);
        }

        /// <summary>
        /// Expects a selected project in the shared project collection. The tunnel collection is
        /// reloaded for that project before the list page is shown, and NavigateTo reloads it once
        /// more while setting the header.
        /// </summary>
        public void NavigateToVertTunnels()
        {
            var currentProject = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
            var vertTunnelCollection = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>();
            vertTunnelCollection.Initialize(currentProject.GlobalId, currentProject.Name);
            var vertTunnelListVm = NinjectKernel.GetStandardKernel().Get<VertTunnelListViewModel>();
            vertTunnelListVm.GlobalVertTunnelCollection = vertTunnelCollection;
            NavigateTo(vertTunnelListVm);
        }

        /// <summary>
        /// Navigates to the given page view model.
        /// </summary>
        /// <param name="pageViewModel">The page view model.</param>
        public void NavigateTo(PageViewModelBase pageViewModel)
        {
            // The type name is logged before the swap, so a navigation that throws later still
            // leaves a trace of where it was going.
            _logger.Info($"Navigating to {pageViewModel.GetType()}");
            PreviousPage = CurrentPage;
            CurrentPage = pageViewModel;

            // Restores the last visited view only on the very first navigation. Each branch calls
            // NavigateTo again; by then PreviousPage is no longer null, so the nested call does
            // not restore a second time. When the nested call returns, this call goes on with the
            // restored page as CurrentPage.
            if (PreviousPage == null)
            {
                var lastVisitedView = _settingsVm.LastVisitedView;
                var companyId = _settingsVm.LastVisitedCompanyGlobalId;
                var projectId = _settingsVm.LastVisitedProjectGlobalId;
                var mLevelId = _settingsVm.LastVisitedMLevelGlobalId;
                var vertTunnelId = _settingsVm.LastVisitedVertTunnelGlobalId;
                // Every branch rebuilds the chain of selections from the company down, because
                // each list page reads its parent's SelectedItem from the shared collections. If
                // any saved id is not found, the branch stops at that point, and selections
                // already set earlier in the branch stay set.
                try
                {
                // The saved view is compared by plain type name, the same form
                // SaveLastVisitedViewAndIds writes. A saved name that matches none of these five
                // list pages restores nothing, and the page passed in stays current.
                if (lastVisitedView == typeof(ProjectListViewModel).Name)
                {
                    var companyCollection = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>();
                    companyCollection.Initialize();
                    // First throws if the saved company id no longer matches any company (deleted,
                    // synced away or in another data folder); the catch below keeps the company list.
                    var foundCompany = companyCollection.First(x => x.GlobalId == companyId);
                    companyCollection.SelectedItem = foundCompany;
                    NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().Initialize(companyId, foundCompany.Name);
                    var projectListVm = NinjectKernel.GetStandardKernel().Get<ProjectListViewModel>();
                    NavigateTo(projectListVm);
                }
                if (lastVisitedView == typeof(MLevelListViewModel).Name)
                {
                    var companyCollection = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>();
                    companyCollection.Initialize();
                    var foundCompany = companyCollection.First(x => x.GlobalId == companyId);
                    companyCollection.SelectedItem = foundCompany;

                    var projectCollection = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>();
                    projectCollection.Initialize(companyId, foundCompany.Name);
                    // The project lookup uses the saved project id within the company just loaded;
                    // a project under another company is not found and ends the restore in the
                    // catch.
                    var foundProject = projectCollection.First(x => x.GlobalId == projectId);
                    projectCollection.SelectedItem = foundProject;
                    var mLevelListVm = NinjectKernel.GetStandardKernel().Get<MLevelListViewModel>();
                    mLevelListVm.GlobalMLevelCollection.Initialize(companyId, projectId, foundProject.Name);
                    NavigateTo(mLevelListVm);
                }
                if (lastVisitedView == typeof(MSeriesListViewModel).Name)
                {
                    var companyCollection = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>();
                    companyCollection.Initialize();
                    var foundCompany = companyCollection.First(x => x.GlobalId == companyId);
                    companyCollection.SelectedItem = foundCompany;

                    var projectCollection = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>();
                    projectCollection.Initialize(companyId, foundCompany.Name);
                    var foundProject = projectCollection.First(x => x.GlobalId == projectId);
                    projectCollection.SelectedItem = foundProject;

                    var mLevelCollection = NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>();
                    mLevelCollection.Initialize(companyId, projectId, foundProject.Name);
                    var foundMLevel = mLevelCollection.First(x => x.GlobalId == mLevelId);
                    mLevelCollection.SelectedItem = foundMLevel;
                    var mSeriesListViewModel = NinjectKernel.GetStandardKernel().Get<MSeriesListViewModel>();
                    mSeriesListViewModel.GlobalMSeriesCollection.Initialize(companyId, projectId, mLevelId, foundMLevel.Name);
                    NavigateTo(mSeriesListViewModel);
                }
                if (lastVisitedView == typeof(VertTunnelListViewModel).Name)
                {
                    var companyCollection = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>();
                    companyCollection.Initialize();
                    var foundCompany = companyCollection.First(x => x.GlobalId == companyId);
                    companyCollection.SelectedItem = foundCompany;

                    var projectCollection = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>();
                    projectCollection.Initialize(companyId, foundCompany.Name);
                    var foundProject = projectCollection.First(x => x.GlobalId == projectId);
                    projectCollection.SelectedItem = foundProject;

                    var vertTunnelCollection = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>();
                    // The tunnel collection is keyed only by the project, unlike the measuring
                    // level collection, which also takes the company.
                    vertTunnelCollection.Initialize(projectId, foundProject.Name);
                    var vertTunnelListVm = NinjectKernel.GetStandardKernel().Get<VertTunnelListViewModel>();
                    vertTunnelListVm.GlobalVertTunnelCollection = vertTunnelCollection;
                    NavigateTo(vertTunnelListVm);
                }
                if (lastVisitedView == typeof(DoubleMSeriesListViewModel).Name)
                {
                    var companyCollection = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>();
                    companyCollection.Initialize();
                    var foundCompany = companyCollection.First(x => x.GlobalId == companyId);
                    companyCollection.SelectedItem = foundCompany;

                    var projectCollection = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>();
                    projectCollection.Initialize(companyId, foundCompany.Name);
                    var foundProject = projectCollection.First(x => x.GlobalId == projectId);
                    projectCollection.SelectedItem = foundProject;

                    var vertTunnelCollection = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>();
                    vertTunnelCollection.Initialize(projectId, foundProject.Name);
                    var foundVertTunnel = vertTunnelCollection.First(x => x.GlobalId == vertTunnelId);
                    vertTunnelCollection.SelectedItem = foundVertTunnel;
                    // The double series list is not looked up by a saved id of its own. It is
                    // rebuilt from the two measuring level ids stored on the restored tunnel.
                    var mlevel1 = foundVertTunnel.MLevel1GlobalId;
                    var mlevel2 = foundVertTunnel.MLevel2GlobalId;
                    var doubleMSeriesListViewModel = NinjectKernel.GetStandardKernel().Get<DoubleMSeriesListViewModel>();
                    doubleMSeriesListViewModel.GlobalDoubleMSeriesCollection = NinjectKernel.GetStandardKernel().Get<ObservableDoubleMSeriesCollection>();
                    doubleMSeriesListViewModel.GlobalDoubleMSeriesCollection.Initialize(companyId, projectId, mlevel1, mlevel2);
                    NavigateTo(doubleMSeriesListViewModel);
                }
                }
                catch (InvalidOperationException ex)
                {
                    // Only a failed lookup is caught here. The page passed in stays current, and
                    // the warning names the view that could not be reopened.
                    _logger.Warn(ex, $"{lastVisitedView} of the last start can't be restored.");
                }
            }

            // Both refreshes run after any restore, so the back button reflects the final page.
            // The company list is the only page with no back target.
            CommandGoBack.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(GoBackVisibility));

            #region set current header

            // Headers are chosen by the runtime type of the final CurrentPage. List pages also
            // save themselves as the last visited view here, while edit, measurement and readout
            // pages never do, so a restart returns to the last list page shown.
            if (CurrentPage is SettingsViewModel)
                CurrentHeader = AppResources.Settings;
            else if (CurrentPage is VertTunnelListViewModel vertTunnelListVm)
            {
                // Reloads the tunnel collection from the selected project each time this page is
                // shown, so the header and list match the current project. A null project
                // selection would throw here.
                var currentProject = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
                var vertTunnelCollection = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>();
                vertTunnelCollection.Initialize(currentProject.GlobalId, currentProject.Name);
                vertTunnelListVm.GlobalVertTunnelCollection = vertTunnelCollection;
                SaveLastVisitedViewAndIds(CurrentPage);
                CurrentHeader = $"{vertTunnelCollection.ProjectName} | {AppResources.VerticalTunnels}";
            }
            else if (CurrentPage is EditVertTunnelViewModel)
            {
                CurrentHeader = AppResources.EditVerticalTunnel;
            }
            else if (CurrentPage is DoubleMSeriesListViewModel doubleMSeriesListViewModel)
            {
                SaveLastVisitedViewAndIds(CurrentPage);
                // The generic header is set first and then replaced when a tunnel is selected.
                // With no tunnel selected, the generic header stays.
                CurrentHeader = AppResources.MeasuringPoints;
                var currentVertTunnel = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem;
                if (currentVertTunnel != null)
                {
                    CurrentHeader = $"{currentVertTunnel.Name} | {AppResources.Measurements}";
                }
            }
            else if (CurrentPage is CreateDoubleMSeriesViewModel)
            {
                CurrentHeader = AppResources.EditDoubleMSeries;
            }
            else if (CurrentPage is EditDoubleMSeriesViewModel)
            {
                CurrentHeader = AppResources.Messwerttabelle;
            }
            else if (CurrentPage is CompanyListViewModel)
            {
                // The company list is reloaded on every visit, so companies added or removed
                // elsewhere show up when the user returns.
                NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>().Initialize();
                SaveLastVisitedViewAndIds(CurrentPage);
                CurrentHeader = AppResources.Companies;
            }
            else if (CurrentPage is EditCompanyViewModel)
            {
                CurrentHeader = AppResources.EditCompany;
            }
            else if (CurrentPage is ProjectListViewModel projectListVm)
            {
                SaveLastVisitedViewAndIds(CurrentPage);
                CurrentHeader = $"{projectListVm.GlobalProjectCollection.CompanyName} | {AppResources.Projects}";
            }
            else if (CurrentPage is EditProjectViewModel)
                CurrentHeader = AppResources.EditProject;
            else if (CurrentPage is MLevelListViewModel mLevelListVm)
            {
                SaveLastVisitedViewAndIds(CurrentPage);
                CurrentHeader = $"{mLevelListVm.GlobalMLevelCollection.ProjectName} | {AppResources.MeasuringPoints}";
            }
            else if (CurrentPage is EditMLevelViewModel)
                CurrentHeader = AppResources.EditMeasuringPoint;
            else if (CurrentPage is MSeriesListViewModel mSeriesListVm)
            {
                SaveLastVisitedViewAndIds(CurrentPage);
                // An empty series collection is reloaded from the selected company, project and
                // measuring level. This needs all three selections to be set, and a level that
                // really has no series is reloaded on every visit.
                if (mSeriesListVm.GlobalMSeriesCollection.Count == 0)
                {
                    var company = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>().SelectedItem;
                    var project = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
                    var mLevel = NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>().SelectedItem;
                    mSeriesListVm.GlobalMSeriesCollection.Initialize(company.GlobalId, project.GlobalId, mLevel.GlobalId, mLevel.Name);
                }
                CurrentHeader = $"{mSeriesListVm.GlobalMSeriesCollection.MLevelName} | {AppResources.Measurements}";
            }
            else if (CurrentPage is EditMSeriesViewModel)
                CurrentHeader = AppResources.EditMeasurement;
            else if (CurrentPage is MeasurementViewModel)
                CurrentHeader = (CurrentPage as MeasurementViewModel).CurrentMSeries.Name;
            else if (CurrentPage is ReadoutViewModel)
                CurrentHeader = Resources.TechnicalTerms.Readout;
            #endregion set current header
        }

        /// <summary>
        /// Reads the current selections from the shared collections and writes them, together with
        /// the page's type name, through the configuration service with a Get, change, Save
        /// sequence. The settings view model's own last visited values are not updated here.
        /// </summary>
        public void SaveLastVisitedViewAndIds(PageViewModelBase currentPage)
        {
            var viewName = currentPage.GetType().Name;
            var currentCompany = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>().SelectedItem;
            var currentProject = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
            var currentMLevel = NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>().SelectedItem;
            var currentVertTunnel = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem;
            var configurationRepository = NinjectKernel.GetStandardKernel().Get<IConfigurationDataService>();
            var configuration = configurationRepository.Get();
            configuration.LastVisitedView = viewName;
            // A missing selection is stored as Guid.Empty instead of throwing.
            configuration.LastVisitedCompanyGlobalId = currentCompany?.GlobalId ?? Guid.Empty;
            configuration.LastVisitedProjectGlobalId = currentProject?.GlobalId ?? Guid.Empty;
            configuration.LastVisitedMLevelGlobalId = currentMLevel?.GlobalId ?? Guid.Empty;
            configuration.LastVisitedVertTunnelGlobalId = currentVertTunnel?.GlobalId ?? Guid.Empty;
            configurationRepository.Save(configuration);
        }
        /// <summary>
        /// Set elsewhere when a measurement is started from the vertical tunnel flow. Going back
        /// from the measurement page reads it once and then clears it.
        /// </summary>
        public bool MeasuringWithHkVerticalWizard { get; set; }
        #region group up/down relay command

        private RelayCommand _goBack;
        public RelayCommand CommandGoBack =>
            _goBack ??= new RelayCommand(ExecuteCommandGoBack, CanExecuteCommandGoBack);

        /// <summary>
        /// Back moves up the data hierarchy rather than through a history. Only the settings page
        /// returns to PreviousPage. Each branch first settles the current page's pending state,
        /// such as undoing or reloading edits or running a sync, and then navigates.
        /// </summary>
        private async void ExecuteCommandGoBack()
        {
            if (CurrentPage is SettingsViewModel settingsVm)
            {
                // Edited settings that are not saved are discarded by reloading the configuration
                // and the driver before leaving the page.
                if (settingsVm.Edited)
                {
                    settingsVm.LoadConfig();
                    settingsVm.LoadDriverAsync();
                }

                // With no previous page, for example when settings was the first page shown, the
                // company list is used as the fallback target.
                if (PreviousPage != null)
                    NavigateTo(PreviousPage);
                else
                    NavigateTo(NinjectKernel.GetStandardKernel().Get<CompanyListViewModel>());
            }
            else if (CurrentPage is ProjectListViewModel projectListVm)
                NavigateTo(NinjectKernel.GetStandardKernel().Get<CompanyListViewModel>());
            else if (CurrentPage is EditCompanyViewModel editCompanyVm)
            {
                // Leaving an edited company runs its undo command, so unsaved changes are dropped
                // and never kept.
                if (editCompanyVm.CompanyViewModel.Edited)
                    editCompanyVm.CommandUndo.Execute(null);

                NavigateTo(NinjectKernel.GetStandardKernel().Get<CompanyListViewModel>());
            }
            else if (CurrentPage is MLevelListViewModel mLevelListVm)
            {
                NavigateTo(NinjectKernel.GetStandardKernel().Get<ProjectListViewModel>());
            }
            else if (CurrentPage is EditProjectViewModel editProjectVm)
            {
                if (editProjectVm.ProjectViewModel.Edited)
                    editProjectVm.CommandUndo.Execute(null);

                // A sync runs only when the edit marked it as needed and syncing is enabled in
                // settings. The flag is cleared even when the company's sync command cannot run,
                // so that request is dropped.
                if (editProjectVm.ProjectViewModel.SyncNeeded && _settingsVm.SyncEnabled)
                {
                    var companyVm = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>().SelectedItem;
                    if (companyVm != null && companyVm.CommandSync.CanExecute(null))
                        companyVm.CommandSync.Execute(null);
                    editProjectVm.ProjectViewModel.SyncNeeded = false;
                }

                NavigateTo(NinjectKernel.GetStandardKernel().Get<ProjectListViewModel>());
            }
            else if (CurrentPage is MSeriesListViewModel mSeriesListVm)
            {
                NavigateTo(NinjectKernel.GetStandardKernel().Get<MLevelListViewModel>());
            }
            else if (CurrentPage is EditMLevelViewModel editMLevelVm)
            {
                // Unsaved level edits are undone by reloading the item from the collection by its
                // GlobalId, not by an undo command.
                if (editMLevelVm.MLevelViewModel.Edited)
                    NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>().Load(editMLevelVm.MLevelViewModel.GlobalId, editMLevelVm.MLevelViewModel);

                if (editMLevelVm.MLevelViewModel.SyncNeeded && _settingsVm.SyncEnabled)
                {
                    var projectVm = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
                    if (projectVm != null && projectVm.CommandSyncData.CanExecute(null))
                        projectVm.CommandSyncData.Execute(null);
                    editMLevelVm.MLevelViewModel.SyncNeeded = false;
                }
                NavigateTo(NinjectKernel.GetStandardKernel().Get<MLevelListViewModel>());
            }
            else if (CurrentPage is EditMSeriesViewModel editMSeriesVm)
            {
                if (editMSeriesVm.MSeriesViewModel.Edited)
                    NinjectKernel.GetStandardKernel().Get<ObservableMSeriesCollection>().Load(editMSeriesVm.MSeriesViewModel.GlobalId, editMSeriesVm.MSeriesViewModel);

                if (editMSeriesVm.MSeriesViewModel.SyncNeeded && _settingsVm.SyncEnabled)
                {
                    var projectVm = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
                    if (projectVm != null && projectVm.CommandSyncData.CanExecute(null))
                        projectVm.CommandSyncData.Execute(null);

                    editMSeriesVm.MSeriesViewModel.SyncNeeded = false;
                }
                NavigateTo(NinjectKernel.GetStandardKernel().Get<MSeriesListViewModel>());
            }
            else if (CurrentPage is MeasurementViewModel)
            {
                // The measurement page is left only when the service confirms the cancel. A false
                // result keeps the user on the page with the measurement still marked active.
                var result = await NinjectKernel.GetStandardKernel().Get<IMeasurementService>().CancelMeasurementAsync();
                if (result)
                {
                    MeasurementActive = false;
                    if(_settingsVm.SyncEnabled)
                    {
                        var projectVm = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
                        if (projectVm != null && projectVm.CommandSyncData.CanExecute(null))
                            projectVm.CommandSyncData.Execute(null);
                    }

                    // Returns to the tunnel flow only when that licence is present and this
                    // measurement came from the wizard; otherwise it goes to the series list. The
                    // tunnel path needs a selected tunnel.
                    if (_settingsVm.HKVerticalIsLicensed && MeasuringWithHkVerticalWizard)
                    {
                        MeasuringWithHkVerticalWizard = false;
                        NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem.CommandSelectVertTunnel.Execute(null);
                    }
                    else
                    {
                        NavigateTo(NinjectKernel.GetStandardKernel().Get<MSeriesListViewModel>());
                    }
                }
            }
            else if (CurrentPage is VertTunnelListViewModel)
            {
                NavigateTo(NinjectKernel.GetStandardKernel().Get<ProjectListViewModel>());
            }
            else if (CurrentPage is EditVertTunnelViewModel vertTunnelVm)
            {
                if (vertTunnelVm.VertTunnelViewModel.Edited)
                    NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().Load(vertTunnelVm.VertTunnelViewModel.GlobalId, vertTunnelVm.VertTunnelViewModel);
                NavigateTo(NinjectKernel.GetStandardKernel().Get<VertTunnelListViewModel>());
            }
            else if (CurrentPage is DoubleMSeriesListViewModel)
            {
                // Mirrors NavigateToVertTunnels: the tunnel list is rebuilt from the selected
                // project before it is shown.
                var currentProject = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
                var vertTunnelCollection = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>();
                vertTunnelCollection.Initialize(currentProject.GlobalId, currentProject.Name);
                var vertTunnelListVm = NinjectKernel.GetStandardKernel().Get<VertTunnelListViewModel>();
                vertTunnelListVm.GlobalVertTunnelCollection = vertTunnelCollection;
                NavigateTo(vertTunnelListVm);
            }
            else if (CurrentPage is CreateDoubleMSeriesViewModel)
            {
                // Both double series pages go back to the list rebuilt from the selected company,
                // project and tunnel. Any of these selections being null throws here.
                var companyGlobalId = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>().SelectedItem.GlobalId;
                var projectGlobalId = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem.GlobalId;

                var currentVertTunnel = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem;
                var mlevel1GlobalId = currentVertTunnel.MLevel1GlobalId;
                var mlevel2GlobalId = currentVertTunnel.MLevel2GlobalId;

                var doubleMSeriesListViewModel = NinjectKernel.GetStandardKernel().Get<DoubleMSeriesListViewModel>();
                doubleMSeriesListViewModel.GlobalDoubleMSeriesCollection = NinjectKernel.GetStandardKernel().Get<ObservableDoubleMSeriesCollection>();
                doubleMSeriesListViewModel.GlobalDoubleMSeriesCollection.Initialize(companyGlobalId, projectGlobalId, mlevel1GlobalId, mlevel2GlobalId);
                NavigateTo(doubleMSeriesListViewModel);
            }
            else if (CurrentPage is EditDoubleMSeriesViewModel)
            {
                var companyGlobalId = NinjectKernel.GetStandardKernel().Get<ObservableCompanyCollection>().SelectedItem.GlobalId;
                var projectGlobalId = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem.GlobalId;

                var currentVertTunnel = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem;
                var mlevel1GlobalId = currentVertTunnel.MLevel1GlobalId;
                var mlevel2GlobalId = currentVertTunnel.MLevel2GlobalId;

                var doubleMSeriesListViewModel = NinjectKernel.GetStandardKernel().Get<DoubleMSeriesListViewModel>();
                doubleMSeriesListViewModel.GlobalDoubleMSeriesCollection = NinjectKernel.GetStandardKernel().Get<ObservableDoubleMSeriesCollection>();
                doubleMSeriesListViewModel.GlobalDoubleMSeriesCollection.Initialize(companyGlobalId, projectGlobalId, mlevel1GlobalId, mlevel2GlobalId);
                NavigateTo(doubleMSeriesListViewModel);
            }
            else if (CurrentPage is ReadoutViewModel readoutVm)
            {
                if (readoutVm.SyncNeeded && _settingsVm.SyncEnabled)
                {
                    var projectVm = NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>().SelectedItem;
                    if (projectVm != null && projectVm.CommandSyncData.CanExecute(null))
                        projectVm.CommandSyncData.Execute(null);
                    readoutVm.SyncNeeded = false;
                }
                // Readout goes back to the measuring level list after an optional sync, following
                // the same rule used for the level and series edits.
                NavigateTo(NinjectKernel.GetStandardKernel().Get<MLevelListViewModel>());
            }
        }

        /// <summary>
        /// Uses the same rule as GoBackVisibility, so the command state and the button's visibility
        /// always agree.
        /// </summary>
        public bool CanExecuteCommandGoBack()
        {
            if (CurrentPage is CompanyListViewModel)
                return false;
            return true;
        }
        public bool GoBackVisibility
        {
            get
            {
                if (CurrentPage is CompanyListViewModel)
                    return false;
                return true;
            }
        }
        #endregion group up/down relay command

        #region Hide/show commands for UI

        private bool _measurementActive;
        /// <summary>
        /// The value is compared first, so repeated assignments send no change notices. A real
        /// change also re-queries the navigate command, which is disabled while a measurement runs.
        /// </summary>
        public bool MeasurementActive
        {
            get => _measurementActive;
            set
            {
                if (_measurementActive == value)
                    return;
                _measurementActive = value;
                OnPropertyChanged(nameof(MeasurementActive));
                CommandNavigateTo.NotifyCanExecuteChanged();
            }
        }
        /// <summary>
        /// The equality check avoids change notices when each device message repeats the same probe
        /// state.
        /// </summary>
        public bool IsExProbe { get => _isExProbe;
            set {
                if (_isExProbe == value)
                    return;
                _isExProbe = value;
                OnPropertyChanged(nameof(IsExProbe));
            }
        }
        public bool ExModeActive
        {
            get => _exModeActive;
            set
            {
                if (_exModeActive == value)
                    return;
                _exModeActive = value;
                OnPropertyChanged(nameof(ExModeActive));
            }
        }

        private RelayCommand _switchAudioFeedbackCommand;
        /// <summary>
        /// Flips the switch stored on the settings view model, so any other binding to that setting
        /// sees the same value.
        /// </summary>
        public RelayCommand CommandSwitchAudioFeedback => _switchAudioFeedbackCommand ??= new(() => _settingsVm.AudioFeedbackEnabled = !_settingsVm.AudioFeedbackEnabled);
        private RelayCommand _switchValueWatchCommand;
        public RelayCommand CommandSwitchValueWatch => _switchValueWatchCommand ??= new(() => _settingsVm.ValueWatchEnabled = !_settingsVm.ValueWatchEnabled);
        private bool _exModeActive;
        private bool _isExProbe;

        #endregion Hide/show commands for UI
        public string AppName => "BRADENO - Pelrovex Inclinometer App";

        private RelayCommand _cancelMeasurementCommand;
        /// <summary>
        /// Unlike the back command, this one has no CanExecute and is always enabled.
        /// </summary>
        public RelayCommand CommandCancelMeasurement => _cancelMeasurementCommand ??= new RelayCommand(ExecuteCommandCancelMeasurement);

        /// <summary>
        /// The private setter uses SetProperty with broadcast enabled, so a real change also sends
        /// a PropertyChangedMessage carrying the old and new header.
        /// </summary>
        public string CurrentHeader { get => _currentHeader; private set => SetProperty(ref _currentHeader, value, true); }

        /// <summary>
        /// Cancels the measurement and then runs the back command only on success. With the
        /// measurement page current, that back command asks the service to cancel again and leaves
        /// only if that call also returns true.
        /// </summary>
        private async void ExecuteCommandCancelMeasurement()
        {
            var result = await NinjectKernel.GetStandardKernel().Get<IMeasurementService>().CancelMeasurementAsync();
            if (result)
                CommandGoBack.Execute(null);
        }

        private bool _isT4Probe;
        public bool IsT4Probe { get => _isT4Probe;
            set {
                if (_isT4Probe == value)
                    return;
                _isT4Probe = value;
                OnPropertyChanged(nameof(IsT4Probe));
            }
        }
        public bool IsT4ProbeRetracted { get => _isT4ProbeRetracted;
            set {
                if (_isT4ProbeRetracted == value)
                    return;
                _isT4ProbeRetracted = value;
                OnPropertyChanged(nameof(IsT4ProbeRetracted));
            }
        }
        /// <summary>
        /// Starts as retracted until the first device message says otherwise.
        /// </summary>
        private bool _isT4ProbeRetracted = true;
        private RelayCommand _retractT4;
        /// <summary>
        /// The retract and extend commands can run only while a measurement is active, and their
        /// CanExecute reads the backing field directly.
        /// </summary>
        public RelayCommand CommandRetractT4 => _retractT4 ??= new RelayCommand(() =>
        {
            _driverService.ResetT4Position();
        }, () => { return _measurementActive; });//enabled if measurent is running
        private RelayCommand _extendT4;
        /// <summary>
        /// Extending takes the nominal bore diameter from the measurement view model in the kernel
        /// at the moment of the call, so it uses whatever value that page holds then.
        /// </summary>
        public RelayCommand CommandExtendT4 => _extendT4 ??= new RelayCommand(() =>
        {
            var measurementVm = NinjectKernel.GetStandardKernel().Get<MeasurementViewModel>();
            var nominalBore = measurementVm.NominalBoreDiameter;
            _driverService.SetT4Position(nominalBore);
        }, () => { return _measurementActive; });//enabled if measurent is running
    }
}
