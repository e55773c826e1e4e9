/*
 * End-to-end tests that drive the program's pages through their view models while a headless main
 * window shows them, and check the stored data after each restart. Start either loads the kernel
 * and opens the company list itself, or runs the App's own start, and then shows a fresh window
 * bound to the kernel's MainViewModel. Stop closes that window and unregisters the window and
 * kernel objects from the shared messenger, so a restart does not leave older objects receiving
 * messages. Opened and Until pump the UI dispatcher until a page or condition arrives.
 * Notifications, progress messages and message-box questions are collected for the asserts.
 */
using System.Xml.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BRADENO.App.ViewModels;
using BRADENO.App.ViewModels.Companies;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.Projects;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.App.Views;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Tests.BusinessData;
using BRADENO.Tests.ServiceLayer;
using CommunityToolkit.Mvvm.Messaging;
using GALRALIX.Resources;
using Ninject;
using TORSATRA.Resources;
using Xunit;

namespace BRADENO.Tests.AppStart;

/// <summary>
/// The jobs of the company, project, measuring point and settings pages, each from the program's
/// start on a home of its own: every page is opened in the main window (its view must show it) and
/// used through its view model; a restart is a new start of IocModule's objects on the same home.
/// </summary>
[Collection(KernelCollection.Name)]
public sealed class PageTests : IDisposable
{
    /// <summary>
    /// The kernel is process-wide. The xUnit collection attribute keeps the tests that share it
    /// from running in parallel.
    /// </summary>
    private readonly IKernel _kernel = AppKernel.Kernel;
    /// <summary>
    /// Listen is given this test as recipient and hands back a list that the tests read after
    /// commands run. Dispose unregisters everything this instance registered on the default
    /// messenger.
    /// </summary>
    private readonly List<UserNotificationMessage> _notes;
    private readonly List<ProgressInformationMessage> _progress;
    /// <summary>
    /// Objects registered by the current start that Stop must unregister. Entries may be null, for
    /// example the window before the first Start.
    /// </summary>
    private readonly List<object?> _recipients = [];
    private MainWindow? _window;
    /// <summary>
    /// Set by every Start. Helpers read it before any start, so each test must call Start or Home
    /// first.
    /// </summary>
    private MainViewModel _main = null!;

    public PageTests()
    {
        _notes = KernelSetup.Listen<UserNotificationMessage>(this);
        _progress = KernelSetup.Listen<ProgressInformationMessage>(this);
        // Every question is answered yes unless a test changes it, so removals go ahead without
        // setting up the dialog. The box is shared, which is why Dispose sets the answer back.
        ServiceKernel.MessageBox.Answer = MessageDialogResult.Affirmative;
    }

    public void Dispose()
    {
        Stop();
        WeakReferenceMessenger.Default.UnregisterAll(this);
        ServiceKernel.MessageBox.Answer = MessageDialogResult.Affirmative;
        // Loads the module afresh into the shared kernel, so the next test does not inherit this
        // test's objects.
        AppKernel.Load(_kernel);
        // The headless session runs the App's start before each test, on the home left behind.
        KernelSetup.NewHome();
    }

    [AvaloniaFact]
    public void CompanyIsAddedListedAfterARestartEditedUndoneAndDeletedAfterTheQuestion()
    {
        KernelSetup.NewHome();
        Start();
        Opened<CompanyListViewModel>().CommandAddCompany.Execute(null);
        var edit = Opened<EditCompanyViewModel>();
        edit.Name = "Acme";
        edit.Description = "Piers";
        edit.CommandSave.Execute(null);
        // The save returns to the company list, which must already list the new company without a
        // restart.
        Assert.Equal("Acme", Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection).Name);

