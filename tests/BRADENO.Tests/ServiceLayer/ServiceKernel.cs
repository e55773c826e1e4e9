/*
 * Builds the shared Ninject kernel that service-layer tests resolve from, and seeds stored test
 * data through it. The first read of Kernel adds the service bindings on top of
 * KernelSetup.Kernel. The app's dialog box and dispatcher are replaced by TestMessageBox, which
 * answers at once and records messages, and TestDispatcher, which runs work inline on the calling
 * thread. SavedMLevel and SavedSeries save their objects through data services taken from that
 * kernel. SavedSeries takes its company, project and measuring point ids from the MLevel passed
 * in.
 */
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.Concrete;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.Synchronisation.Abstract;
using BRADENO.ServiceLayer.Synchronisation.Concrete;
using BRADENO.Tests.BusinessData;
using Ninject;
using SELDANOR.Bluetooth;
using SELDANOR.Drivers;

namespace BRADENO.Tests.ServiceLayer;

/// <summary>
/// The kernel of KernelSetup with the service lines of 007 IocModule. IMessageBox and IDispatcher
/// are the app's Avalonia classes; here they are TestMessageBox and TestDispatcher.
/// </summary>
public static class ServiceKernel
{
    /// <summary>
    /// Guards the one-time binding below: tests can read Kernel in parallel, and two threads could
    /// otherwise both see _bound as false.
    /// </summary>
    private static readonly object Lock = new();
    /// <summary>
    /// Set once all bindings are added, and it lives for the whole process.
    /// </summary>
    private static bool _bound;

    /// <summary>
    /// One shared instance, bound as a constant below, so a test can set Answer or Input and
    /// inspect Shown on the same object the services call.
    /// </summary>
    public static TestMessageBox MessageBox { get; } = new();

    public static IKernel Kernel
    {
        get
        {
            lock (Lock)
            {
                var kernel = KernelSetup.Kernel;
                // Bindings are added only once, because adding them again on a later read would
                // give the kernel a second binding for each service.
                if (!_bound)
                {
                    kernel.Bind<IDispatcher>().To<TestDispatcher>();
                    // Singleton scope makes every resolve from this kernel return the same
                    // instance, so whatever state these services hold carries over between tests
                    // that share it.
                    kernel.Bind<INotificationService>().To<NotificationService>().InSingletonScope();
                    kernel.Bind<IMessageBox>().ToConstant(MessageBox);
                    kernel.Bind<ISoundHandler>().To<SoundHandler>().InSingletonScope();
                    kernel.Bind<IBluetoothManager>().To<BluetoothManager>().InSingletonScope();
                    kernel.Bind<IDeviceManager>().To<DeviceManager>().InSingletonScope();
                    kernel.Bind<IDriverService>().To<DriverService>().InSingletonScope();
                    kernel.Bind<IMotorService>().To<MotorService>().InSingletonScope();
                    kernel.Bind<ILaserCaliberService>().To<LaserCaliberService>().InSingletonScope();
                    kernel.Bind<ExModeWatch>().To<ExModeWatch>().InSingletonScope();
                    kernel.Bind<IMeasurementService>().To<MeasurementService>().InSingletonScope();
                    kernel.Bind<IExportService>().To<ExportService>().InSingletonScope();
                    kernel.Bind<IHkExportService>().To<HkExportService>().InSingletonScope();
                    // The sync collections, managers and sync service have no scope, so each Get
                    // creates a fresh instance.
                    kernel.Bind<SyncProjectCollection>().ToSelf();
                    kernel.Bind<SyncInDeviceMeasuringPointCollection>().ToSelf();
                    kernel.Bind<SyncInMeasurementCollection>().ToSelf();
                    kernel.Bind<ISyncProjectDataManager>().To<SyncProjectDataManager>();
                    kernel.Bind<ISyncInclinometerDataManager>().To<SyncInclinometerDataManager>();
                    kernel.Bind<ILannolixSyncService>().To<LannolixSyncService>();
                    // Marked only after every binding is in place, still inside the lock.
                    _bound = true;
                }
                return kernel;
            }
        }
    }

    /// <summary>A saved company with a saved project and a saved vertical measuring point.</summary>
    public static MLevel SavedMLevel(string name = "B1")
    {
        // Each call saves a new company, project and measuring point with fresh GUIDs, so calls
        // never share parents. Each child takes its parent's GlobalId, so they are built and saved
        // parent first.
        var company = new Company(Guid.NewGuid()) { Name = "Company" };
        Kernel.Get<ICompanyDataService>().Save(company);
        var project = new Project(company.GlobalId, company.Name, Guid.NewGuid()) { Name = "Project" };
        Kernel.Get<IProjectDataService>().Save(project);
        var mLevel = new MLevel(company.GlobalId, project.GlobalId, Guid.NewGuid()) { Name = name, Orientation = Orientierung.Vertikal };
        Kernel.Get<IMLevelDataService>().Save(mLevel);
        return mLevel;
    }

