/*
 * Connects the application to measuring-device drivers. LoadDrivers registers one driver proxy per
 * device family. OpenDevice and OpenProbe pick the proxy that matches
 * MStationAccess.Messanlagenfamilie and initialize its connection, and the other methods read
 * probe channels, drive probe controls and import stored measurements. Probe capability flags are
 * derived from the channel list, and each change is broadcast as a DeviceInfoMessage through the
 * messenger. Probe control commands are queued and run later by ExecuteNextCommand or
 * ExecuteAllCommands. An import first calls ReadMeasurementUnit to list the stored measurement
 * projects, then ReadoutAsync, which feeds each project's values through a static callback into an
 * MSeries and saves it.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.Messaging;
using GALRALIX.Logic;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;
using Ninject;
using NLog;
using Omu.ValueInjecter;
using SELDANOR.Drivers;
using SINC;
using System.Globalization;
using TORSATRA;
using NMA09;
using VMGSimulation;
using VMG14;

namespace BRADENO.ServiceLayer.Concrete;

/// <summary>
/// Device flags and command queues belong to each instance, but the proxy, the current series, the
/// current sensor and the import accumulators are static, so all instances share one open device
/// and one import in progress.
/// </summary>
public class DriverService : IDriverService
{
    /// <summary>
    /// These fields are static because CallbackMValuesMUnit is a static callback. ReadoutAsync sets
    /// them before each project's values are read.
    /// </summary>
    private static MSeries? _currentMSeries = null;
    private static Sensor? _currentSensor = null;
    /// <summary>
    /// The minimum and maximum depth start at opposite extremes, so the first depth SaveMinMaxTiefe
    /// sees becomes both. For example, a first depth of 3.5 sets both to 3.5.
    /// </summary>
    private static double _minTiefe = double.MaxValue;
    private static double _maxTiefe = double.MinValue;
    private readonly Logger _logger = LogManager.GetLogger("DriverService");
    /// <summary>
    /// The messenger and dispatcher are resolved from the Ninject kernel at construction, so these
    /// bindings must exist before a DriverService is created.
    /// </summary>
    private readonly IMessenger _messenger = NinjectKernel.GetStandardKernel().Get<IMessenger>();
    private readonly IDispatcher _dispatcher = NinjectKernel.GetStandardKernel().Get<IDispatcher>();
    /// <summary>
    /// Static and replaced by OpenDevice, SetDriverProxy and the CurrentDeviceName getter. Every
    /// probe, control and readout call goes through the proxy held here.
    /// </summary>
    private static DriverProxy? _driverProxy;
    private readonly MStationAccess _mStationAccess = new MStationAccess();
    /// <summary>
    /// Guards the building of DriverProxyList. TestDriversLoaded takes the same lock, so it waits
    /// while LoadDrivers is running.
    /// </summary>
    private readonly object _syncDriverProxy = new();
    /// <summary>
    /// Filled by LeseInfos in OpenProbe. KanalinfosRequest is the subset of _kanalinfos that
    /// matches the probe orientation.
    /// </summary>
    private SELDANOR.Drivers.Sondeninfo _sondeninfo;
    private SELDANOR.Drivers.Kanalinfo[] _kanalinfos;
    /// <summary>
    /// Set by ReadAllMValues and read by CallbackMValues, which turns a channel number into a
    /// position in KanalinfosRequest.
    /// </summary>
    private static CallbackSensors? _callbackSensors;
    /// <summary>
    /// When false, WartenfensterCallback ignores every progress request and returns false to the
    /// driver.
    /// </summary>
    private bool _wartenfensterCallbackActive = true;
    private static int[] _messkanaele;
    /// <summary>
    /// The measurement project being imported. CallbackMValuesMUnit reads its Datentyp to drop
    /// record types 41 and 42 for line measurement programs.
    /// </summary>
    private static SELDANOR.Drivers.Messprojekt _currentMessprojekt;
    /// <summary>
    /// Collect the sum of absolute values and the count of H and HII readings during one import.
    /// ReadoutAsync divides one by the other to choose the series orientation.
    /// </summary>
    private static double _summeH;
    private static int _anzahlH;
    /// <summary>
    /// The zero-point reading for category S, subtracted from later S values of the same import.
    /// </summary>
    private static double _nullpunktS;

    /// <summary>
    /// Flags describing the open probe. Their property setters broadcast a DeviceInfoMessage only
    /// when a value actually changes.
    /// </summary>
    private bool _hasVideoIllumination = false;
    private bool _hasSideViewAdaptor = false;
    private bool _exMode = false;
    private bool _isExProbe = false;
    private bool _isT4Probe = false;
    private bool _isKal8Probe = false;
    private bool _isKal4Probe = false;
    private bool _isXYProbe = false;
    /// <summary>
    /// These two first-in-first-out queues are kept paired. Every enqueue adds one entry to each
    /// and every dequeue removes one from each, so the nth command receives the nth parameter.
    /// </summary>
    private readonly Queue<CommandDelegate> _commandStack = new();
    private readonly Queue<object> _parameterStack = new();
    /// <summary>
    /// The largest difference, in seconds, that ReadoutAsync tolerates before it rewrites the
    /// device clock.
    /// </summary>
    private const int MaxSekundenDiff = 1;
    private T4SensorsStates _t4SensorsState = T4SensorsStates.Neutral;

    /// <summary>
    /// Null until LoadDrivers has run. While it stays null, OpenDevice reports "Driver not found!".
    /// </summary>
    public DriverProxyList? DriverProxyList { get; set; } = null;
    public MStationAccess MStationAccess => _mStationAccess;

    /// <summary>
    /// Builds a new DriverProxyList on a pool thread while holding _syncDriverProxy, so
    /// TestDriversLoaded blocks until registration finishes. Each family is registered with the
    /// same progress and message callbacks. Calling it again replaces the whole list.
    /// </summary>
    public Task LoadDrivers()
    {
        return Task.Run(() =>
        {
            lock (_syncDriverProxy)
            {
                DriverProxyList = new DriverProxyList();

                var dSDriversClass = new MessanlageDS();
                string dataDir = Path.Combine(PathInfo.DriverDataDirectory(), "GALRALIO-HPG");

                // The fourth argument is the family key that OpenDevice and CurrentDeviceName look
                // up. The same text names the driver's data subdirectory, and "ISonde" marks the
                // family as a probe device.
                DriverProxyList.InsertDriver(dSDriversClass, "", dataDir, "GALRALIO-HPG", 0, "ISonde",
                    WartenfensterCallback,
                    MeldungsfensterCallback);

                var dSSimuDriversClass = new MessanlageDSSimulation();
                string dataDirSim = Path.Combine(PathInfo.DriverDataDirectory(), "GALRALIO-HPGSimulation");

                DriverProxyList.InsertDriver(dSSimuDriversClass, "", dataDirSim, "GALRALIO-HPGSimulation", 0, "ISonde",
                    WartenfensterCallback,
                    MeldungsfensterCallback);


                var mGdK2DriversClass = new MessanlageGalralioK2();
                string dataDirK2 = Path.Combine(PathInfo.DriverDataDirectory(), "NMG-D-K2");

                DriverProxyList.InsertDriver(mGdK2DriversClass, "", dataDirK2, "NMG-D-K2", 0, "ISonde",
                    WartenfensterCallback,
                    MeldungsfensterCallback);


                var mGdK2Simu1DriversClass = new MessanlageGalralioK2Simulation();
                string dataDirK2Simu = Path.Combine(PathInfo.DriverDataDirectory(), "NMG-D-K2Simulation");

                DriverProxyList.InsertDriver(mGdK2Simu1DriversClass, "", dataDirK2Simu, "NMG-D-K2Simulation", 0, "ISonde",
                    WartenfensterCallback,
                    MeldungsfensterCallback);


                // The SINC, TORSATRA, NMA09 and VMG drivers are only registered on Windows.
                if (OperatingSystem.IsWindows())
                {
                    var sincDriversClass = new MessanlageSinc();
                    string dataDirSinc = Path.Combine(PathInfo.DriverDataDirectory(), "SINC");

                    DriverProxyList.InsertDriver(sincDriversClass, "", dataDirSinc, "SINC", 0, "ISonde",
                        WartenfensterCallback,
                        MeldungsfensterCallback);


                    var sincSimuDriversClass = new MessanlageSincSimulation();
                    string dataDirSincSimu = Path.Combine(PathInfo.DriverDataDirectory(), "SINCSimulation");

                    DriverProxyList.InsertDriver(sincSimuDriversClass, "", dataDirSincSimu, "SINCSimulation", 0, "ISonde",
                        WartenfensterCallback,
                        MeldungsfensterCallback);


                    var torsatraDriversClass = new MessanlageTORSATRA();
                    string dataDirTorsatra = Path.Combine(PathInfo.DriverDataDirectory(), "TORSATRA");

                    DriverProxyList.InsertDriver(torsatraDriversClass, "", dataDirTorsatra, "TORSATRA", 0, "ISonde",
                        WartenfensterCallback,
                        MeldungsfensterCallback);


                    var torsatraSimuDriversClass = new MessanlageTORSATRASimulation();
                    string dataDirTorsatraSimu = Path.Combine(PathInfo.DriverDataDirectory(), "TORSATRASimulation");

                    DriverProxyList.InsertDriver(torsatraSimuDriversClass, "", dataDirTorsatraSimu, "TORSATRASimulation", 0, "ISonde",
                        WartenfensterCallback,
                        MeldungsfensterCallback);


                    var nmA09DriversClass = new MessanlageNMA09();
                    string dataDirNma09 = Path.Combine(PathInfo.DriverDataDirectory(), "NMA09");

                    DriverProxyList.InsertDriver(nmA09DriversClass, "", dataDirNma09, "NMA09", 0, "IMessprojekte",
                        WartenfensterCallback,
                        MeldungsfensterCallback);

                    var vmgSimuDriversClass = new MessanlageVMGSimulation();
                    string dataDirVmgSimu = Path.Combine(PathInfo.DriverDataDirectory(), "VMGSimulation");

                    DriverProxyList.InsertDriver(vmgSimuDriversClass, "", dataDirVmgSimu, "VMGSimulation", 0, "IMessprojekte",
                        WartenfensterCallback,
                        MeldungsfensterCallback);

                    // VMG14 is registered only in a 32-bit process. In a 64-bit process that
                    // family is absent, and OpenDevice reports it as not found.
                    if (!Environment.Is64BitProcess)
                    {
                        var vmg14DriversClass = new MessgeraetVMG14();
                        string dataDirVMG = Path.Combine(PathInfo.DriverDataDirectory(), "VMG14");

                        DriverProxyList.InsertDriver(vmg14DriversClass, "", dataDirVMG, "VMG14", 0, "IMessprojekte",
                            WartenfensterCallback,
                            MeldungsfensterCallback);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Turns a driver's progress-window request into IMessageBox calls. aktion is a bit set, so one
    /// call may combine several actions; they run in the order tested below, with hiding before
    /// showing, text before percent, and cancel handling last. The return is true unless the
    /// wfAbbruchTesten bit is set, in which case it is whether the user cancelled. For example,
    /// wfAnzeigen combined with wfAbbruchTesten opens the dialog and then returns
    /// ProgressIsCanceled().
    /// </summary>
    private bool WartenfensterCallback(
        int aktion, string caption, string text, double prozent)
    {
        if (!_wartenfensterCallbackActive)
        {
            return false;
        }
        // Resolved on each call, so whatever IMessageBox binding the kernel holds at that moment
        // receives the request.
        var messageService = NinjectKernel.GetStandardKernel().Get<IMessageBox>();
        var result = true;

        if ((aktion & Konstanten.wfVerbergen) != 0)
        {
            // The asynchronous dialog calls are not awaited, so the callback returns to the driver
            // without waiting for the dialog to open or close.
            messageService.CloseProgressDialogAsync(string.Empty, 1);
        }

        if ((aktion & Konstanten.wfAnzeigen) != 0)
        {
            messageService.ShowProgressDialogAsync(caption, text, false);
        }

        if ((aktion & Konstanten.wfTextSetzen) != 0)
        {
            messageService.SetProgressText(text);
        }

        if ((aktion & Konstanten.wfAnzeigenText) != 0)
        {
            messageService.SetProgressText(text);
        }

        if ((aktion & Konstanten.wfAnzeigenTextProzentAbbruch) != 0)
        {
            messageService.SetProgress(prozent);
        }

        if ((aktion & Konstanten.wfTextSetzen) != 0)
        {
            messageService.SetProgressText(text);
        }

        if ((aktion & Konstanten.wfProzentSetzen) != 0)
        {
            messageService.SetProgress(prozent);
        }

        if ((aktion & Konstanten.wfAbbruchSetzen) != 0)
        {
            messageService.SetCancelButton(true);
        }

        if ((aktion & Konstanten.wfAbbruchLoeschen) != 0)
        {
            messageService.SetCancelButton(false);
        }

        if ((aktion & Konstanten.wfAbbruchZuruecksetzen) != 0)
        {
            messageService.ResetCancelButton();
        }

        if ((aktion & Konstanten.wfAbbruchTesten) != 0)
        {
            result = messageService.ProgressIsCanceled();
        }

        return result;
    }

    /// <summary>
    /// Shows a driver message box as an application dialog and converts the answer back to the
    /// driver's button constants. typ selects the notification style and buttons selects the dialog
    /// kind. The help variants map to the same kind as the plain ones, and unknown values fall back
    /// to Information and Notification. helpCtx is not used.
    /// </summary>
    private int MeldungsfensterCallback(
        string caption, string text, int typ, int buttons, int helpCtx)
    {
        var messageService = NinjectKernel.GetStandardKernel().Get<IMessageBox>();

        var messageText = text;
        var notificationType = NotificationType.Information;

        switch (typ)
        {
            case Konstanten.tyWarnung:
                notificationType = NotificationType.Warning;
                break;
            case Konstanten.tyFehler:
                notificationType = NotificationType.Error;
                break;
            case Konstanten.tyInformation:
                notificationType = NotificationType.Information;
                break;
            case Konstanten.tyBestaetigung:
                notificationType = NotificationType.Information;
                break;
            case Konstanten.tyBenutzerdefiniert:
                notificationType = NotificationType.Question;
                break;
            default:
                break;
        }

        var dialogType = DialogType.Notification;

        switch (buttons)
        {
            case Konstanten.btsOk:
            case Konstanten.btsOkHilfe:
                dialogType = DialogType.Notification;
                break;
            case Konstanten.btsOKAbbruch:
            case Konstanten.btsOKAbbruchHilfe:
                dialogType = DialogType.OkCancel;
                break;
            case Konstanten.btsJaNein:
            case Konstanten.btsJaNeinHilfe:
                dialogType = DialogType.YesNo;
                break;
            case Konstanten.btsJaNeinAbbruch:
            case Konstanten.btsJaNeinAbbruchHilfe:
                dialogType = DialogType.YesNoCancel;
                break;
            default:
                break;
        }
        // Waits synchronously on the task, so the driver's calling thread is held until the user
        // closes the dialog.
        var result = messageService.ShowDialogAsync(caption, messageText, notificationType, dialogType).Result;

        // r starts as btOk, so any answer that no branch below matches returns btOk. For example,
        // an OkCancel dialog answered Negative returns btAbbruch, and a YesNo dialog answered
        // Affirmative returns btJa.
        var r = Konstanten.btOk;
        switch (dialogType)
        {
            case DialogType.Notification:
                if (result == MessageDialogResult.Affirmative)
                {
                    r = Konstanten.btOk;
                }

                break;
            case DialogType.OkCancel:
                if (result == MessageDialogResult.Affirmative)
                {
                    r = Konstanten.btOk;
                }

                if (result == MessageDialogResult.Negative)
                {
                    r = Konstanten.btAbbruch;
                }

                break;
            case DialogType.YesNo:
                if (result == MessageDialogResult.Affirmative)
                {
                    r = Konstanten.btJa;
                }

                if (result == MessageDialogResult.Negative)
                {
                    r = Konstanten.btNein;
                }

                break;
            case DialogType.YesNoCancel:
                break;
            default:
                break;
        }

        return r;
    }

    /// <summary>
    /// Taking _syncDriverProxy makes this wait while LoadDrivers fills the list. It returns true
    /// once a list exists, and false if LoadDrivers has not yet taken the lock or never ran.
    /// </summary>
    public bool TestDriversLoaded()
    {
        _logger.Debug("TestDriversLoaded...waiting");
        lock (_syncDriverProxy)
        {
            _logger.Debug("TestDriversLoaded...finished");
            return DriverProxyList != null;
        }
    }

    /// <summary>
    /// Runs TestDriversLoaded on a pool thread and discards its result, so the task completes once
    /// any running LoadDrivers has released the lock.
    /// </summary>
    public Task SelectDriver()
    {
        return Task.Run(() =>
        {
            TestDriversLoaded();
        });
    }

    /// <summary>
    /// Overrides the proxy chosen by family. The next OpenDevice call replaces it again with the
    /// proxy for Messanlagenfamilie.
    /// </summary>
    public void SetDriverProxy(DriverProxy dp)
    {
        _driverProxy = dp;
    }

    /// <summary>
    /// Stores the family key and the access parameters that OpenDevice uses, without opening the
    /// device. OpenDevice later overwrites Messanlagenversion with the name the driver reports.
    /// </summary>
    public void SetMStationAccess(string messanlagenfamilie, string messanlagenversion, DriverContainer deviceAccessParameter)
    {
        _mStationAccess.Messanlagenfamilie = messanlagenfamilie;
        _mStationAccess.Messanlagenversion = messanlagenversion;
        _mStationAccess.AccessParameter = deviceAccessParameter;
    }

    /// <summary>
    /// When no proxy is held, resolves one lazily from the family and keeps it in the static field.
    /// Returns "none" if the family is not registered. DriverProxyList must already be loaded, or
    /// the indexer call throws.
    /// </summary>
    public string CurrentDeviceName
    {
        get
        {
            if (_driverProxy == null)
            {
                _driverProxy = DriverProxyList![_mStationAccess.Messanlagenfamilie];

                if (_driverProxy == null)
                {
                    return "none";
                }
            }
            return _driverProxy.AnzeigeName;
        }
    }
    public string CurrentDeviceDescription => _driverProxy == null ? "" : "";

    public Sondeninfo Sondeninfo
    {
        get => _sondeninfo!;
        set => _sondeninfo = value;
    }
    /// <summary>
    /// The full channel list from the probe. KanalinfosRequest is the orientation-filtered subset
    /// used for reading.
    /// </summary>
    public Kanalinfo[] Kanalinfos => _kanalinfos;
    public Kanalinfo[] KanalinfosRequest { get; set; }

    /// <summary>
    /// Each flag setter in this group follows the same pattern: it assigns and broadcasts only on
    /// change, so setting the same value twice sends one message.
    /// </summary>
    public bool HasVideoIlumination
    {
        get => _hasVideoIllumination;
        set
        {
            if (_hasVideoIllumination != value)
            {
                _hasVideoIllumination = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }

    public bool HasSideViewAdaptor
    {
        get => _hasSideViewAdaptor;
        set
        {
            if (_hasSideViewAdaptor != value)
            {
                _hasSideViewAdaptor = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }

    public bool ExMode
    {
        get => _exMode;
        set        
        {
            if (_exMode != value)
            {
                _exMode = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }
    public bool IsExProbe
    {
        get => _isExProbe; set
        {
            if (_isExProbe != value)
            {
                _isExProbe = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }
    public bool IsT4Probe
    {
        get => _isT4Probe; set
        {
            if (_isT4Probe != value)
            {
                _isT4Probe = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }

    public bool IsKAL8Probe
    {
        get => _isKal8Probe; set
        {
            if (_isKal8Probe != value)
            {
                _isKal8Probe = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }

    public bool IsKAL4Probe
    {
        get => _isKal4Probe; set
        {
            if (_isKal4Probe != value)
            {
                _isKal4Probe = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }

    public bool IsXYProbe
    {
        get => _isXYProbe; set
        {
            if (_isXYProbe != value)
            {
                _isXYProbe = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }
    /// <summary>
    /// The setter is private, so SetT4SensorsState is the only path that changes this state.
    /// </summary>
    public T4SensorsStates T4SensorsState
    {
        get => _t4SensorsState;
        private set
        {
            if (_t4SensorsState != value)
            {
                _t4SensorsState = value;
                BroadcastDeviceInfoUpdate();
            }
        }
    }
    /// <summary>
    /// Declared async void, so callers continue at once. A change to Neutral first shows the
    /// WaitingT4 progress message for 7 seconds and only then updates and broadcasts the state;
    /// other states apply immediately. Passing the current state does nothing.
    /// </summary>
    private async void SetT4SensorsState(T4SensorsStates state)
    {
        if (state != T4SensorsState)
        {
            if (state == T4SensorsStates.Neutral)
            {
                _messenger.Send(new ProgressInformationMessage() { ProgressBarState = ProgressBarStates.Show, ProgressMessage = UserNotifications.WaitingT4 });
                await Task.Delay(new TimeSpan(0, 0, 7));
                _messenger.Send(new ProgressInformationMessage() { ProgressBarState = ProgressBarStates.Hide });
            }
            T4SensorsState = state;
        }
    }

    /// <summary>
    /// Drains both queues in order and discards each command's return value. A command that throws
    /// ends the loop and leaves the rest queued.
    /// </summary>
    public void ExecuteAllCommands()
    {
        while (_commandStack.Count > 0)
        {
            var cmd = _commandStack.Dequeue();
            var parameter = _parameterStack.Dequeue();
            cmd(parameter);
        }
    }

    /// <summary>
    /// Runs one queued command and reports which one through commandId, matching the delegate's
    /// method name against CommandIDs. An empty queue yields CommandIDs.None (999) and true, so
    /// callers can loop until None. Otherwise the result is the command's own return, for example
    /// false when a T4 move did not succeed within its retry window. A method name outside the four
    /// cases yields 0, the value of CommandIDs.Unknown.
    /// </summary>
    public bool ExecuteNextCommand(out int commandId)
    {
        bool result = false;
        if (_commandStack.Count > 0)
        {
            var cmd = _commandStack.Dequeue();
            var parameter = _parameterStack.Dequeue();
            // The case strings must match the private method names exactly. A renamed command
            // method falls to the default case.
            switch (cmd.Method.Name)
            {
                case "SetIlluminationCommand":
                    commandId = (int)CommandIDs.SetIlluminationCommand;
                    break;
                case "SetT4PositionCommand":
                    commandId = (int)CommandIDs.SetT4PositionCommand;
                    break;
                case "ResetT4PositionCommand":
                    commandId = (int)CommandIDs.ResetT4PositionCommand;
                    break;
                case "SetSeitblickadapterCommand":
                    commandId = (int)CommandIDs.SetSeitblickadapterCommand;
                    break;
                default:
                    commandId = 0;
                    break;
            }
            result = cmd(parameter);
        }
        else
        {
            commandId = (int)CommandIDs.None;
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Opens the device in probe mode, reads the probe and channel info, classifies the probe,
    /// builds the orientation-filtered channel request and broadcasts the result. The order
    /// matters: DetermineProbeType needs Kanalinfos, and CreateKanalinfosRequest needs Sondeninfo.
    /// Any failed step returns false and leaves the state of earlier steps, such as channel info
    /// already read, in place.
    /// </summary>
    public bool OpenProbe()
    {
        DriverContainer dp = new DriverContainer();
        dp.SetBoolean("Stumm", false);
        dp.SetBoolean("NurWenigeParameter", false);
        // AktionID 5 and ExUnterstuetzung set this open apart from OpenMeasurementUnit, which
        // passes AktionID 1 and no ExUnterstuetzung entry.
        dp.SetInt32("AktionID", 5);
        // The last name OpenDevice stored. On the first open it is whatever SetMStationAccess
        // supplied.
        dp.SetString("Version", _mStationAccess.Messanlagenversion);
        dp.SetBoolean("ExUnterstuetzung", true);

        if (!OpenDevice(dp))
        {
            return false;
        }

        if (!_driverProxy!.Sonde.LeseInfos(out _sondeninfo, out _kanalinfos))
        {
            return false;
        }

        if (!DetermineProbeType(Kanalinfos))
        {
            return false;
        }

        CreateKanalinfosRequest(_sondeninfo.Orientierung);
        BroadcastDeviceInfoUpdate();
        return true;
    }

    /// <summary>
    /// InjectFrom copies this service's properties into same-named, same-typed properties of the
    /// message. A new flag therefore reaches listeners only if DeviceInfoMessage has a matching
    /// property. Channels carries the sensor-class text of KanalinfosRequest.
    /// </summary>
    private void BroadcastDeviceInfoUpdate()
    {
        var deviceInfo = new DeviceInfoMessage() { Channels = KanalinfosRequestSensorsText()};
        deviceInfo.InjectFrom(this);
        _messenger.Send(deviceInfo);
    }

    /// <summary>
    /// Records which channel categories the probe reports, then sets each capability flag from
    /// complete groups. The probe is valid unless exactly one side of the KTEI/KTEII or KTKI/KTKII
    /// pairs is present; that case marks an Ex probe, sends FehlerInExSonde and returns false. A
    /// null list returns false without touching any flag. The other flags do not affect the return
    /// value.
    /// </summary>
    private bool DetermineProbeType(IEnumerable<Kanalinfo> kanalinfos)
    {
        bool probeTypeValid = false;

        var hasS15R = false;
        var hasS15L = false;
        var hasS45R = false;
        var hasS45L = false;
        var hasY = false;
        var hasX = false;
        var hasT401 = false;
        var hasT402 = false;
        var hasT403 = false;
        var hasT404 = false;
        var hasKal11 = false;
        var hasKal12 = false;
        var hasKal13 = false;
        var hasKal14 = false;
        var hasKal21 = false;
        var hasKal22 = false;
        var hasKal23 = false;
        var hasKal24 = false;
        var hasS1 = false;
        var hasS2 = false;
        var hasS3 = false;
        var hasS4 = false;
        var hasS5 = false;
        var hasS6 = false;

        if (kanalinfos != null)
        {
            foreach (var o in kanalinfos)
            {
                if (o.Kategorie == Konstanten.KTEI)
                {
                    hasS15R = true;
                }

                if (o.Kategorie == Konstanten.KTEII)
                {
                    hasS15L = true;
                }

                if (o.Kategorie == Konstanten.KTKI)
                {
                    hasS45R = true;
                }

                if (o.Kategorie == Konstanten.KTKII)
                {
                    hasS45L = true;
                }

                if (o.Kategorie == Konstanten.KTT4Pkt_0)
                {
                    hasT401 = true;
                }

                if (o.Kategorie == Konstanten.KTT4Pkt_90)
                {
                    hasT402 = true;
                }

                if (o.Kategorie == Konstanten.KTT4Pkt_180)
                {
                    hasT403 = true;
                }

                if (o.Kategorie == Konstanten.KTT4Pkt_270)
                {
                    hasT404 = true;
                }

                if (o.Kategorie == Konstanten.KTX)
                {
                    hasX = true;
                }

                if (o.Kategorie == Konstanten.KTY)
                {
                    hasY = true;
                }

                if (o.Kategorie == Konstanten.KTKaliber_1)
                {
                    hasKal11 = true;
                }

                if (o.Kategorie == Konstanten.KTKaliber_2)
                {
                    hasKal12 = true;
                }

                if (o.Kategorie == Konstanten.KTKaliber_3)
                {
                    hasKal13 = true;
                }

                if (o.Kategorie == Konstanten.KTKaliber_4)
                {
                    hasKal14 = true;
                }

                if (o.Kategorie == Konstanten.KTKaliber_5)
                {
                    hasKal21 = true;
                }

                if (o.Kategorie == Konstanten.KTKaliber_6)
                {
                    hasKal22 = true;
                }

                if (o.Kategorie == Konstanten.KTKaliber_7)
                {
                    hasKal23 = true;
                }

                if (o.Kategorie == Konstanten.KTKaliber_8)
                {
                    hasKal24 = true;
                }

                if (o.Kategorie == Konstanten.KTaX)
                {
                    hasS1 = true;
                }

                if (o.Kategorie == Konstanten.KTaY)
                {
                    hasS2 = true;
                }

                if (o.Kategorie == Konstanten.KTaZ)
                {
                    hasS3 = true;
                }

                if (o.Kategorie == Konstanten.KTmX)
                {
                    hasS4 = true;
                }

                if (o.Kategorie == Konstanten.KTmY)
                {
                    hasS5 = true;
                }

                if (o.Kategorie == Konstanten.KTmZ)
                {
                    hasS6 = true;
                }

            }
            // For example, KTEI without KTEII is a mismatch. All four present is a valid Ex probe.
            // None of them, or one complete pair only, is a valid non-Ex probe.
            if (hasS15R != hasS15L
                || hasS45R != hasS45L)
            {
                IsExProbe = true;
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = UserNotifications.FehlerInExSonde });
            }
            else if (hasS15R && hasS15L && hasS45R && hasS45L)
            {
                IsExProbe = true;
                probeTypeValid = true;
            }
            else
            {
                IsExProbe = false;
                probeTypeValid = true;
            }

            if (hasT401 && hasT402 && hasT403 && hasT404)
            {
                IsT4Probe = true;
            }
            else
            {
                IsT4Probe = false;
            }

            if (hasX && hasY)
            {
                IsXYProbe = true;
            }
            else
            {
                IsXYProbe = false;
            }

            // KAL8 needs all eight calibre categories. The KAL4 test below reads IsKAL8Probe, so
            // this assignment must come first. With categories 1 to 4 only, KAL4 is true; with all
            // eight, KAL8 is true and KAL4 is false.
            if (hasKal11 && hasKal12 && hasKal13 && hasKal14 &&
                hasKal21 && hasKal22 && hasKal23 && hasKal24)
            {
                IsKAL8Probe = true;
            }
            else
            {
                IsKAL8Probe = false;
            }

            if (hasKal11 && hasKal12 && hasKal13 && hasKal14 && !IsKAL8Probe)
            {
                IsKAL4Probe = true;
            }
            else
            {
                IsKAL4Probe = false;
            }

            // IsSincProbe needs all six of KTaX, KTaY, KTaZ, KTmX, KTmY and KTmZ.
            if (hasS1 && hasS2 && hasS3 && hasS4 && hasS5 && hasS6)
            {
                IsSincProbe = true;
            }
            else
            {
                IsSincProbe = false;
            }
        }
        return probeTypeValid;
    }

    /// <summary>
    /// Unlike the other flags, this setter does not broadcast a DeviceInfoMessage.
    /// </summary>
    public bool IsSincProbe { get; set; }

    /// <summary>
    /// Opens the current family as a measurement unit for readout and passes back OpenDevice's
    /// result.
    /// </summary>
    private bool OpenMeasurementUnit()
    {
        DriverContainer dp = new DriverContainer();
        dp.SetBoolean("Stumm", false);
        dp.SetBoolean("NurWenigeParameter", false);
        dp.SetInt32("AktionID", 1);
        dp.SetString("Version", _mStationAccess.Messanlagenversion);

        if (!OpenDevice(dp))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Looks up the proxy for Messanlagenfamilie and initializes its connection with the stored
    /// access parameters and the given program parameters. It then records the device name the
    /// driver reports as Messanlagenversion. A missing list or family is reported to the user
    /// through a message posted via IDispatcher. A failed initialization returns false without a
    /// message from this method.
    /// </summary>
    public bool OpenDevice(DriverContainer programParameter)
    {
        if (DriverProxyList == null)
        {
            _dispatcher.Post(() => _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = "Driver not found!" }));
            return false;
        }

        _driverProxy = DriverProxyList[_mStationAccess.Messanlagenfamilie];
        if (_driverProxy == null)
        {
            _dispatcher.Post(() => _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(UserNotifications.GeraetefamilieNichtGefunden, _mStationAccess.Messanlagenfamilie) }));
            return false;
        }

        if (!_driverProxy.Verbindung.Initialisierung(_mStationAccess.AccessParameter, programParameter))
        {
            return false;
        }

        _driverProxy.Verbindung.AktuelleMessanlagename(out var aktuelleMessanlagename);
        // Because the reported name is stored here, the next OpenProbe or OpenMeasurementUnit
        // sends it as its Version.
        _mStationAccess.Messanlagenversion = aktuelleMessanlagename;
        return true;
    }

    /// <summary>
    /// Finalizes the connection if a proxy is held. The return is true in every case, so callers
    /// cannot tell whether finalization ran.
    /// </summary>
    public bool CloseDevice()
    {
        _driverProxy?.Verbindung.Finalisierung(_mStationAccess.AccessParameter);
        return true;
    }

    /// <summary>
    /// Compares the family case-insensitively with the eight families that LoadDrivers registers
    /// with "ISonde". The families registered with "IMessprojekte" (NMA09, VMGSimulation, VMG14)
    /// return false.
    /// </summary>
    public bool IsProbe
    {
        get
        {
            string mf = _mStationAccess.Messanlagenfamilie.ToUpper();
            return mf == "TORSATRA".ToUpperInvariant() ||
                   mf == "TORSATRASimulation".ToUpperInvariant() ||
                   mf == "GALRALIO-HPG".ToUpperInvariant() ||
                   mf == "GALRALIO-HPGSimulation".ToUpperInvariant() ||
                   mf == "SINC".ToUpperInvariant() ||
                   mf == "SINCSimulation".ToUpperInvariant() ||
                   mf == "NMG-D-K2".ToUpperInvariant() ||
                   mf == "NMG-D-K2Simulation".ToUpperInvariant();
        }
    }

    /// <summary>
    /// Keeps the channels usable in either orientation plus those matching the given one, in their
    /// original order. It does this in two passes, the first to size the array and the second to
    /// fill it. For example, channels Vertikal, Horizontal and VertikalOderHorizontal with
    /// orientation Vertikal give a two-entry request holding the first and third. With a null
    /// channel list, the previous KanalinfosRequest stays.
    /// </summary>
    public void CreateKanalinfosRequest(Orientierung orientation)
    {
        if (Kanalinfos == null)
        {
            return;
        }

        int requestCount = 0;
        for (int i = 0; i < Kanalinfos.Length; i++)
        {
            // && binds tighter than ||, so each clause pairs a channel orientation with the
            // requested orientation.
            if (Kanalinfos[i].Orientierung == Orientierung.VertikalOderHorizontal ||
                Kanalinfos[i].Orientierung == Orientierung.Vertikal && orientation == Orientierung.Vertikal ||
                Kanalinfos[i].Orientierung == Orientierung.Horizontal && orientation == Orientierung.Horizontal)
            {
                requestCount++;
            }
        }

        KanalinfosRequest = new Kanalinfo[requestCount];

        int j = 0;
        // This condition must stay identical to the counting loop, or the array is too short or
        // left with null slots.
        for (int i = 0; i < Kanalinfos.Length; i++)
        {
            if (Kanalinfos[i].Orientierung == Orientierung.VertikalOderHorizontal ||
                Kanalinfos[i].Orientierung == Orientierung.Vertikal && orientation == Orientierung.Vertikal ||
                Kanalinfos[i].Orientierung == Orientierung.Horizontal && orientation == Orientierung.Horizontal)
            {
                KanalinfosRequest[j] = Kanalinfos[i];
                j++;
            }
        }
    }

    /// <summary>
    /// Puts a space before each sensor class name, so two channels give text like " A B". Returns
    /// an empty string before any request exists.
    /// </summary>
    public string KanalinfosRequestSensorsText()
    {
        if (KanalinfosRequest == null)
        {
            return "";
        }
        string textN = "";
        foreach (var info in KanalinfosRequest)
        {
            textN = textN + " " + Sensor.Sensorclasses.GetSensorclass(info.Kategorie).Name;
        }

        return textN;
    }

    /// <summary>
    /// Passes the caller's channel list and callbacks straight to the driver with empty parameters.
    /// The device must already be open.
    /// </summary>
    public bool ReadMValues(int[] messkanaele, CallbackMesswerte CallbackMV, CallbackMeldungen CallbackMsg)
    {
        DriverContainer driverParameter = new DriverContainer();
        return _driverProxy!.Messwerte.LeseMesswerte(messkanaele, driverParameter, CallbackMV, CallbackMsg);
    }

    /// <summary>
    /// Builds the channel list from KanalinfosRequest with -1 appended after the last channel, so
    /// channels 3 and 7 give {3, 7, -1}, and routes readings through CallbackMValues. OpenProbe
    /// must have built KanalinfosRequest first. The fields set here are static, so a second call
    /// replaces the callback of the first.
    /// </summary>
    public bool ReadAllMValues(CallbackSensors Callback)
    {
        _callbackSensors = Callback;
        _messkanaele = new int[KanalinfosRequest.Length + 1];
        for (var i = 0; i < KanalinfosRequest.Length; i++)
        {
            _messkanaele[i] = KanalinfosRequest[i].Messkanal;
        }
        _messkanaele[KanalinfosRequest.Length] = -1;

        var driverParameter = new DriverContainer();
        return _driverProxy!.Messwerte.LeseMesswerte(_messkanaele, driverParameter, CallbackMValues, CallbackMessages);
    }

    /// <summary>
    /// Finds the position of the record's channel in _messkanaele and passes it to the registered
    /// callback; that position is also the index into KanalinfosRequest. Records for other channels
    /// are dropped. Always returns true to the driver. For example, with {3, 7, -1} a record for
    /// channel 7 reaches the callback as index 1.
    /// </summary>
    public bool CallbackMValues(SELDANOR.Drivers.MesswertRec messwertRec, bool mitMesswert)
    {
        int sensorIndex = -1;
        for (int i = 0; i < _messkanaele.Length; i++)
        {
            if (messwertRec.Messkanal == _messkanaele[i])
            {
                sensorIndex = i;
                break;
            }
        }

        if (sensorIndex >= 0)
        {
            _callbackSensors!(sensorIndex, messwertRec);
        }

        return true;
    }

    /// <summary>
    /// Driver messages during a read are accepted without any action.
    /// </summary>
    public bool CallbackMessages(SELDANOR.Drivers.MeldungRec meldungRec)
    {
        return true;
    }

    /// <summary>
    /// Makes _currentSensor the series' sensor of this type, adding one when the series lacks it.
    /// Values for a sensor the project did not list are therefore still stored.
    /// </summary>
    private static void SetSensor(Sensortyp sensortyp)
    {
        _currentSensor = _currentMSeries!.Sensors.GetSensor(sensortyp);
        if (_currentSensor == null)
        {
            _currentSensor = new Sensor(sensortyp);
            _currentMSeries.Sensors.Add(_currentSensor);
        }
    }

    private static void SaveMinMaxTiefe(double Tiefe)
    {
        if (Tiefe < _minTiefe)
        {
            _minTiefe = Tiefe;
        }

        if (Tiefe > _maxTiefe)
        {
            _maxTiefe = Tiefe;
        }
    }
    /// <summary>
    /// Called by the driver for each stored value during ReadoutAsync. It maps the record's
    /// category to a sensor, scales E and L readings by unit, and writes the value into the row for
    /// its depth and pass. It returns false when no series is set or the depth has no row. Records
    /// without a value return true and change nothing. Unknown categories clear _currentSensor, so
    /// nothing is stored for them.
    /// </summary>
    public static bool CallbackMValuesMUnit(SELDANOR.Drivers.MesswertRec messwertRec, bool mitMesswert)
    {
        if (_currentMSeries == null) return false;

        if (!mitMesswert) return true;

        double multiplier = 1;
        switch (messwertRec.Kategorie)
        {
            case Konstanten.KTA:
                SetSensor(Sensortyp.A);
                break;
            case Konstanten.KTB:
                SetSensor(Sensortyp.B);
                break;
            case Konstanten.KTBII:
                SetSensor(Sensortyp.BII);
                break;
            case Konstanten.KTH:
                SetSensor(Sensortyp.H);
                break;
            case Konstanten.KTHII:
                SetSensor(Sensortyp.HII);
                break;
            case Konstanten.KTT:
                SetSensor(Sensortyp.T);
                break;
            case Konstanten.KTX:
                SetSensor(Sensortyp.X);
                break;
            case Konstanten.KTY:
                SetSensor(Sensortyp.Y);
                break;
            case Konstanten.KTD:
                SetSensor(Sensortyp.D);
                break;
            case Konstanten.KTI:
                SetSensor(Sensortyp.I);
                break;
            case Konstanten.KTE:
                SetSensor(Sensortyp.E);
                // E and L readings are scaled by unit: 250 in mm gives 0.25, and 40 in cm gives
                // 0.4. Any other unit keeps the multiplier at 1.
                if (messwertRec.Einheit == "µm")
                {
                    multiplier = 0.000001;
                }

                if (messwertRec.Einheit == "mm")
                {
                    multiplier = 0.001;
                }

                if (messwertRec.Einheit == "cm")
                {
                    multiplier = 0.01;
                }

                if (messwertRec.Einheit == "dm")
                {
                    multiplier = 0.1;
                }
                break;
            case Konstanten.KTL:
                SetSensor(Sensortyp.L);
                if (messwertRec.Einheit == "µm")
                {
                    multiplier = 0.000001;
                }

                if (messwertRec.Einheit == "mm")
                {
                    multiplier = 0.001;
                }

                if (messwertRec.Einheit == "cm")
                {
                    multiplier = 0.01;
                }

                if (messwertRec.Einheit == "dm")
                {
                    multiplier = 0.1;
                }
                break;
            case Konstanten.KTS:
                SetSensor(Sensortyp.S);
                break;
            case Konstanten.KTV:
                SetSensor(Sensortyp.V);
                break;
            case Konstanten.KTKaliber_1:
                SetSensor(Sensortyp.K1);
                break;
            case Konstanten.KTKaliber_2:
                SetSensor(Sensortyp.K2);
                break;
            case Konstanten.KTKaliber_3:
                SetSensor(Sensortyp.K3);
                break;
            case Konstanten.KTKaliber_4:
                SetSensor(Sensortyp.K4);
                break;
            case Konstanten.KTKaliber_5:
                SetSensor(Sensortyp.K5);
                break;
            case Konstanten.KTKaliber_6:
                SetSensor(Sensortyp.K6);
                break;
            case Konstanten.KTKaliber_7:
                SetSensor(Sensortyp.K7);
                break;
            case Konstanten.KTKaliber_8:
                SetSensor(Sensortyp.K8);
                break;
            default:
                _currentSensor = null;
                break;
        }

        // m is the scaled value. The zero point chosen below is subtracted from it before storage.
        var m = multiplier * messwertRec.Messwert;

        // H and HII values count toward orientation before the sensor and record-type checks.
        // Every such record is counted, including zero-point records.
        if (messwertRec.Kategorie == Konstanten.KTH || messwertRec.Kategorie == Konstanten.KTHII)
        {
            _summeH += Math.Abs(m);
            _anzahlH += 1;
        }

        double nullpunkt;
        // Only S values are zero-corrected, using the last zero-point record seen in this import.
        // After a zero point of 0.02, a reading of 0.15 is stored as 0.13. Values read before any
        // zero point use 0, which ReadoutAsync sets.
        if (messwertRec.Kategorie == Konstanten.KTS)
        {
            nullpunkt = _nullpunktS;
        }
        else
        {
            nullpunkt = 0;
        }

        if (_currentSensor != null)
        {
            // Rows exist only for depths that CreateEmptyMValueRows created. A depth without a row
            // makes the callback return false.
            var currentMValueRow = _currentMSeries.MValues.Row(messwertRec.Tiefe);
            if (currentMValueRow == null)
            {
                return false;
            }

            // Normal and turnover records with the same pass number go to the same pass slot, 1 to
            // 4. Each stored pass value also widens the recorded depth range.
            switch (messwertRec.Messungtyp)
            {
                case Konstanten.MTMessdurchlauf1:
                case Konstanten.MTMessdurchlaufUM1:
                    currentMValueRow.SetValue(1, _currentSensor.Sensortyp, m - nullpunkt);
                    SaveMinMaxTiefe(messwertRec.Tiefe);
                    break;
                case Konstanten.MTMessdurchlauf2:
                case Konstanten.MTMessdurchlaufUM2:
                    currentMValueRow.SetValue(2, _currentSensor.Sensortyp, m - nullpunkt);
                    SaveMinMaxTiefe(messwertRec.Tiefe);
                    break;
                case Konstanten.MTMessdurchlauf3:
                case Konstanten.MTMessdurchlaufUM3:
                    currentMValueRow.SetValue(3, _currentSensor.Sensortyp, m - nullpunkt);
                    SaveMinMaxTiefe(messwertRec.Tiefe);
                    break;
                case Konstanten.MTMessdurchlauf4:
                case Konstanten.MTMessdurchlaufUM4:
                    currentMValueRow.SetValue(4, _currentSensor.Sensortyp, m - nullpunkt);
                    SaveMinMaxTiefe(messwertRec.Tiefe);
                    break;
                // Record types 41 and 42 fill the sensor's two control measurements and are
                // skipped for line measurement programs. _currentMessprojekt must be set before
                // these records arrive.
                case 41:
                    {
                        if (_currentMessprojekt!.Datentyp == SELDANOR.Drivers.MPDatentyp.Linienmessprogramm)
                        {
                            break;
                        }

                        _currentSensor.ControlMeasurement1 = m - nullpunkt;
                        break;
                    }
                case 42:
                    {
                        if (_currentMessprojekt!.Datentyp == SELDANOR.Drivers.MPDatentyp.Linienmessprogramm)
                        {
                            break;
                        }

                        _currentSensor.ControlMeasurement2 = m - nullpunkt;
                        break;
                    }
                // A zero-point record is stored, uncorrected, only for category S; zero points of
                // other categories are dropped. Record types not listed here are ignored.
                case Konstanten.MTNullpunkt:
                    if (messwertRec.Kategorie == Konstanten.KTS)
                    {
                        _nullpunktS = m;
                    }
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Asks the probe for its control elements and sets the illumination and side-view flags from
    /// IDs 1 and 2, the IDs the later commands pass to SteuerelementAusfuehren. Both flags are
    /// cleared first, so a probe without these controls, or a failed read, leaves them false.
    /// Returns the illumination flag. Without a probe it returns false and leaves the flags
    /// unchanged.
    /// </summary>
    public bool CheckVideoExists()
    {
        bool found = false;
        if ((_driverProxy != null) && (_driverProxy.Sonde != null))
        {
            HasVideoIlumination = false;
            HasSideViewAdaptor = false;
            if (_driverProxy.Sonde.LeseSteuerelemente(out var steuerelementes))
            {
                if (steuerelementes != null)
                {
                    for (int i = 0; i < steuerelementes.Length; i++)
                    {
                        if (steuerelementes[i].SteuerelementID == 1)
                        {
                            HasVideoIlumination = true;
                        }

                        if (steuerelementes[i].SteuerelementID == 2)
                        {
                            HasSideViewAdaptor = true;
                        }
                    }
                }
                found = HasVideoIlumination;
            }
        }
        return found;
    }

    /// <summary>
    /// Sends the level to control 1 at once, bypassing the command queue. Ignored when the probe
    /// has no illumination.
    /// </summary>
    public void SetIllumination(int illumination)
    {
        if (HasVideoIlumination)
        {
            _driverProxy!.Sonde.SteuerelementAusfuehren(1, illumination.ToString());
        }
    }

    /// <summary>
    /// Queued form of SetIllumination. The parameter must be a boxed int, or the cast throws.
    /// </summary>
    private bool SetIlluminationCommand(object illumination)
    {
        int l = (int)illumination;

        if (!HasVideoIlumination)
        {
            return false;
        }

        _driverProxy!.Sonde.SteuerelementAusfuehren(1, l.ToString());
        return true;
    }

    /// <summary>
    /// Queues the reset command twice, each with a placeholder parameter because the command
    /// ignores its argument, so two resets run when the queue is drained.
    /// </summary>
    public void ResetT4Position()
    {
        _commandStack.Enqueue(ResetT4PositionCommand);
        _parameterStack.Enqueue(new object());//dummy
        _commandStack.Enqueue(ResetT4PositionCommand);
        _parameterStack.Enqueue(new object());//dummy
    }

    /// <summary>
    /// Sends control 4 and, if that fails, retries back-to-back until 8 seconds have passed.
    /// Success sets the T4 state to Neutral, which may trigger the 7-second wait message.
    /// </summary>
    private bool ResetT4PositionCommand(object dummy)
    {
        bool result = false;
        result = _driverProxy!.Sonde.SteuerelementAusfuehren(4, "");
        if (!result)
        {
            var maxTime = System.DateTime.Now.AddSeconds(8);

            while (maxTime > DateTime.Now)
            {
                result = _driverProxy.Sonde.SteuerelementAusfuehren(4, "");
                if (result)
                {
                    break;
                }
            }
        }

        if (result)
        {
            SetT4SensorsState(T4SensorsStates.Neutral);
        }
        return result;
    }

    /// <summary>
    /// Only queues the move; it runs when ExecuteNextCommand or ExecuteAllCommands reaches it. The
    /// diameter is boxed as a double, the type SetT4PositionCommand casts it back to.
    /// </summary>
    public void SetT4Position(double diameter)
    {
        _commandStack.Enqueue(SetT4PositionCommand);
        _parameterStack.Enqueue(diameter);
    }

    /// <summary>
    /// Sends the diameter to control 3 and, on failure, retries every 500 ms for up to 8 seconds,
    /// blocking the calling thread meanwhile. On success, a diameter up to 54 selects Neutral and
    /// anything larger selects WithElectricalContact; 54 gives Neutral and 54.5 gives
    /// WithElectricalContact.
    /// </summary>
    private bool SetT4PositionCommand(object diameter)
    {
        bool result = false;
        double d = (double)diameter;
        // The first attempt formats with the invariant culture, so 54.5 is sent as "54.5" whatever
        // the system locale.
        result = _driverProxy!.Sonde.SteuerelementAusfuehren(3, d.ToString(CultureInfo.InvariantCulture));

        if (!result)
        {
            DateTime maxTime = DateTime.Now;

            maxTime = maxTime.AddSeconds(8);
            while (maxTime > DateTime.Now)
            {
                result = _driverProxy.Sonde.SteuerelementAusfuehren(3, d.ToString());
                if (result)
                {
                    break;
                }

                Thread.Sleep(500);
            }
        }

        if (result)
        {
            if (d <= 54)
            {
                SetT4SensorsState(T4SensorsStates.Neutral);
            }
            else
            {
                SetT4SensorsState(T4SensorsStates.WithElectricalContact);
            }
        }
        return result;
    }

    /// <summary>
    /// Sends the button's enum number to control 2 at once when a side-view adaptor is present.
    /// </summary>
    public void SetSeitblickadapter(SBAButton btn)
    {
        if (HasSideViewAdaptor)
        {
            _driverProxy!.Sonde.SteuerelementAusfuehren(2, ((int)btn).ToString());
        }
    }

    /// <summary>
    /// Queued form of SetSeitblickadapter. The parameter must be a boxed SBAButton.
    /// </summary>
    private bool SetSeitblickadapterCommand(object button)
    {
        SBAButton sbaButton = (SBAButton)button;

        if (!HasSideViewAdaptor)
        {
            return false;
        }

        _driverProxy!.Sonde.SteuerelementAusfuehren(2, ((int)sbaButton).ToString());
        return true;
    }

    /// <summary>
    /// True once the family holds any text other than an empty string.
    /// </summary>
    public bool Defined()
    {
        return _mStationAccess.Messanlagenfamilie != "";
    }

    /// <summary>
    /// The signature shared by every queued command: the boxed parameter goes in and success comes
    /// out.
    /// </summary>
    private delegate bool CommandDelegate(object obj);

    /// <summary>
    /// Member names must equal the command method names that ExecuteNextCommand matches. None is
    /// what an empty queue reports.
    /// </summary>
    private enum CommandIDs
    {
        Unknown = 0,
        SetIlluminationCommand = 1,
        SetT4PositionCommand = 2,
        ResetT4PositionCommand = 3,
        SetSeitblickadapterCommand = 4,
        None = 999
    }

    /// <summary>
    /// Imports the selected measurement projects from the unit into the local data store, one
    /// MSeries per project. The device is opened and put into import mode, and its clock may be
    /// synced. Each project is then matched to a project, measuring point and series, filled
    /// through CallbackMValuesMUnit and saved. A failure in one project is logged and the loop
    /// moves on, so the method returns true even if every project failed; false means opening
    /// failed or an exception escaped the loop. Import mode is ended and the device closed on every
    /// path.
    /// </summary>
    public async Task<bool> ReadoutAsync(Guid companyGlobalId, ReadoutData readoutData, SELDANOR.Drivers.Messprojekt[] selectedMessprojekte)
    {
        try
        {
            if (!OpenMeasurementUnit())
            {
                _logger.Warn("Open measurement unit failed.");
                return false;
            }

            // Set measurement device to data import modus (performance)
            _driverProxy?.Transaktion?.Transaktion(SELDANOR.Drivers.Konstanten.zsEinlesenStart);
            try
            {
                DateTime computerzeit = new DateTime();
                string aktuelleMessanlagename;
                _driverProxy!.Verbindung.AktuelleMessanlagename(out aktuelleMessanlagename);

                bool mnHatZeit, mnHatZeitSetzen;
                _driverProxy.Eigenschaften.Eigenschaftvorhanden(aktuelleMessanlagename, Konstanten.egLeseZeit, out mnHatZeit);
                _driverProxy.Eigenschaften.Eigenschaftvorhanden(aktuelleMessanlagename, Konstanten.egSetzeZeit, out mnHatZeitSetzen);

                // Clock sync needs both the device's set-time capability and the caller's choice
                // in readoutData. When the difference computed here exceeds MaxSekundenDiff, the
                // device is set to the current PC time, which is also stored back into
                // readoutData.
                if (mnHatZeitSetzen && readoutData.SyncDeviceClock)
                {
                    TimeSpan diff = (computerzeit > readoutData.Computerzeit) ?
                             computerzeit - readoutData.Computerzeit :
                             readoutData.Computerzeit - computerzeit;
                    if (diff.TotalSeconds > MaxSekundenDiff)
                    {
                        readoutData.Computerzeit = DateTime.Now;
                        if (_driverProxy.Zeit.SetzeZeit(readoutData.Computerzeit))
                        {
                            _logger.Info($"Set time of device to {readoutData.Computerzeit} successful.");
                        }
                        else
                        {
                            _logger.Warn($"Set time of device to {readoutData.Computerzeit} failed.");
                        }
                    }
                    else
                    {
                        _logger.Info($"Set time of device skipped. Time diff {diff.TotalSeconds}s too small.");
                    }
                }

                // Turns driver progress windows on for the import.
                _wartenfensterCallbackActive = true;

                int totalNumberOfMessprojekts = selectedMessprojekte.Count();
                double currentNumberOfMessprojekt = 0;

                Stopwatch stopWatch = new Stopwatch();

                foreach (var messprojekt in selectedMessprojekte)
                {
                    stopWatch.Restart();
                    try
                    {
                        // Unnamed projects and Datalogger projects are skipped. The finally block
                        // below still counts them.
                        if (string.IsNullOrEmpty(messprojekt.Name))
                        {
                            _logger.Error($"Import of measurement skipped. Name missing.");
                            continue;
                        }
                        _logger.Info($"Import of measurement '{messprojekt.Name}' started.");

                        if (messprojekt.Datentyp == SELDANOR.Drivers.MPDatentyp.Datalogger)
                        {
                            _logger.Warn($"Import of measurement '{messprojekt.Name}' skipped. Data type {messprojekt.Datentyp} not supported.");
                            continue;
                        }

                        var projectDataService = NinjectKernel.GetStandardKernel().Get<IProjectDataService>();
                        var projects = await projectDataService.GetAsync(companyGlobalId, true);
                        // Projects are matched by name among non-deleted ones.
                        var project = projects.FirstOrDefault(x => !x.Deleted && x.Name == messprojekt.ProjektName);

                        if(project == null)
                        {
                            _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = $"Projekt für {messprojekt.Name} nicht gefunden." });
                        }

                        // With device project support, the device's description fills an empty
                        // local description and the project is saved.
                        if (readoutData.ProjektUnterstuetzung)
                        {
                            if (string.IsNullOrEmpty(project!.Description))
                            {
                                project.Description = messprojekt.ProjektBeschreibung;
                            }

                            await projectDataService.SaveAsync(project, false, false, null);
                        }

                        var mLevelDataService = NinjectKernel.GetStandardKernel().Get<IMLevelDataService>();
                        var mLevels = await mLevelDataService.GetAsync(companyGlobalId, project!.GlobalId, true);
                        // Measuring points are matched by name within the project. A missing one
                        // is created and saved at once so the series can reference its GlobalId.
                        var mLevel = mLevels.FirstOrDefault(x => !x.Deleted && x.Name == messprojekt.MesspegelName);

                        if(mLevel == null)
                        {
                            _logger.Info($"Measuring point '{messprojekt.MesspegelName}' not found. Creating new one.");
                            mLevel = new MLevel() { CompanyGlobalId = companyGlobalId, ProjectGlobalId = project.GlobalId } ;
                            mLevel.GlobalId = Guid.NewGuid();
                            mLevel.Name = messprojekt.MesspegelName;

                            await mLevelDataService.SaveAsync(mLevel, false, false, null);
                        }

                        // Device values fill only empty fields: an empty description, an
                        // orientation still set to VertikalOderHorizontal, and an empty prefix.
                        // Existing local values are kept.
                        if (readoutData.Messpegelunterstuetzung)
                        {
                            if (string.IsNullOrEmpty(mLevel.Description))
                            {
                                mLevel.Description = messprojekt.MesspegelBeschreibung;
                            }

                            if (mLevel.Orientation == Orientierung.VertikalOderHorizontal)
                            {
                                mLevel.Orientation = messprojekt.MesspegelOrientierung;
                            }

                            if (mLevel.Praefix == "")
                            {
                                mLevel.Praefix = messprojekt.MesspegelPraefix;
                            }

                            await mLevelDataService.SaveAsync(mLevel, false, false, null);
                        }

                        var mSeriesDataService = NinjectKernel.GetStandardKernel().Get<IMSeriesDataService>();
                        var mSeriesCollection = await mSeriesDataService.GetAsync(companyGlobalId, project!.GlobalId, mLevel!.GlobalId, true);
                        // Series are matched by name with no Deleted filter, so a deleted series
                        // of the same name is reused and undeleted instead of duplicated.
                        var mSeries = mSeriesCollection.FirstOrDefault(x => x.Name == messprojekt.Name);

                        if (mSeries == null)
                        {
                            mSeries = new MSeries() { CompanyGlobalId = companyGlobalId, ProjectGlobalId = project.GlobalId, MLevelGlobalId = mLevel.GlobalId };
                            mSeries.GlobalId = Guid.NewGuid();
                            mSeries.Name = messprojekt.Name;
                        }

                        if (mSeries.Deleted)
                        {
                            var company = NinjectKernel.GetStandardKernel().Get<ICompanyDataService>().Get(companyGlobalId);
                            mSeries.Undelete(company.SyncReplica, project.SyncKnowledgeInclinoData);
                        }

                        // Metadata always comes from the device, and sensors and values are
                        // replaced, so importing the same project again overwrites the stored
                        // series.
                        mSeries.Date = messprojekt.Zeit;
                        mSeries.Orientation = messprojekt.MessreiheOrientierung;
                        mSeries.Description = messprojekt.MessreiheBeschreibung;
                        mSeries.User = messprojekt.MessreiheSachbearbeiter;
                        mSeries.Depth = messprojekt.Messlaenge;
                        mSeries.StepLength = messprojekt.Schrittlaenge;
                        mSeries.MeasuringSequence = messprojekt.Messfolge;
                        mSeries.Sensors = new Sensors();
                        mSeries.MValues = new MValues();

                        if (messprojekt.Sensoren != null)
                        {
                            // Each device sensor number is used as an index into the array
                            // Enum.GetValues returns, which is ordered by underlying value; 0
                            // picks the lowest Sensortyp value. An index past the end throws, and
                            // the project is logged as failed.
                            var sensorTypeEnum = System.Enum.GetValues(typeof(Sensortyp));
                            foreach (var sensor in messprojekt.Sensoren)
                            {
                                var s = new Sensor((Sensortyp)sensorTypeEnum.GetValue(sensor)!);
                                mSeries.Sensors.Add(s);
                            }
                        }

                        // Line measurement programs never carry a turnover type. Other projects
                        // use the device's turnover type only when turnover measurement is
                        // flagged.
                        if (messprojekt.Datentyp == SELDANOR.Drivers.MPDatentyp.Linienmessprogramm)
                        {
                            mSeries.TurnoverType = SELDANOR.Drivers.MPUmschlagtyp.usKeiner;
                        }
                        else
                        {
                            if (messprojekt.Umschlagmessung)
                            {
                                mSeries.TurnoverType = messprojekt.Umschlagtyp;
                            }
                            else
                            {
                                mSeries.TurnoverType = SELDANOR.Drivers.MPUmschlagtyp.usKeiner;
                            }
                        }

                        // The static callback reads these fields. They must be set, and the
                        // accumulators reset, before LeseMesswerte, or values from the previous
                        // project would carry into this one.
                        _currentMessprojekt = messprojekt;
                        _currentMSeries = mSeries;

                        _nullpunktS = 0;
                        _summeH = 0;
                        _anzahlH = 0;

                        // Rows must exist before reading, because the callback rejects depths that
                        // have no row.
                        _currentMSeries.CreateEmptyMValueRows();
                        // Selects the project on the device by project, measuring point and series
                        // name. The values read next come from this selection.
                        if (!_driverProxy!.Messprojekte.SetzeMessprojekt(messprojekt.ProjektName, messprojekt.MesspegelName, messprojekt.Name))
                        {
                            _logger.Warn($"Import of measurement '{messprojekt.Name}' failed. Set import measurement in device failed.");
                            continue;
                        }

                        // Reads stored values from index 0 up to the project's Anzahl. Each value
                        // passes through CallbackMValuesMUnit.
                        if (!_driverProxy.Messwertspeicher.LeseMesswerte(0, messprojekt.Anzahl, CallbackMValuesMUnit))
                        {
                            _logger.Warn($"Import of measurement '{messprojekt.Name}' failed. Read measured values from device failed.");
                            continue;
                        }

                        // A project with no sensors after reading is not saved.
                        if (_currentMSeries.Sensors == null || _currentMSeries.Sensors.Count == 0)
                        {
                            _logger.Warn($"Import of measurement '{messprojekt.Name}' failed. No sensors found.");
                            continue;
                        }

                        // A series with no category 1004/1005 readings has nothing to average, so
                        // it defaults to vertical orientation.
                        if (_anzahlH == 0)
                        {
                            _currentMSeries.Orientation = Orientierung.Vertikal;
                        }
                        else
                        {
                            // The mean absolute value of the category 1004/1005 readings sets the
                            // series orientation against √2/2 ≈ 0.7071. For example, a sum of 14.2
                            // over 20 readings gives 0.71, which is vertical; a sum of 12.0 over 20
                            // gives 0.60, which is horizontal.
                            if (_summeH / _anzahlH >= Math.Sqrt(2) / 2)
                            {
                                _currentMSeries.Orientation = Orientierung.Vertikal;
                            }
                            else
                            {
                                _currentMSeries.Orientation = Orientierung.Horizontal;
                            }
                        }
                        // The evaluation method and pointer completion are derived after the
                        // orientation is fixed, and then the series is saved. The save outcome is
                        // only logged.
                        mSeries.DetectBestEvaluationMethod();
                        mSeries.SetZeigerComplete();
                        var result = await mSeriesDataService.SaveAsync(mSeries, false, true, null);
                        switch (result.ResultType)
                        {
                            case ResultTypes.Success:
                                _logger.Info($"Import of measurement '{messprojekt.Name}' successful. ({stopWatch.ElapsedMilliseconds}ms)");
                                break;
                            case ResultTypes.Error:
                                _logger.Error(result.Exception, $"Import of measurement '{messprojekt.Name}' failed. Save failed. ({stopWatch.ElapsedMilliseconds}ms)");
                                break;
                            default:
                                _logger.Error($"Import of measurement '{messprojekt.Name}' failed. Save failed with result {result.ResultType}. ({stopWatch.ElapsedMilliseconds}ms)");
                                break;
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Import of measurement {messprojekt.Name} failed. Fatal error.");
                        continue;
                    }
                    finally
                    {
                        currentNumberOfMessprojekt++;
                    }
                }
                return true;
            }
            finally
            {
                // Runs whether the loop finishes or throws. It closes the progress dialog and ends
                // import mode before the outer finally closes the device.
                _wartenfensterCallbackActive = true;
                NinjectKernel.GetStandardKernel().Get<IMessageBox>().CloseProgressDialogAsync(string.Empty, 0);
                // Set measurement device to offline mode
                _driverProxy?.Transaktion?.Transaktion(SELDANOR.Drivers.Konstanten.zsEinlesenEnde);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Readout FAILED. ");
            _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = ex.Message });
        }
        finally
        {
            CloseDevice();
        }
        // Reached only after the outer catch has handled an exception.
        return false;
    }

    /// <summary>
    /// The first step of a readout. It opens the unit, queries its capabilities, clock and stored
    /// measurement projects, and packs them into ReadoutData for the user's selection and for
    /// ReadoutAsync. If the device lacks project or measuring-point support, a local project or
    /// level must be selected; otherwise an error is sent and null returned. A false from the time
    /// or project read skips the later steps, and the object is returned with those fields unset.
    /// Import mode is ended and the device closed on every path.
    /// </summary>
    public ReadoutData? ReadMeasurementUnit(Project? selectedProject, MLevel[] mLevelsInSelectedProject, MLevel? selectedMLevel)
    {
        ReadoutData readoutData = new ReadoutData();

        try
        {
            bool result = OpenMeasurementUnit();
            if (!result)
            {
                _logger.Warn("Open measurement unit failed.");
                return null;
            }

            // Set measurement device to data import modus (performance)
            _driverProxy?.Transaktion?.Transaktion(SELDANOR.Drivers.Konstanten.zsEinlesenStart);
            try
            {
                DateTime messanlagezeit = new DateTime();
                string aktuelleMessanlagename;
                _driverProxy!.Verbindung.AktuelleMessanlagename(out aktuelleMessanlagename);

                bool mnHatZeit, mnHatZeitSetzen, mnProjektUnterstuetzung, mnMesspegelUnterstuetzung;
                _driverProxy.Eigenschaften.Eigenschaftvorhanden(aktuelleMessanlagename, Konstanten.egLeseZeit, out mnHatZeit);
                _driverProxy.Eigenschaften.Eigenschaftvorhanden(aktuelleMessanlagename, Konstanten.egSetzeZeit, out mnHatZeitSetzen);
                _driverProxy.Eigenschaften.Eigenschaftvorhanden(aktuelleMessanlagename, Konstanten.egProjektUnterstuetzung, out mnProjektUnterstuetzung);
                if (!mnProjektUnterstuetzung && selectedProject == null)
                {
                    _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = UserNotifications.CreateProject });
                    return null;
                }

                _driverProxy.Eigenschaften.Eigenschaftvorhanden(aktuelleMessanlagename, Konstanten.egMesspegelUnterstuetzung, out mnMesspegelUnterstuetzung);
                if (!mnMesspegelUnterstuetzung && selectedMLevel == null)
                {
                    _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = UserNotifications.CreateMLevel });
                    return null;
                }

                if (result)
                {
                    if (mnHatZeit)
                    {
                        result = _driverProxy.Zeit.LeseZeit(out messanlagezeit);
                    }
                    else
                    {
                        // Without a readable clock, the device time is reported as DateTime(0),
                        // the zero tick value.
                        messanlagezeit = new DateTime(0);
                    }
                }

                SELDANOR.Drivers.Messprojekt[] messprojekts = null;
                if (result)
                {
                    result = _driverProxy.Messprojekte.LeseMessprojekte(out messprojekts);

                    if (messprojekts == null || messprojekts.Length == 0)
                    {
                        _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = UserNotifications.KeineMessprojekteVorhanden });
                        return null;
                    }
                }
                if (result)
                {
                    readoutData.Messanlageversion = aktuelleMessanlagename;
                    readoutData.Messanlagezeit = messanlagezeit;

                    DateTime computerTime = DateTime.Now;
                    readoutData.Computerzeit = computerTime;
                    
                    // Syncing is offered only when the device can both read and set its time.
                    readoutData.SyncDeviceClockEnabled = mnHatZeit && mnHatZeitSetzen;
                    readoutData.ProjektUnterstuetzung = mnProjektUnterstuetzung;
                    readoutData.Messpegelunterstuetzung = mnMesspegelUnterstuetzung;
                    // The local selections are passed on only where the device cannot supply
                    // projects or measuring points itself.
                    if (!mnProjektUnterstuetzung)
                    {
                        readoutData.SelectedProject = selectedProject;
                    }

                    if (!mnMesspegelUnterstuetzung)
                    {
                        readoutData.SelectedMLevel = selectedMLevel;
                        readoutData.MLevelsInSelectedProject = mLevelsInSelectedProject;
                    }
                    readoutData.Messprojekte = messprojekts;
                }
            }
            finally
            {
                // Set measurement device to offline mode
                _driverProxy?.Transaktion?.Transaktion(SELDANOR.Drivers.Konstanten.zsEinlesenEnde);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Readout FAILED. ");
            _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = ex.Message });
            return null;
        }
        finally
        {
            // The device is closed on every path; a failed read returns null, not the partially
            // filled data object.
            CloseDevice();
        }
        return readoutData;
    }
}
