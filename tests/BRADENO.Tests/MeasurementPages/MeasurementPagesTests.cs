/*
 * Drives the measurement pages through the program's own kernel, main window and view models on
 * the headless UI thread. Each test starts where the program would reopen after a restart. Tests
 * poll with Until, which runs the UI thread's queued jobs between checks so that bindings,
 * navigation and work posted from other threads can move on. A device family is chosen on the
 * settings page before measuring. MeasureToTheEndAsync saves readings until the completion sends
 * the page back to the series list. Dispose closes the measurement and the window, drops messenger
 * registrations and reloads the kernel, so the next test begins with new singletons.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BRADENO.App.ViewModels;
using BRADENO.App.ViewModels.Companies;
using BRADENO.App.ViewModels.DoubleMSeries;
using BRADENO.App.ViewModels.Measurement;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.App.Views;
using BRADENO.App.Views.DoubleMSeries;
using BRADENO.App.Views.Measurement;
using BRADENO.App.Views.MSeries;
using BRADENO.App.Views.VertTunnel;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;
using BRADENO.Tests.AppStart;
using BRADENO.Tests.BusinessData;
using BRADENO.Tests.ServiceLayer;
using CommunityToolkit.Mvvm.Messaging;
using Ninject;
using SELDANOR.Drivers;
using VMGSimulation;
using Xunit;

namespace BRADENO.Tests.MeasurementPages;

/// <summary>
/// The series, measurement, readout and vertical tunnel pages as the program joins them: the
/// kernel of the program (IocModule), its main window with the pages' views, the GALRALIO-HPG
/// simulation chosen in the settings.
/// </summary>
[Collection(KernelCollection.Name)]
public class MeasurementPagesTests : IDisposable
{
    /// <summary>
    /// This is the program's kernel; the collection attribute keeps the other kernel tests from
    /// running beside these.
    /// </summary>
    private readonly IKernel _kernel = AppKernel.Kernel;
    private readonly object _recipient = new();
    /// <summary>
    /// StartOnSeriesList sets this; tests that never open the window leave it null.
    /// </summary>
    private MainWindow? _window;

    public void Dispose()
    {
        // Closed first, so no running measurement outlives the test.
        _kernel.Get<IMeasurementService>().CloseMeasurement();
        // Tests that answer No get the default answer back here, even when they fail.
        ServiceKernel.MessageBox.Answer = MessageDialogResult.Affirmative;
        _window?.Close();
        WeakReferenceMessenger.Default.UnregisterAll(_recipient);
        // The start recipients, the series collection and the window would otherwise stay
        // registered on the default messenger and react to the next test's messages.
        foreach (var recipient in AppStartTests.StartRecipients(_kernel).Append(_kernel.Get<ObservableMSeriesCollection>()).Append(_window).OfType<object>())
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
        // New singletons, and the closed window's overlay off the message box, for the tests after it.
        AppKernel.Load(_kernel);
    }

    private MainViewModel Main => _kernel.Get<MainViewModel>();

    private static async Task Until(Func<bool> condition, int seconds = 15)
    {
        // Polls 50 times a second, so the default 15 seconds gives 750 checks 20 ms apart.
        for (var i = 0; i < seconds * 50 && !condition(); i++)
        {
            // The headless UI thread runs queued jobs only when asked, so each wait pumps it.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Dispatcher.UIThread.RunJobs();
        // A timeout ends in this failed assertion rather than in an exception from the loop.
        Assert.True(condition());
    }

    /// <summary>
    /// A program start (new singletons, the main window) that reopens the last visited page, here
    /// the measuring point's series list, as the program does after a restart.
    /// </summary>
    private MSeriesListViewModel StartOnSeriesList(MLevel mLevel)
    {
        // The session's own start is done first (it loads the kernel again).
        Dispatcher.UIThread.RunJobs();
        // New singletons, so the configuration and the pages are read fresh below.
        AppKernel.Load(_kernel);
        var configurationDataService = _kernel.Get<IConfigurationDataService>();
        var configuration = configurationDataService.Get(true);
        // The last visited page and the three ids let the start walk down to this point's series
        // list.
        configuration.LastVisitedView = nameof(MSeriesListViewModel);
        (configuration.LastVisitedCompanyGlobalId, configuration.LastVisitedProjectGlobalId, configuration.LastVisitedMLevelGlobalId) =
            (mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId);
        configurationDataService.Save(configuration);
        // The settings page reads the saved configuration again, so the start sees the values just
        // written.
        _kernel.Get<SettingsViewModel>().LoadConfig();
        // Going to the company list is where the start follows the saved page down to the series
        // list, which the return then checks.
        Main.NavigateTo(_kernel.Get<CompanyListViewModel>());
        _window = new MainWindow { DataContext = Main };
        _window.Show();
        return Assert.IsType<MSeriesListViewModel>(Main.CurrentPage);
    }

    /// <summary>The settings page: the measuring device family chosen and saved.</summary>
    private async Task ChooseDeviceAsync(string family, Action<IDriverService>? register = null)
    {
        Main.NavigateToSettings();
        var settings = _kernel.Get<SettingsViewModel>();
        // Not awaited; the poll below waits until the proxies are listed.
        settings.LoadDriverAsync();
        await Until(() => settings.DriverProxies.Any());
        // A test can add a driver before Init builds the list again.
        if (register != null)
        {
            register(_kernel.Get<IDriverService>());
            settings.Init();
        }
        // Single: exactly one proxy must carry the family name.
        settings.SelectedDriverProxyViewModel = settings.DriverProxies.Single(p => p.Name == family);
        settings.CommandSave.Execute(null);
    }

    private T Shows<T>() where T : Control
    {
        // Queued jobs run first, so the view is in the visual tree.
        Dispatcher.UIThread.RunJobs();
        // Single also fails when an old view of the same type is still showing.
        return Assert.Single(_window!.GetVisualDescendants().OfType<T>());
    }

    /// <summary>
    /// Saves the reading of each depth until the series is complete: after the last one the
    /// completion dialog closes the measurement and the page goes back to the series list.
    /// </summary>
    private async Task MeasureToTheEndAsync(MeasurementViewModel measurement)
    {
        // Takes at most ten readings; the loop also stops once the completion leaves the
        // measurement page.
        for (var i = 0; i < 10 && Main.CurrentPage is MeasurementViewModel; i++)
        {
            // The position before the save; the wait below ends when it changes.
            var depth = (measurement.CurrentDepth, measurement.CurrentMeasuringRound);
            // Saved right after a new reading: the simulation's random reading can itself show
            // as 0.00, which the list's check takes for a value never saved (the K2 simulation's
            // D and I stay 0 without a magnetic declination).
            var values = measurement.Sensors.Select(s => s.Value).ToList();
            await Until(() => !values.SequenceEqual(measurement.Sensors.Select(s => s.Value)) && measurement.Sensors.All(s => s.Value == 0 || s.FormattedValue != "0.00"));
            measurement.CommandSave.Execute(null);
            // Ends when either the depth or round moves on, or the completion has left the page.
            await Until(() => (measurement.CurrentDepth, measurement.CurrentMeasuringRound) != depth || Main.CurrentPage is not MeasurementViewModel);
        }
        await Until(() => Main.CurrentPage is MSeriesListViewModel);
        Assert.False(Main.MeasurementActive);
    }

    /// <summary>
    /// "+" on a series of the list creates a new one (the base series keeps its values), saved
    /// into the list; from there it is measured with live values in the page's table.
    /// </summary>
    [AvaloniaFact]
    public async Task NewMeasurement_HpgSimulation_SavedThenMeasuredFromTheList_LiveValuesAndTable_TheListShowsTheValues()
    {
        // A saved point with a base series S0 for the list to show.
        var mLevel = ServiceKernel.SavedMLevel();
        ServiceKernel.SavedSeries(mLevel, "S0");
        var list = StartOnSeriesList(mLevel);
        await ChooseDeviceAsync("GALRALIO-HPGSimulation");
        // Saving the settings returns to the same list instance it came from.
        Assert.Same(list, Main.CurrentPage);

        list.CommandNewMeasurement.Execute(null);
        await Until(() => Main.CurrentPage is EditMSeriesViewModel);
        var edit = (EditMSeriesViewModel)Main.CurrentPage;
        // The box is found in the view by its control name, so the real view's binding and
        // validation are used.
        var name = Shows<EditMSeriesView>().GetVisualDescendants().OfType<TextBox>().First(t => t.Name == "_name");
        name.Text = "";
        Dispatcher.UIThread.RunJobs();
        // An empty name shows the input-required error on the box and disables Measure.
        Assert.Equal([UserNotifications.InputRequired], DataValidationErrors.GetErrors(name)!.Select(e => e.ToString()));
        Assert.False(edit.CommandMeasure.CanExecute(null));
        name.Text = "N1";
        edit.Depth = 1;
        edit.CommandSave.Execute(null);
        // Save returns to the list, and the new series appears once the list has taken it up.
        await Until(() => Main.CurrentPage is MSeriesListViewModel && list.GlobalMSeriesCollection.Any(s => s.Name == "N1"));

        var baseSeries = list.GlobalMSeriesCollection.Single(s => s.Name == "S0");
        baseSeries.CommandExportMSeriesAsTxt.Execute(null);
        // The TXT export of S0 is named by its GlobalId in the point's export folder; each of its
        // last two lines must have five tab-separated fields.
        var txt = File.ReadAllLines(Path.Combine(_kernel.Get<IExportService>().GetExportDir(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId), baseSeries.GlobalId + ".txt"));
        Assert.All(txt[^2..], row => Assert.Equal(5, row.Split('\t').Length));

        list.GlobalMSeriesCollection.Single(s => s.Name == "N1").CommandEditMSeries.Execute(null);
        edit = Assert.IsType<EditMSeriesViewModel>(Main.CurrentPage);
        // Measure only becomes available after the page has loaded, hence the wait.
        await Until(() => edit.CommandMeasure.CanExecute(null));
        edit.CommandMeasure.Execute(null);
        await Until(() => Main.CurrentPage is MeasurementViewModel);
        var measurement = (MeasurementViewModel)Main.CurrentPage;
        Assert.Equal("N1", Main.CurrentHeader);
        Assert.True(Main.MeasurementActive);
        var page = Shows<MeasurementView>();
        // The HPG simulation reports the sensors A and B.
        Assert.Equal(["A", "B"], measurement.Sensors.Select(s => s.Name));
        // Live readings arrive over time; each one must show up as text on the page.
        await Until(() => measurement.Sensors.All(s => s.Value != 0));
        var shown = page.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.All(measurement.Sensors, s => Assert.Contains(s.FormattedValue, shown));

        // The first position shows 1.0/1.0; Next moves to 0.5/1.0, and Previous moves back.
        Assert.Equal("1.0/1.0", measurement.CurrentDepth);
        measurement.CommandNext.Execute(null);
        await Until(() => measurement.CurrentDepth == "0.5/1.0");
        measurement.CommandPrevious.Execute(null);
        await Until(() => measurement.CurrentDepth == "1.0/1.0");
        measurement.CommandSave.Execute(null);
        // The saved reading reaches the series table, where the first value column of a data row
        // no longer shows 0.00.
        await Until(() => measurement.CurrentMSeries.MValuesTable.Skip(1).Any(row => row[1].DisplayString != "0.00"));
        await MeasureToTheEndAsync(measurement);

        var series = Assert.Single(list.GlobalMSeriesCollection, s => s.Name == "N1");
        Assert.Equal(MeasurementStates.Complete, series.MeasurementState);
        // A header row and the two depths 1.0 and 0.5.
        Assert.Equal(3, series.MValuesTable.Count);
        // Each sensor shows pass 1, pass 2 and their turnover error, which may round to 0.00.
        Assert.All(series.MValuesTable.Skip(1), row => Assert.DoesNotContain(row.Skip(1).Where((_, i) => i % 3 != 2), cell => cell.DisplayString == "0.00"));
        Assert.All(series.MValuesTable.Skip(1), row => Assert.DoesNotContain(row, cell => cell.DisplayString == "**"));
        // After the completion the list view is showing again.
        Shows<MSeriesListView>();
    }

    /// <summary>
    /// The NMG-D-K2 simulation reports channels (quality Q, voltage U) that the GALRALIO-HPG
    /// simulation has not: "+" measures them live and the series file and its TXT export hold them.
    /// </summary>
    [AvaloniaFact]
    public async Task NewMeasurement_K2Simulation_ItsChannelsLiveSavedAndExported()
    {
        var mLevel = ServiceKernel.SavedMLevel();
        var list = StartOnSeriesList(mLevel);
        await ChooseDeviceAsync("NMG-D-K2Simulation");

        list.CommandNewMeasurement.Execute(null);
        await Until(() => Main.CurrentPage is EditMSeriesViewModel);
        var edit = (EditMSeriesViewModel)Main.CurrentPage;
        (edit.Name, edit.Depth) = ("K1", 1);
        edit.CommandMeasure.Execute(null);
        await Until(() => Main.CurrentPage is MeasurementViewModel);
        var measurement = (MeasurementViewModel)Main.CurrentPage;
        // The K2 simulation's channel order, including Q and U, which the HPG one lacks.
        Assert.Equal(["Q", "A", "B", "H", "T", "D", "I", "U"], measurement.Sensors.Select(s => s.Name));
        await MeasureToTheEndAsync(measurement);

        // The point is new to this test, so exactly one series was saved under it.
        var saved = Assert.Single(_kernel.Get<IMSeriesDataService>().Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, true));
        var u = saved.Sensors.GetSensor(Sensortyp.U);
        // The round 1 values of channel U from each row of the saved file.
        var uValues = saved.MValues.Select(row => { row.GetValue(1, Sensortyp.U, out var value); return value; }).ToList();
        // No U value of 0, so a reading was stored for every row.
        Assert.DoesNotContain(0, uValues);
        var series = Assert.Single(list.GlobalMSeriesCollection);
        series.CommandExportMSeriesAsTxt.Execute(null);
        var txt = File.ReadAllLines(Path.Combine(_kernel.Get<IExportService>().GetExportDir(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId), series.GlobalId + ".txt"));
        // One export line holds a U1 field, and each U value appears as its sensor class formats
        // it.
        Assert.Contains(txt, line => line.Split('\t').Contains("U1"));
        Assert.All(uValues, value => Assert.Contains(txt, line => line.Contains(u.Sensorclass.FormatAndScaleMValue(value))));
    }

    [AvaloniaFact]
    public async Task Series_EditAndUndo_ExportTxtXmlAndPdf_DeleteAfterConfirmation()
    {
        var mLevel = ServiceKernel.SavedMLevel();
        var dataService = _kernel.Get<IMSeriesDataService>();
        foreach (var name in new[] { "S1", "S2" })
        {
            // Two series, each marked complete with SetZeigerComplete and saved again.
            var saved = ServiceKernel.SavedSeries(mLevel, name);
            saved.SetZeigerComplete();
            dataService.Save(saved);
        }
        var list = StartOnSeriesList(mLevel);
        var series = list.GlobalMSeriesCollection.Single(s => s.Name == "S1");

        series.CommandEditMSeries.Execute(null);
        var edit = Assert.IsType<EditMSeriesViewModel>(Main.CurrentPage);
        var view = Shows<EditMSeriesView>();
        var nameBox = view.GetVisualDescendants().OfType<TextBox>().First(t => t.Name == "_name");
        // The box is bound to the series itself, so the list's series shows S9 before any save.
        nameBox.Text = "S9";
        Assert.Equal("S9", series.Name);
        edit.CommandUndo.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // Undo restores both the box and the series and clears Edited.
        Assert.Equal(("S1", "S1", false), (nameBox.Text, series.Name, series.Edited));
        nameBox.Text = "";
        edit.CommandUndo.Execute(null);
        // Undo after an emptied name restores a valid name, so Save is enabled again.
        Assert.True(edit.CommandSave.CanExecute(null));
        edit.MinDepth = 0.5;
        // A changed minimum depth marks the series as edited.
        Assert.True(series.Edited);
        edit.CommandUndo.Execute(null);

        // The test expects content.pdf in the current directory, so it points that at the folder
        // above the data directory and restores it in finally.
        var home = Path.GetDirectoryName(_kernel.Get<IConfigurationDataService>().GetDataDirectory())!;
        var directory = Environment.CurrentDirectory;
        Environment.CurrentDirectory = home;
        try
        {
            // The second tab holds the content grid that is exported.
            view.GetVisualDescendants().OfType<TabControl>().Single().SelectedIndex = 1;
            Dispatcher.UIThread.RunJobs();
            var bounds = view.FindControl<Grid>("content")!.Bounds;
            await view.ExportTableToPdfAsync();
            Dispatcher.UIThread.RunJobs();
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(home, "content.pdf")));
            // The grid's bounds must be the same after the export as before.
            Assert.Equal(bounds, view.FindControl<Grid>("content")!.Bounds);
        }
        finally
        {
            Environment.CurrentDirectory = directory;
        }
        Main.CommandGoBack.Execute(null);
        Assert.Same(list, Main.CurrentPage);

        // S1 is looked up again in the list after returning.
        series = list.GlobalMSeriesCollection.Single(s => s.Name == "S1");
        series.CommandExportMSeriesAsTxt.Execute(null);
        series.CommandExportMSeriesAsXml.Execute(null);
        var exported = Directory.GetFiles(_kernel.Get<IExportService>().GetExportDir(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId));
        Assert.Contains(exported, f => f.EndsWith(series.GlobalId + ".txt"));
        // TXT files are named by the series id, and XML files end with the series name.
        Assert.Contains(exported, f => f.EndsWith(" - S1.xml"));

        // With No, the series stays and the confirmation text names it.
        ServiceKernel.MessageBox.Answer = MessageDialogResult.Negative;
        series.CommandRemoveMSeries.Execute(null);
        Assert.Contains(string.Format(UserNotifications.MessreiheLoeschen, "S1"), ServiceKernel.MessageBox.Shown);
        ServiceKernel.MessageBox.Answer = MessageDialogResult.Affirmative;
        Assert.Equal(2, list.GlobalMSeriesCollection.Count);
        series.CommandRemoveMSeries.Execute(null);
        // Yes removes it; the list updates later, hence the wait.
        await Until(() => list.GlobalMSeriesCollection.Select(s => s.Name).SequenceEqual(["S2"]));
        // S1 may remain only as a record marked Deleted.
        Assert.DoesNotContain(dataService.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, true), s => s.Name == "S1" && !s.Deleted);
    }

    [AvaloniaFact]
    public async Task Readout_VmgSimulation_ListsItsProjects_SelectAllNone_ImportCreatesTheSeries()
    {
        var mLevel = ServiceKernel.SavedMLevel();
        var list = StartOnSeriesList(mLevel);
        // As DriverService.LoadDrivers registers it on Windows.
        await ChooseDeviceAsync("VMGSimulation", driverService => Assert.True(driverService.DriverProxyList.InsertDriver(new MessanlageVMGSimulation(), "",
            Path.Combine(PathInfo.DriverDataDirectory(), "VMGSimulation"), "VMGSimulation", 0, "IMessprojekte", (aktion, caption, text, prozent) => true, (caption, text, typ, buttons, helpCtx) => 0)));

        list.CommandReadout.Execute(null);
        await Until(() => Main.CurrentPage is ReadoutViewModel);
        var readout = (ReadoutViewModel)Main.CurrentPage;
        Shows<ReadoutView>();
        // The VMG simulation offers three series; each row names the project and this point.
        Assert.Equal(3, readout.ImportMSeries.Count);
        Assert.All(readout.ImportMSeries, row => Assert.Equal(("Project", mLevel.Name), (row.ProjectName, row.MLevelName)));
        readout.CommandDeselectAll.Execute(null);
        Assert.DoesNotContain(readout.ImportMSeries, row => row.SelectedForImport);
        readout.CommandSelectAll.Execute(null);
        Assert.All(readout.ImportMSeries, row => Assert.True(row.SelectedForImport));

        readout.CommandImport.Execute(null);
        // The import gets up to 20 seconds.
        await Until(() => Main.CurrentPage is not ReadoutViewModel, 20);
        var imported = _kernel.Get<IMSeriesDataService>().Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, true);
        // One imported series per row, compared by name regardless of order, and each one
        // complete.
        Assert.Equal(readout.ImportMSeries.Select(row => row.Name).Order(), imported.Select(s => s.Name).Order());
        Assert.All(imported, s => Assert.Equal(MeasurementStates.Complete, s.MeasurementState));
    }

    /// <summary>
    /// The readout with a probe configured fails on its worker thread: its notice is shown in the
    /// main window and the series list stays.
    /// </summary>
    [AvaloniaFact]
    public async Task Readout_WithAProbe_FailsWithItsNotice_TheListStays()
    {
        var list = StartOnSeriesList(ServiceKernel.SavedMLevel());
        await ChooseDeviceAsync("GALRALIO-HPGSimulation");

        // The failure on the worker thread reaches the window as a notification card titled with
        // the Error text.
        list.CommandReadout.Execute(null);
        await Until(() => _window!.GetVisualDescendants().OfType<Avalonia.Controls.Notifications.NotificationCard>()
            .Any(card => card.Content is Avalonia.Controls.Notifications.Notification { Title: var title } && title == AppResources.Error));
        Assert.Same(list, Main.CurrentPage);
    }

    /// <summary>
    /// Behind the HK-Vertical licence (the test opens the tunnel list directly): a tunnel with its
    /// two new measuring points, edited, a double series on them, both series measured, its table,
    /// the OPC UA export and the tunnel deleted.
    /// </summary>
    [AvaloniaFact]
    public async Task VertTunnel_AddEdit_DoubleSeriesMeasuredAndShown_ExportEndsInTheOpcUaError_Delete()
    {
        var mLevel = ServiceKernel.SavedMLevel();
        StartOnSeriesList(mLevel);
        await ChooseDeviceAsync("GALRALIO-HPGSimulation");
        // Collected from here on to catch the export's error notice.
        var notifications = KernelSetup.Listen<UserNotificationMessage>(_recipient);

        Main.NavigateToVertTunnels();
        var tunnels = Assert.IsType<VertTunnelListViewModel>(Main.CurrentPage);
        Shows<VertTunnelListView>();
        tunnels.CommandAddVertTunnel.Execute(null);
        var editTunnel = Assert.IsType<EditVertTunnelViewModel>(Main.CurrentPage);
        Shows<EditVertTunnelView>();
        (editTunnel.Name, editTunnel.Diameter, editTunnel.OpcUaEndpoint) = ("T1", 2, "opc.tcp://127.0.0.1:1;ns=2");
        editTunnel.CommandSave.Execute(null);
        await Until(() => Main.CurrentPage is VertTunnelListViewModel && tunnels.GlobalVertTunnelCollection.Count == 1);
        var tunnel = tunnels.GlobalVertTunnelCollection[0];
        // Saving a new tunnel creates its two measuring points, named after the tunnel with
        // Measurement 1 and 2.
        var mLevels = _kernel.Get<IMLevelDataService>().Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, true);
        Assert.Equal(["T1 - " + AppResources.Measurement + " 1", "T1 - " + AppResources.Measurement + " 2"],
            new[] { tunnel.MLevel1GlobalId, tunnel.MLevel2GlobalId }.Select(id => mLevels.Single(m => m.GlobalId == id).Name));

        tunnel.CommandEditVertTunnel.Execute(null);
        editTunnel = Assert.IsType<EditVertTunnelViewModel>(Main.CurrentPage);
        editTunnel.Description = "pit";
        // Undo returns the description to its empty start.
        editTunnel.CommandUndo.Execute(null);
        Assert.Equal("", editTunnel.Description);
        editTunnel.Description = "shaft";
        editTunnel.CommandSave.Execute(null);
        await Until(() => Main.CurrentPage is VertTunnelListViewModel && tunnels.GlobalVertTunnelCollection[0].Description == "shaft");
        tunnel = tunnels.GlobalVertTunnelCollection[0];

        tunnel.CommandSelectVertTunnel.Execute(null);
        var doubles = Assert.IsType<DoubleMSeriesListViewModel>(Main.CurrentPage);
        Shows<DoubleMSeriesListView>();
        doubles.CommandCreateNewDoubleMeasurement.Execute(null);
        await Until(() => Main.CurrentPage is CreateDoubleMSeriesViewModel);
        var create = (CreateDoubleMSeriesViewModel)Main.CurrentPage;
        Shows<CreateDoubleMSeriesView>();
        (create.Name, create.Depth) = ("1", 2);
        create.CommandSave.Execute(null);
        doubles = Assert.IsType<DoubleMSeriesListViewModel>(Main.CurrentPage);
        var pair = Assert.Single(doubles.GlobalDoubleMSeriesCollection);
        // Both series are still empty.
        Assert.Equal(("1", 2.0, MeasurementStates.Empty), (pair.Name, pair.Depth, pair.MeasurementState));

        // Measures series 1 and then series 2. After each, selecting the tunnel again rebuilds the
        // double series list, so the pair is fetched anew.
        foreach (var second in new[] { false, true })
        {
            (second ? pair.CommandContinueMSeries2 : pair.CommandContinueMSeries1).Execute(null);
            await Until(() => Main.CurrentPage is MeasurementViewModel);
            await MeasureToTheEndAsync((MeasurementViewModel)Main.CurrentPage);
            tunnels.GlobalVertTunnelCollection[0].CommandSelectVertTunnel.Execute(null);
            pair = Assert.Single(((DoubleMSeriesListViewModel)Main.CurrentPage).GlobalDoubleMSeriesCollection);
        }
        // The pair is complete only once both of its series are.
        Assert.Equal(MeasurementStates.Complete, pair.MeasurementState);

        pair.CommandShowDoubleMSeries.Execute(null);
        var table = Assert.IsType<EditDoubleMSeriesViewModel>(Main.CurrentPage);
        Shows<EditDoubleMSeriesView>();
        // After a header row, the table rows list the depths 1.0 and 2.0.
        Assert.Equal(["1.0", "2.0"], table.MValuesTable.Skip(1).Select(row => row[0].DisplayString));
        table.CommandExportMesswerttabelle.Execute(null);
        await Until(() => notifications.Any(n => n.Type == NotificationType.Error));
        // The connect failure shows the BadNotConnected status code as a number in the message.
        Assert.Equal(string.Format(HKResources.ExportOPCUAConnectFailed, (uint)LibUA.Core.StatusCode.BadNotConnected),
            notifications.Single(n => n.Type == NotificationType.Error).Message);

        // Two steps back: from the table to the double series list, then to the tunnel list.
        Main.CommandGoBack.Execute(null);
        Main.CommandGoBack.Execute(null);
        tunnel = Assert.Single(Assert.IsType<VertTunnelListViewModel>(Main.CurrentPage).GlobalVertTunnelCollection);
        tunnel.CommandRemoveVertTunnel.Execute(null);
        // The collection updates after the removal, hence the wait.
        await Until(() => tunnels.GlobalVertTunnelCollection.Count == 0);
    }

    /// <summary>
    /// The import rows: data loggers and empty series get none; a row is preselected when the
    /// unit marks it changed or holds values not yet transferred; its measuring point is the one
    /// with the longest matching prefix, else the selected one. Nothing selected: the import is
    /// refused with its message.
    /// </summary>
    [AvaloniaFact]
    public void Readout_RowsFilteredPreselectedAndMatchedByPrefix_NothingSelectedIsRefused()
    {
        // Everything is built in memory and handed to Init directly; nothing is saved and no
        // window is opened.
        var project = new Project { Name = "P" };
        MLevel Level(string name, string prefix) => new() { Name = name, Praefix = prefix };
        // LA has prefix A, LAB has prefix AB, and the selected point L0 has none.
        var (a, ab, selected) = (Level("LA", "A"), Level("LAB", "AB"), Level("L0", ""));
        Messprojekt Series(string name, MPDatentyp type, int count, int transferred, MPMessprojektStatus status) =>
            new() { Name = name, Datentyp = type, Anzahl = count, AnzahlUebertragen = transferred, MessprojektStatus = status };
        var readout = _kernel.Get<ReadoutViewModel>();
        readout.Init(new ReadoutData
        {
            SelectedProject = project, SelectedMLevel = selected, MLevelsInSelectedProject = [a, selected, ab],
            Messprojekte =
            [
                Series("AB1", MPDatentyp.Linienmessprogramm, 10, 10, MPMessprojektStatus.msUnveraendert),
                Series("A7", MPDatentyp.Linienmessprogramm, -1, 0, MPMessprojektStatus.msVeraendert),
                Series("Z1", MPDatentyp.LinienmessprogrammHPG, 4, 2, MPMessprojektStatus.msUnveraendert),
                Series("A0", MPDatentyp.Linienmessprogramm, 0, 0, MPMessprojektStatus.msVeraendert),
                Series("AD", MPDatentyp.Datalogger, 5, 0, MPMessprojektStatus.msVeraendert),
            ]
        });

        // AB1 matches both A and AB and takes LAB for the longer prefix; unchanged and fully
        // transferred, it is not preselected. A7 takes LA and is preselected as changed, and its
        // count of -1 shows as empty text. Z1 matches no prefix, takes the selected L0, and is
        // preselected because only 2 of its 4 values were transferred. A0, with no values, and the
        // data logger AD get no row.
        Assert.Equal([("AB1", "LAB", false, "10"), ("A7", "LA", true, ""), ("Z1", "L0", true, "4")],
            readout.ImportMSeries.Select(row => (row.Name, row.MLevelName, row.SelectedForImport, row.MValueCount)));
        Assert.True(readout.MLevelIsUnknown);
        Assert.All(readout.ImportMSeries, row => Assert.Equal("P", row.ProjectName));

        var notifications = KernelSetup.Listen<UserNotificationMessage>(_recipient);
        readout.CommandDeselectAll.Execute(null);
        // With no row selected, the import is refused with one error notice, and no sync is marked
        // as needed.
        readout.CommandImport.Execute(null);
        Assert.Equal(NotificationType.Error, Assert.Single(notifications).Type);
        Assert.False(readout.SyncNeeded);
    }

    /// <summary>
    /// Double series pair the series of the same whole-number name on both measuring points when
    /// depth and step length agree; other names and other depths stay out.
    /// </summary>
    [Fact]
    public void DoubleSeries_PairOnlyNumberNamesOfEqualDepth()
    {
        // A plain xUnit test without the window; the pairing is read from the collection directly.
        var first = ServiceKernel.SavedMLevel("M1");
        var second = new MLevel(first.CompanyGlobalId, first.ProjectGlobalId, Guid.NewGuid()) { Name = "M2", Orientation = Orientierung.Vertikal };
        _kernel.Get<IMLevelDataService>().Save(second);
        foreach (var name in new[] { "1", "2", "A" })
        {
            ServiceKernel.SavedSeries(first, name);
        }
        ServiceKernel.SavedSeries(second, "1");
        ServiceKernel.SavedSeries(second, "A");
        // Series 2 of the second point gets a greater depth, so it no longer matches series 2 of
        // the first point.
        var deeper = ServiceKernel.SavedSeries(second, "2");
        deeper.Depth = 2;
        deeper.CreateEmptyMValueRows();
        _kernel.Get<IMSeriesDataService>().Save(deeper);

        var pairs = _kernel.Get<ObservableDoubleMSeriesCollection>();
        Assert.True(pairs.Initialize(first.CompanyGlobalId, first.ProjectGlobalId, first.GlobalId, second.GlobalId));
        // Only 1 pairs: A is no whole number, and 2 differs in depth.
        var pair = Assert.Single(pairs);
        Assert.Equal(("1", "1", "1"), (pair.Name, pair.BusinessObject.MSeries1.Name, pair.BusinessObject.MSeries2.Name));
        Assert.Equal((first.GlobalId, second.GlobalId), (pair.BusinessObject.MSeries1.MLevelGlobalId, pair.BusinessObject.MSeries2.MLevelGlobalId));
    }

    /// <summary>
    /// The tunnel and double series pages refuse an empty name, one measuring point in both slots,
    /// and a double series name that is no whole number (with its message, saving nothing).
    /// </summary>
    [AvaloniaFact]
    public void VertTunnelAndDoubleSeries_EmptyNameSamePointTwiceOrNameNoNumber_AreRefused()
    {
        var mLevel = ServiceKernel.SavedMLevel();
        StartOnSeriesList(mLevel);
        Main.NavigateToVertTunnels();
        ((VertTunnelListViewModel)Main.CurrentPage).CommandAddVertTunnel.Execute(null);
        var edit = (EditVertTunnelViewModel)Main.CurrentPage;
        edit.Name = "T";
        // The setter refuses the empty name with a DataValidationException, and Save is disabled.
        Assert.Throws<Avalonia.Data.DataValidationException>(() => edit.Name = "");
        Assert.False(edit.CommandSave.CanExecute(null));
        edit.Name = "T";
        // The test expects exactly this one point to choose from.
        var point = Assert.Single(edit.GlobalMLevelCollection);
        edit.SelectedMLevelViewModel1 = point;
        Assert.True(edit.CommandSave.CanExecute(null));
        // The point already in slot 1 is refused for slot 2.
        Assert.Throws<Avalonia.Data.DataValidationException>(() => edit.SelectedMLevelViewModel2 = point);
        Assert.False(edit.CommandSave.CanExecute(null));

        var pair = _kernel.Get<DoubleMSeriesViewModel>();
        // Both series lie on the same point; only the name check is under test here.
        pair.BusinessObject.MSeries1 = new MSeries(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, Guid.NewGuid());
        pair.BusinessObject.MSeries2 = new MSeries(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, Guid.NewGuid());
        var create = new CreateDoubleMSeriesViewModel(pair);
        Assert.Throws<Avalonia.Data.DataValidationException>(() => create.Name = "");
        Assert.False(create.CommandSave.CanExecute(null));
        create.Name = "A1";
        var notifications = KernelSetup.Listen<UserNotificationMessage>(_recipient);
        create.CommandSave.Execute(null);
        // A1 is no whole number, so one notice names it and nothing is saved under the point.
        Assert.Equal(string.Format(UserNotifications.ItemNotSaved, "A1", UserNotifications.NameMustBeANumber), Assert.Single(notifications).Message);
        Assert.Empty(_kernel.Get<IMSeriesDataService>().Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId));
    }
}