    /// <summary>A saved series of two depths (0.5, 1; mf10u10) with values for A and B in both passes.</summary>
    public static MSeries SavedSeries(MLevel mLevel, string name)
    {
        // The series hangs under the given level's company, project and GlobalId, with a fixed
        // Date so it can be compared exactly.
        var series = new MSeries(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, Guid.NewGuid())
        {
            Name = name, Date = new DateTime(2024, 5, 6, 7, 8, 9), Orientation = Orientierung.Vertikal,
            MeasuringSequence = MPMessfolge.mf10u10, Depth = 1, StepLengthMode = StepLengthMode.Fixed, StepLength = 0.5
        };
        series.Sensors.Add(new Sensor(Sensortyp.A));
        series.Sensors.Add(new Sensor(Sensortyp.B) { Offset = 0.001 });
        // Rows are created after the depth, step and sensors are set, and the loop below fills
        // every row for both sensors and both passes.
        series.CreateEmptyMValueRows();
        foreach (var row in series.MValues)
            foreach (var sensor in series.Sensors)
                for (var round = 1; round <= 2; round++)
                    row.SetValue(round, sensor.Sensortyp, row.Depth / 100 + (int)sensor.Sensortyp / 1000.0 + round / 10000.0);
        Kernel.Get<IMSeriesDataService>().Save(series);
        return series;
    }
}

/// <summary>
/// Answers every dialog with Answer (the user's click) and records what was shown; the progress
/// overlay does nothing.
/// </summary>
public class TestMessageBox : IMessageBox
{
    /// <summary>
    /// Defaults to Affirmative, so every confirmation is accepted unless a test changes it.
    /// </summary>
    public MessageDialogResult Answer { get; set; } = MessageDialogResult.Affirmative;
    public string Input { get; set; } = "";
    /// <summary>
    /// Holds messages in the order shown; titles are not recorded.
    /// </summary>
    public List<string> Shown { get; } = [];

    /// <summary>
    /// Forwards with an empty title, so both overloads record into Shown.
    /// </summary>
    public Task<MessageDialogResult> ShowDialogAsync(string message, NotificationType notificationType, DialogType dialogType) =>
        ShowDialogAsync("", message, notificationType, dialogType);

    public Task<MessageDialogResult> ShowDialogAsync(string title, string message, NotificationType notificationType, DialogType dialogType)
    {
        // List<T> is not thread-safe, so concurrent calls add under a lock on the list itself;
        // readers racing with writers should lock it too.
        lock (Shown) Shown.Add(message);
        // Completes synchronously with the current Answer, so awaiting callers continue without
        // yielding.
        return Task.FromResult(Answer);
    }

    /// <summary>
    /// Returns whatever Input holds, which is empty by default.
    /// </summary>
    public Task<string> ShowInputDialogAsync(string title, string message) => Task.FromResult(Input);
    public Task ShowProgressDialogAsync(string title, string message, bool isCancelable) => Task.CompletedTask;
    public Task CloseProgressDialogAsync(string resultMessage, int waitTimeInSeconds) => Task.CompletedTask;
    public void SetProgressText(string text) { }
    public void SetProgress(double percent) { }
    public void SetCancelButton(bool isCancelable) { }
    /// <summary>
    /// Never reports cancellation, so a cancel check never stops the work.
    /// </summary>
    public bool ProgressIsCanceled() => false;
    public void ResetCancelButton() { }
    /// <summary>
    /// No-op delegates rather than null, so callers can invoke them without checks.
    /// </summary>
    public Action<bool> SetOverlayVisible { get; set; } = _ => { };
    public Action<string> SetOverlayMessage { get; set; } = _ => { };
    public Action<string> SetOverlayTitle { get; set; } = _ => { };
    public Action<double> SetOverlayProgressBarValue { get; set; } = _ => { };
}

/// <summary>Runs everything at once on the calling thread.</summary>
public class TestDispatcher : IDispatcher
{
    /// <summary>
    /// Reports every thread as the UI thread, so code that checks before marshalling runs its work
    /// directly.
    /// </summary>
    public bool CheckAccess() => true;
    public void VerifyAccess() { }
    /// <summary>
    /// Runs the action before returning, so an exception from it reaches the caller directly
    /// instead of being posted.
    /// </summary>
    public void Post(Action action) => action();
    /// <summary>
    /// The returned task is already complete, and an exception from action is thrown by PostAsync
    /// itself rather than stored in the task.
    /// </summary>
    public Task PostAsync(Action action) { action(); return Task.CompletedTask; }
    public Task<T> PostAsync<T>(Func<T> function) => Task.FromResult(function());
    /// <summary>
    /// Returns the function's own task unchanged, so awaiting it waits for the async work itself.
    /// </summary>
    public Task<T> PostAsync<T>(Func<Task<T>> function) => function();
    public void OpenAsync(string url) { }
}