        // The restart rebuilds the objects on the same home, so the company here was read back
        // from storage.
        Start();
        var company = Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection);
        Assert.Equal(("Acme", "Piers"), (company.Name, company.Description));

        company.CommandEditCompany.Execute(null);
        edit = Opened<EditCompanyViewModel>();
        edit.Name = "Other";
        // Changing the edit model does not reach storage before CommandSave: the data service
        // still returns the old name.
        Assert.Equal("Acme", _kernel.Get<ICompanyDataService>().Get(company.GlobalId).Name);
        edit.CommandUndo.Execute(null);
        Assert.Equal("Acme", edit.Name);
        // Undo must also reach the view. The TextBox texts are read from the laid-out window, not
        // from the view model.
        Assert.Contains(Visuals<TextBox>(), box => box.Text == "Acme");
        Assert.DoesNotContain(Visuals<TextBox>(), box => box.Text == "Other");
        // Going back with unsaved edits drops them as well.
        edit.Description = "Other";
        _main.CommandGoBack.Execute(null);
        company = Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection);
        Assert.Equal(("Acme", "Piers"), (company.Name, company.Description));

        // The question is answered yes by the constructor's default, so the removal happens. Its
        // effect arrives through the dispatcher, hence the wait.
        company.CommandRemoveCompany.Execute(null);
        Until(() => _main.CurrentPage is CompanyListViewModel list && list.GlobalCompanyCollection.Count == 0);
        Assert.Contains(string.Format(UserNotifications.CompanyLoeschen, "Acme"), ServiceKernel.MessageBox.Shown);
        Start();
        Assert.Empty(Opened<CompanyListViewModel>().GlobalCompanyCollection);
    }

    [AvaloniaFact]
    public void ProjectIsAddedListedAfterARestartEditedUndoneAndDeletedAfterTheQuestion()
    {
        // Home saves Acme after the start, so the company list must pick up a save made directly
        // through the data service.
        Home();
        Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection).CommandSelectProjects.Execute(null);
        Opened<ProjectListViewModel>().CommandAddProject.Execute(null);
        var edit = Opened<EditProjectViewModel>();
        edit.Name = "Bridge";
        edit.CommandSave.Execute(null);
        Assert.Equal("Bridge", Assert.Single(Opened<ProjectListViewModel>().GlobalProjectCollection).Name);

        // The start opens the page visited last.
        Start();
        // After the restart the project list is opened directly, without selecting the company
        // again.
        var list = Opened<ProjectListViewModel>();
        var project = Assert.Single(list.GlobalProjectCollection);
        Assert.Equal("Bridge", project.Name);
        project.CommandEditProject.Execute(null);
        edit = Opened<EditProjectViewModel>();
        edit.Name = "Other";
        edit.CommandUndo.Execute(null);
        Assert.Equal("Bridge", edit.Name);
        _main.CommandGoBack.Execute(null);
        project = Assert.Single(Opened<ProjectListViewModel>().GlobalProjectCollection);
        Assert.Equal("Bridge", project.Name);

        project.CommandRemoveProject.Execute(null);
        // Waits on the list taken after the restart, so the removal must show in that instance's
        // collection after going back.
        Until(() => list.GlobalProjectCollection.Count == 0);
        Assert.Contains(string.Format(UserNotifications.MessprojektLoeschen, "Bridge"), ServiceKernel.MessageBox.Shown);
        Start();
        Assert.Empty(Opened<ProjectListViewModel>().GlobalProjectCollection);
    }

    [AvaloniaFact]
    public void MeasuringPointIsAddedListedAfterARestartEditedUndoneExportedAsXmlAndDeleted()
    {
        // The returned ids locate the export directory later. Home saves the project under the
        // same company id.
        var (companyId, projectId) = Home(project: "Bridge");
        Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection).CommandSelectProjects.Execute(null);
        Assert.Single(Opened<ProjectListViewModel>().GlobalProjectCollection).CommandSelectMLevels.Execute(null);
        Opened<MLevelListViewModel>().CommandAddMLevel.Execute(null);
        var edit = Opened<EditMLevelViewModel>();
        edit.Name = "MP1";
        edit.MLevelViewModel.Praefix = "I1";
        edit.MLevelViewModel.NominalBoreDiameter = 70;
        edit.CommandSave.Execute(null);
        Assert.Equal("MP1", Assert.Single(Opened<MLevelListViewModel>().GlobalMLevelCollection).Name);

        Start();
        var list = Opened<MLevelListViewModel>();
        var point = Assert.Single(list.GlobalMLevelCollection);
        Assert.Equal(("MP1", "I1", 70.0), (point.Name, point.Praefix, point.NominalBoreDiameter));
        point.CommandEditMLevel.Execute(null);
        edit = Opened<EditMLevelViewModel>();
        edit.Name = "Other";
        edit.MLevelViewModel.NominalBoreDiameter = 55;
        // Writes the prefix through the TextBox, so the binding pushes it into the model. Undo
        // must then revert a change that came from the view as well as ones set in code.
        Visuals<TextBox>().Single(box => box.Text == "I1").Text = "X9";
        edit.CommandUndo.Execute(null);
        Assert.Equal(("MP1", 70.0), (edit.Name, edit.MLevelViewModel.NominalBoreDiameter));
        Assert.Contains(Visuals<TextBox>(), box => box.Text == "I1");
        Assert.DoesNotContain(Visuals<TextBox>(), box => box.Text == "X9");
        _main.CommandGoBack.Execute(null);
        point = Assert.Single(Opened<MLevelListViewModel>().GlobalMLevelCollection);

        // The export must leave exactly one XML file in the export directory for this company and
        // project, with the level's name as an attribute and the prefix as a child element.
        point.CommandExportMLevelAsXml.Execute(null);
        var file = Assert.Single(Directory.GetFiles(_kernel.Get<IExportService>().GetExportDir(companyId, projectId), "*.xml"));
        var level = XDocument.Load(file).Descendants("MeasuringLevel").Single();
        Assert.Equal(("MP1", "I1"), (level.Attribute("Name")!.Value, level.Element("Praefix")!.Value));
        Assert.Contains(_notes, note => note.Message == string.Format(AppResources.ExportFinished, "MP1"));

        point.CommandRemoveMLevel.Execute(null);
        Until(() => list.GlobalMLevelCollection.Count == 0);
        Assert.Contains(string.Format(UserNotifications.MesspegelLoeschen, "MP1"), ServiceKernel.MessageBox.Shown);
        Start();
        Assert.Empty(Opened<MLevelListViewModel>().GlobalMLevelCollection);
    }

    /// <summary>
    /// The restart here is the App's own start, which sets the language of the texts.
    /// </summary>
    [AvaloniaFact]
    public void SettingsAreSavedAndReadBackAfterARestartInTheChosenLanguage()
    {
        // The returned home path is kept so the data directory can be placed inside it.
        var home = KernelSetup.NewHome();
        Start();
        var settings = OpenSettings();
        // A driver is chosen by name, which needs the proxy list that OpenSettings waited for.
        // With this driver, sensor variants become available.
        settings.SelectedDriverProxyViewModel = settings.DriverProxies.Single(driver => driver.Name == "GALRALIO-HPGSimulation");
        Assert.True(settings.SondenVariantenAvailable);
        var variant = settings.SondenVarianten.Last();
        settings.SelectedSondenVariante = variant;
        settings.ValueWatchEnabled = true;
        settings.ValueWatchTimeInterval = 5;
        settings.ValueWatchEpsilon = 3;
        settings.ValueWatchTimeout = 40;
        var data = Path.Combine(home, "Measurements");
        settings.DataDirectory = data;
        // SelectedLanguage is an index into LanguageOptions, so German is looked up by its value
        // rather than by a fixed position.
        settings.SelectedLanguage = settings.LanguageOptions.FindIndex(option => option.Value == Configuration.ProgramLanguageGerman);
        settings.CommandSave.Execute(null);
        // Saving returns to the company list and creates the chosen data directory.
        Opened<CompanyListViewModel>();
        Assert.True(Directory.Exists(data));

        // The App's start changes these resource cultures and the thread's UI culture. They are
        // saved first and restored in finally, so later tests read texts in the culture they
        // started with.
        var cultures = (AppResources.Culture, TechnicalTerms.Culture, UserNotifications.Culture, TORSATRAResources.Culture,
            DSResources.Culture, SINCResources.Resources.Culture, Thread.CurrentThread.CurrentUICulture);
        try
        {
            Start(throughApp: true);
            Opened<CompanyListViewModel>();
            // The German headers prove that the saved language was applied by the App's start, not
            // just stored.
            Assert.Equal("Firmen", _main.CurrentHeader);
            settings = OpenSettings();
            Assert.Equal("Einstellungen", _main.CurrentHeader);
            Assert.Equal("GALRALIO-HPGSimulation", settings.SelectedDriverProxyViewModel.Name);
            Assert.Equal(variant.Value, settings.SelectedSondenVariante.Value);
            Assert.Equal((true, 5, 3, 40), (settings.ValueWatchEnabled, settings.ValueWatchTimeInterval, settings.ValueWatchEpsilon, settings.ValueWatchTimeout));
            Assert.Equal(data, settings.DataDirectory);
            Assert.Equal(Configuration.ProgramLanguageGerman, settings.LanguageOptions[settings.SelectedLanguage].Value);
        }
        finally
        {
            (AppResources.Culture, TechnicalTerms.Culture, UserNotifications.Culture, TORSATRAResources.Culture,
                DSResources.Culture, SINCResources.Resources.Culture, Thread.CurrentThread.CurrentUICulture) = cultures;
        }
    }

    /// <summary>
    /// The test expects the machine running it to have no Bluetooth radio.
    /// </summary>
    [AvaloniaFact]
    public void BluetoothSearchOnAMachineWithoutARadioSaysSo()
    {
        KernelSetup.NewHome();
        Start();
        var settings = OpenSettings();
        settings.SelectedDriverProxyViewModel = settings.DriverProxies.Single(driver => driver.Name == "GALRALIO-HPG");
        Assert.True(settings.BluetoothParamsAvailable);
        // The search runs in the background. The wait ends when the scanning flag turns off, then
        // the two notifications and the empty list are checked.
        settings.CommandGetBluetoothDevices.Execute(null);
        Until(() => !settings.ScanningForBluetoothDevices);
        Assert.Contains(_notes, note => note.Type == NotificationType.Warning && note.Message == SELDANOR.Bluetooth.Resources.Resources.NoBluetoothRadio);
        Assert.Contains(_notes, note => note.Message == AppResources.NoDeviceFound);
        Assert.Empty(settings.BluetoothDevices);
    }

    [AvaloniaFact]
    public void AWrongLicenceKeyLeavesTheVerticalTunnelCommandsHidden()
    {
        Home(project: "Bridge");
        var settings = OpenSettings();
        settings.LicenseKey = "ABCD-1234-EFGH";
        settings.CommandReadLicenseKey.Execute(null);
        // A rejected key clears the licence flag at once. The save then stores that state for the
        // restart.
        Assert.False(settings.HKVerticalIsLicensed);
        settings.CommandSave.Execute(null);

        Start();
        Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection).CommandSelectProjects.Execute(null);
        var project = Assert.Single(Opened<ProjectListViewModel>().GlobalProjectCollection);
        Assert.False(project.CommandSelectVertTunnels.CanExecute(null));
        // The button is found by comparing its Command with the project's command, so the command
        // must be hidden in the view as well as disabled.
        Assert.False(Visuals<Button>().Single(button => button.Command == project.CommandSelectVertTunnels).IsVisible);
        project.CommandSelectMLevels.Execute(null);
        // The measuring point list carries the same licence flag and must also be unlicensed.
        Assert.False(Opened<MLevelListViewModel>().HKVerticalIsLicensed);
    }

    /// <summary>
    /// Two machines with the same sync access: what the first sends from its company list, the
    /// second gets with its own company list's sync.
    /// </summary>
    [AvaloniaFact]
    public void CompanyListSyncSendsTheProjectsAndAnotherMachineGetsThem()
    {
        // Started and stopped off the UI thread: the host's start waits on work that would queue there.
        var server = Task.Run(() => SyncServer.Server.Start(0, "secret")).Result;
        try
        {
            // The address is read back from the running server rather than fixed. The password
            // "secret" matches the one Home gives the company.
            var host = server.Urls.First();
            Home(project: "Bridge", host: host);
            // The first home has Acme with the project Bridge, and its sync sends them.
            Sync();

            // A second home with its own Acme under a new id and no project, pointing at the same
            // server, stands for the other machine.
            Home(host: host);
            Sync();
            Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection).CommandSelectProjects.Execute(null);
            // After its sync the second home still lists one company, and that company now has the
            // project Bridge.
            Assert.Equal("Bridge", Assert.Single(Opened<ProjectListViewModel>().GlobalProjectCollection).Name);
        }
        finally
        {
            // Stopped off the UI thread for the same reason as the start. Being in finally, it
            // stops the server even when an assert fails.
            Task.Run(() => server.StopAsync()).Wait();
        }
    }

    [AvaloniaFact]
    public void AStartOnALastVisitedPageWhoseProjectIsGoneStaysOnTheCompanyList()
    {
        // Opening the measuring point list makes it the page visited last, which a restart would
        // normally open again.
        var (companyId, projectId) = Home(project: "Bridge");
        Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection).CommandSelectProjects.Execute(null);
        Assert.Single(Opened<ProjectListViewModel>().GlobalProjectCollection).CommandSelectMLevels.Execute(null);
        Opened<MLevelListViewModel>();
        // The project is removed behind the open page, so at the restart the last page refers to a
        // project that is gone.
        _kernel.Get<IProjectDataService>().RemoveFinallyAsync(companyId, projectId);

        Start();
        Assert.Equal("Acme", Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection).Name);
    }

    [AvaloniaFact]
    public void ACompanyNameInUseBlocksTheSaveAndAnsweringNoKeepsTheCompany()
    {
        Home();
        var list = Opened<CompanyListViewModel>();
        list.CommandAddCompany.Execute(null);
        var edit = Opened<EditCompanyViewModel>();
        edit.Name = "Acme";
        edit.CommandSave.Execute(null);
        // Runs the queued save so that its result, a rejection, is in place before the asserts.
        Dispatcher.UIThread.RunJobs();
        // A rejected save leaves the edit page open with an error notification built from the name
        // and the reason.
        Assert.Same(edit, _main.CurrentPage);
        Assert.Contains(_notes, note => note.Type == NotificationType.Error && note.Message == string.Format(UserNotifications.ItemNotSaved, "Acme", UserNotifications.NameAlreadyExists));
        _main.CommandGoBack.Execute(null);

        // Answering no to the deletion question must leave the company in storage, which the
        // restart checks.
        ServiceKernel.MessageBox.Answer = MessageDialogResult.Negative;
        Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection).CommandRemoveCompany.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Start();
        Assert.Single(Opened<CompanyListViewModel>().GlobalCompanyCollection);
    }

    [AvaloniaFact]
    public void TheProjectListSyncFollowsTheCompanyOpened()
    {
        // Only the host address is set, and this test never syncs. It only checks whether the
        // command can run.
        Home(host: "http://127.0.0.1:9");
        // Beta is saved without any host address, unlike Acme.
        _kernel.Get<ICompanyDataService>().Save(new Company(Guid.NewGuid()) { Name = "Beta" });
        var companies = Opened<CompanyListViewModel>().GlobalCompanyCollection;
        companies.Single(company => company.Name == "Acme").CommandSelectProjects.Execute(null);
        // With Acme open, the project list's sync is available because Acme has a host address.
        Assert.True(Opened<ProjectListViewModel>().CommandSync.CanExecute(null));
        _main.CommandGoBack.Execute(null);
        companies.Single(company => company.Name == "Beta").CommandSelectProjects.Execute(null);
        // After going back and opening Beta, the project list follows the new company and its sync
        // is no longer available.
        Assert.False(Opened<ProjectListViewModel>().CommandSync.CanExecute(null));
    }

    [AvaloniaFact]
    public void SettingsOpenedAgainOnTheSettingsPageStillGoBack()
    {
        KernelSetup.NewHome();
        Start();
        OpenSettings();
        // Asks for settings while the settings page is already shown. Going back once must still
        // reach the company list, not another settings page.
        _main.CurrentPage.CommandShowSettings.Execute(null);
        _main.CommandGoBack.Execute(null);
        Opened<CompanyListViewModel>();
    }

    /// <summary>
    /// Without the manual's file, or a program that opens it, the manual command leaves the
    /// program on its page.
    /// </summary>
    [AvaloniaFact]
    public void TheManualWithoutItsFileLeavesTheProgramOnItsPage()
    {
        KernelSetup.NewHome();
        Start();
        // The manual is asked for by its route name. Without a file to open, the current page
        // stays shown.
        _main.CommandNavigateTo.Execute("manual");
        Opened<CompanyListViewModel>();
    }

    /// <summary>
    /// The key and format of encrypted access data are not in the program: handed to it, they open
    /// a new company's edit page that says so and leaves the access data empty.
    /// </summary>
    [AvaloniaFact]
    public void EncryptedAccessDataAreNotRead()
    {
        KernelSetup.NewHome();
        Start();
        // The string is handed to the App as account data. The program cannot read it, so it must
        // open a new company's edit page and report NotSupported.
        BRADENO.App.App.SetupAccountData("c29tZSBhY2Nlc3MgZGF0YQ==");
        var edit = Opened<EditCompanyViewModel>();
        Assert.Contains(_notes, note => note.Type == NotificationType.Error && note.Message == AppResources.NotSupported);
        Assert.Equal(("", ""), (edit.CompanyViewModel.LannolixUserId, edit.CompanyViewModel.LannolixPassword));
    }

    /// <summary>
    /// Sends or fetches through the company list's sync and waits until it finishes. It fails if
    /// the command cannot run or any finishing progress message is not Ok.
    /// </summary>
    private void Sync()
    {
        _progress.Clear();
        var list = Opened<CompanyListViewModel>();
        Assert.True(list.CommandSync.CanExecute(null));
        list.CommandSync.Execute(null);
        // Show messages only announce the progress bar. The wait ends once two other messages have
        // arrived, and each of them must be Ok.
        Until(() => _progress.Count(message => message.ProgressBarState != ProgressBarStates.Show) == 2);
        Assert.All(_progress.Where(message => message.ProgressBarState != ProgressBarStates.Show), message => Assert.Equal(ProgressBarStates.Ok, message.ProgressBarState));
    }

    /// <summary>
    /// A new home with the company Acme (and its sync access, and a project), started on it.
    /// </summary>
    private (Guid Company, Guid Project) Home(string? project = null, string host = "")
    {
        KernelSetup.NewHome();
        Start();
        // The company gets a host, user and password so that its sync can run. An empty host, the
        // default, leaves sync without an address.
        var company = new Company(Guid.NewGuid()) { Name = "Acme", LannolixHostAddress = host, LannolixUserId = "user", LannolixPassword = "secret" };
        _kernel.Get<ICompanyDataService>().Save(company);
        // The project id is generated even when no project is saved, so then the returned id names
        // nothing in storage.
        var projectId = Guid.NewGuid();
        if (project != null)
        {
            _kernel.Get<IProjectDataService>().Save(new Project(company.GlobalId, company.Name, projectId) { Name = project });
        }
        return (company.GlobalId, projectId);
    }

    /// <summary>
    /// Opens settings from whatever page is current and waits until the driver proxies are loaded,
    /// since callers pick a driver by name right away.
    /// </summary>
    private SettingsViewModel OpenSettings()
    {
        _main.CurrentPage.CommandShowSettings.Execute(null);
        var settings = Opened<SettingsViewModel>();
        Until(() => settings.DriverProxies.Count > 0);
        return settings;
    }

    /// <summary>
    /// The program's start as App.OnFrameworkInitializationCompleted joins it (or the App's own
    /// start), shown in a main window.
    /// </summary>
    private void Start(bool throughApp = false)
    {
        // The session's own start, queued before the first test, runs first.
        Dispatcher.UIThread.RunJobs();
        // Stop comes after the queued jobs, so it also unregisters the objects of a start that
        // those jobs just ran.
        Stop();
        if (throughApp)
        {
            var app = (BRADENO.App.App)Application.Current!;
            app.Initialize();
            app.OnFrameworkInitializationCompleted();
        }
        else
        {
            // Loads the objects afresh, initialises the main view model and opens the company
            // list, or the page visited last when one was stored, as the restart tests show.
            AppKernel.Load(_kernel);
            var main = _kernel.Get<MainViewModel>();
            main.Init();
            main.NavigateTo(_kernel.Get<CompanyListViewModel>());
        }
        // Read from the kernel after either path, so both the plain start and the App's start end
        // with the same main view model that the window and helpers use.
        _main = _kernel.Get<MainViewModel>();
        _window = new MainWindow { DataContext = _main };
        _window.Show();
        // Stop unregisters these objects at the next restart or at Dispose.
        _recipients.AddRange(StartRecipients());
    }

    /// <summary>
    /// Closes the window and unregisters what the start registered on the shared messenger.
    /// </summary>
    private void Stop()
    {
        // Before the first Start, _window is null and nothing is closed.
        _window?.Close();
        // Adds the kernel's current objects as well. Before any Start in a test, these are the
        // objects of the session's own start.
        _recipients.AddRange(StartRecipients());
        // OfType<object> drops the null entries, such as a missing window.
        foreach (var recipient in _recipients.OfType<object>())
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
        _recipients.Clear();
    }

    /// <summary>
    /// The window and the kernel-held main view model and shared collections. Each Get returns what
    /// the kernel holds at that moment, so the list depends on the last load.
    /// </summary>
    private List<object?> StartRecipients() =>
    [
        _window, _kernel.Get<MainViewModel>(), _kernel.Get<ObservableCompanyCollection>(), _kernel.Get<ObservableProjectCollection>(),
        _kernel.Get<ObservableMLevelCollection>(), _kernel.Get<ObservableVertTunnelCollection>()
    ];

    /// <summary>
    /// Waits for the page and checks that the window shows it in its view (the ViewLocator's rule).
    /// </summary>
    private T Opened<T>() where T : PageViewModelBase
    {
        // Navigation may complete through the dispatcher, so the page type is polled.
        Until(() => _main.CurrentPage is T);
        // Lets the window build the view for the new page before its visual tree is searched.
        Dispatcher.UIThread.RunJobs();
        // The view's type name is the view model's name with "ViewModel" replaced by "View", for
        // example CompanyListViewModel gives CompanyListView. Only a view with the current page as
        // its DataContext counts.
        Assert.Contains(Visuals<UserControl>(), view => view.DataContext == _main.CurrentPage && view.GetType().Name == typeof(T).Name.Replace("ViewModel", "View"));
        return (T)_main.CurrentPage;
    }

    private List<TControl> Visuals<TControl>()
    {
        // Needs a shown window. The layout pass makes sure the visual tree reflects the current
        // page and bindings before it is searched.
        _window!.UpdateLayout();
        return _window.GetVisualDescendants().OfType<TControl>().ToList();
    }

    private static void Until(Func<bool> condition)
    {
        // Allows 20 seconds of wall-clock time. Past that, the Assert fails the test with "timed
        // out".
        var end = DateTime.Now.AddSeconds(20);
        // The condition is checked first, so a condition that already holds returns at once
        // without running any jobs. Otherwise each round runs the UI jobs and then sleeps 10 ms.
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }
}
