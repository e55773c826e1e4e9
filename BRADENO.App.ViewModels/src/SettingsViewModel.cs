/*
 * Backs a settings page. It loads the stored Configuration, wraps each driver from the driver
 * service in a nested view model, and exposes the chosen driver's access parameters as bindable
 * option lists, labels and visibility flags. The expected order is LoadConfig, then
 * LoadDriverAsync, which loads the drivers, fills the driver list and snapshots the starting
 * values into the Original properties. Choosing a driver rebuilds every driver-specific option
 * from that driver's parameter structure, seeded from the saved access parameters or from the
 * structure's defaults. Each later edit writes straight into the selected driver's AccessParameter
 * container. The save command pushes that container to the driver service, copies the accepted
 * values back into the configuration and stores it, while simple settings read and write the
 * Configuration object directly.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using NLog;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.DataService;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using SELDANOR.Drivers;
using SELDANOR.Bluetooth;
using System.Collections;
using Ninject;

namespace BRADENO.App.ViewModels
{
    /// <summary>
    /// Keeps _config as shared state that most properties read and write directly, so LoadConfig
    /// must have run before the page is bound. Edited tracks unsaved changes. The Original
    /// properties hold the values captured at the last load or save.
    /// </summary>
    public class SettingsViewModel : PageViewModelBase
    {
        /// <summary>
        /// The four services are set only by the injecting constructor. With the parameterless
        /// constructor they stay null, and LoadDriverAsync then returns early because the driver
        /// service is missing.
        /// </summary>
        private readonly IMessenger _messenger;
        private readonly IDispatcher _dispatcher;
        private readonly IDriverService _driverService;
        private readonly IConfigurationDataService _configurationDataService;
        /// <summary>
        /// Null until LoadConfig runs and replaced only there. The save command writes the device
        /// settings into this same instance before storing it.
        /// </summary>
        private Configuration _config;
        /// <summary>
        /// Named logger that receives the configuration load failure, the Bluetooth scan failures
        /// and the language read and write errors.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger("SettingsViewModel");

        /// <summary>
        /// MV
        /// </summary>
        public class DriverProxyViewModel
        {
            /// <summary>
            /// Null only when the parameterless constructor was used. Anzeigename and Name guard
            /// against that by returning the text NULL, while Parameterstruktur and the access
            /// properties do not check it.
            /// </summary>
            public readonly DriverProxy DriverProxy;
            /// <summary>
            /// Each wrapper owns its own access object, so edits to one driver's parameters stay
            /// separate from the others until the save copies the selected one into the driver
            /// service.
            /// </summary>
            public readonly SELDANOR.Drivers.MStationAccess MStationAccess = new SELDANOR.Drivers.MStationAccess();

            //Konstruktor
            public DriverProxyViewModel()
            {                
            }
            
            /// <summary>
            /// Presets this driver's access object. The family is the driver name, and the version
            /// is the display form of the last entry in the driver's supported-version list. The
            /// access parameters are filled with their defaults, using the whole driver list for
            /// that lookup.
            /// </summary>
            public DriverProxyViewModel(DriverProxy driverProxy, DriverProxyList driverProxyList)
            {
                DriverProxy = driverProxy;

                MStationAccess.Messanlagenfamilie = driverProxy.DriverName;
                driverProxy.Messanlagen.UnterstuetzteMessanlagen(out Messanlageversion[] versions);
                // The internal name of the final supported version is converted to its display
                // form, so a driver that lists several versions starts on the last one in its
                // list.
                MStationAccess.Messanlagenversion = driverProxy.VersionenAnzeigeNachInternername(versions.LastOrDefault().Name);
                MStationAccess.DefaultAccessParameter(driverProxyList, MStationAccess.AccessParameter);
            }

            /// <summary>
            /// Asks the driver for its family info on every read; nothing is cached, so each
            /// binding refresh queries the driver again.
            /// </summary>
            public string Anzeigename
            {
                get
                {
                    if (DriverProxy == null)
                        return "NULL";

                    DriverProxy.Messanlagen.Messanlagenfamilie(out Messanlagenfamilieninfo familie);
                    return familie.Anzeigename;
                }
            }

            /// <summary>
            /// This is the value the outer view model compares with its fixed driver names to
            /// decide which parameter groups a driver shows.
            /// </summary>
            public string Name
            {
                get
                {
                    if (DriverProxy == null)
                        return "NULL";

                    DriverProxy.Messanlagen.Messanlagenfamilie(out Messanlagenfamilieninfo familie);
                    return familie.Name;
                }
            }

            public string Messanlagenfamilie
            {
                get
                {
                    if (MStationAccess == null)
                        return "NULL";

                    return MStationAccess.Messanlagenfamilie;
                }
            }

            public string Messanlagenversion
            {
                get
                {
                    if (MStationAccess == null)
                        return "NULL";

                    return MStationAccess.Messanlagenversion;
                }
            }

            /// <summary>
            /// The getter hands out the live container, so the outer setters change it in place.
            /// The setter replaces it only when the new container has the same number of entries,
            /// and otherwise drops the assignment without notice. For example, a saved container
            /// with six entries replaces a six-entry default, while one with five entries leaves
            /// the defaults in place.
            /// </summary>
            public DriverContainer AccessParameter
            {
                get
                {
                    return MStationAccess.AccessParameter;
                }
                set
                {
                    if (MStationAccess.AccessParameter.Count == value.Count)
                        MStationAccess.AccessParameter = value;
                }
            }

            /// <summary>
            /// Reads the initial parameter structure from the driver's connection on every access.
            /// Callers that need it more than once should keep the result in a local, as the outer
            /// selection setter does.
            /// </summary>
            public Parameterstruktur Parameterstruktur
            {
                get 
                {
                    DriverProxy.Verbindung.LeseInitparameterstruktur(out Parameterstruktur parameterstruktur);
                    return parameterstruktur;
                }
            }
        }

        // der Trennung für die umfassenden Messanlagenfamilien
        const char Delimiter = ';';

        // Abtastzeit der Messwertüberwachung in Sekunden
        private const double SamplingTime = 0.5;

        // WB
        public ObservableCollection<TextOption> SondenVarianten { get; set; } = new ObservableCollection<TextOption>();
        /// <summary>
        /// These option lists are bound to combo boxes. Each is cleared and refilled when a driver
        /// is selected, and every option's Index is its position in the split name list.
        /// </summary>
        public ObservableCollection<TextOption> Verbindungstypen { get; set; } = new ObservableCollection<TextOption>();
        public ObservableCollection<TextOption> BaudRaten { get; set; } = new ObservableCollection<TextOption>();
        public ObservableCollection<TextOption> InterfaceOptions { get; set; } = new ObservableCollection<TextOption>();
        public ObservableCollection<TextOption> VerfahrenOptions { get; set; } = new ObservableCollection<TextOption>();
        /// <summary>
        /// Refilled by FillDrivers in the order of the driver service's list. The first entry is
        /// picked automatically when nothing has been selected.
        /// </summary>
        public ObservableCollection<DriverProxyViewModel> DriverProxies { get; set; } = new ObservableCollection<DriverProxyViewModel>();
        /// <summary>
        /// Filled by a scan, or seeded with the saved device when a Bluetooth-capable driver is
        /// selected. It has no setter, so bindings always keep the same collection instance.
        /// </summary>
        public ObservableCollection<DeviceProxy> BluetoothDevices { get; } = new ObservableCollection<DeviceProxy>();
        /// <summary>
        /// Filled lazily by LanguageOptions. SelectedLanguage reads this field directly rather than
        /// going through that property.
        /// </summary>
        private readonly List<LanguageOption> _languageOptions = [];

        /// <summary>
        /// Konstruktor
        /// </summary>
        public SettingsViewModel()
        {
        }

        /// <summary>
        /// Injection
        /// </summary>
        /// <param name="driverService"></param>
        /// <param name="messenger"></param>
        /// <param name="dispatcher"></param>
        public SettingsViewModel(IDriverService driverService, IConfigurationDataService configurationDataService, IMessenger messenger, IDispatcher dispatcher)
        {
            // Only stores the services. Loading happens later, when LoadConfig and then
            // LoadDriverAsync are called.
            _messenger = messenger;
            _dispatcher = dispatcher;
            _driverService = driverService;
            _configurationDataService = configurationDataService;
        }

        /// <summary>
        /// Load Config
        /// </summary>
        public void LoadConfig()
        {
            // A null result falls back to a new Configuration with its default values and is
            // logged as an error, so the rest of the class can rely on _config being set.
            _config = _configurationDataService.Get(true);
            if (_config == null)
            {
                _logger.Error("Could not load configuration. Creating new one");
                _config = new Configuration();
            }
        }

        /// <summary>
        /// Async load drivers
        /// </summary>
        public async void LoadDriverAsync()
        {
            // Both guards return silently, so without a loaded configuration or an injected driver
            // service no drivers are listed and no snapshot is taken.
            if (_config == null) return;

            if (_driverService == null) return;

            // The drivers must be loaded before the configuration's access settings are applied.
            // FillDrivers then compares each driver's family with the family the service holds
            // after SetMStationAccess, and that comparison decides which driver is preselected.
            await _driverService.LoadDrivers();
            _driverService.SetMStationAccess(_config.DeviceFamily, _config.DeviceVersion, _config.DeviceAccessParameter);
            Init();
            CurrentDeviceIsProbe = _driverService.IsProbe;
            // The snapshot is taken last, after FillDrivers has chosen a driver and filled its
            // dependent options, so the Original values reflect the loaded state rather than empty
            // selections.
            SetOriginalValues();
        }

        /// <summary>
        /// Set original values
        /// </summary>
        private void SetOriginalValues()
        {
            // This reads through the SelectedDriverProxyViewModel getter, which picks the first
            // driver if none has been chosen yet.
            OriginalSelectedDriverProxyViewModel = SelectedDriverProxyViewModel;
            OriginalSelectedSondenVariante = SelectedSondenVariante;
            OriginalSelectedVerbindungstyp = SelectedVerbindungstyp;
            OriginalSelectedBluetoothDevice = SelectedBluetoothDevice;
            OriginalAudioFeedbackEnabled = AudioFeedbackEnabled;
            OriginalSyncEnabled = SyncEnabled;
            OriginalValueWatchEnabled = ValueWatchEnabled;
            OriginalValueWatchTimeInterval = ValueWatchTimeInterval;
            OriginalValueWatchEpsilon = ValueWatchEpsilon;
            OriginalValueWatchTimeout = ValueWatchTimeout;
        }

        /// <summary>
        /// Probe?
        /// </summary>
        private bool _currentDeviceIsProbe;
        /// <summary>
        /// A change is raised locally and also passed to Broadcast with the old value, the new
        /// value and the property name, so other listeners can react. Setting the same value does
        /// neither.
        /// </summary>
        public bool CurrentDeviceIsProbe
        {
            get => _currentDeviceIsProbe;
            set
            {
                if (_currentDeviceIsProbe != value)
                {
                    var oldValue = _currentDeviceIsProbe;
                    _currentDeviceIsProbe = value;
                    OnPropertyChanged();
                    Broadcast(oldValue, _currentDeviceIsProbe, nameof(CurrentDeviceIsProbe));
                }
            }
        }

        /// <summary>
        /// Init
        /// </summary>
        public void Init()
        {
            // Only refills the driver list, so _config and the driver service must already be
            // loaded when this is called.
            FillDrivers();
	}

        private bool _schnittstelleAvailable;
        /// <summary>
        /// The getter combines the stored flag with the connection type. With Comport selected, or
        /// with no selection or any other value, it returns the flag; with Bluetooth selected it
        /// always returns false. For example, with the flag true and Bluetooth selected, the serial
        /// interface field stays hidden.
        /// </summary>
        public bool SchnittstelleAvailable
        {
            get
            {
                if (SelectedVerbindungstyp != null)
                {
                    switch (SelectedVerbindungstyp.Value)
                    {
                        case "Comport":
                            return _schnittstelleAvailable;

                        case "Bluetooth":
                            return false;
                    }
                }
                return _schnittstelleAvailable;
            }
            set
            {
                SetProperty(ref _schnittstelleAvailable, value);
            }
        }

        //
        // Angezeigt das "schnittstelle" Eingabefeld
        //
        private string _labelSchnittstelle;
        public string LabelSchnittstelle
        {
            get => _labelSchnittstelle;
            set => SetProperty(ref _labelSchnittstelle, value);
        }

        private string _schnittstelle;
        /// <summary>
        /// Each change is also written as text under the key Schnittstelle into the selected
        /// driver's access parameters, so a driver must be selected before this is set. The text is
        /// not parsed here.
        /// </summary>
        public string Schnittstelle
        {
            get => _schnittstelle;
            set
            {
                SetProperty(ref _schnittstelle, value);
                _selectedDriverProxyViewModel.AccessParameter["Schnittstelle"] = _schnittstelle;
            }
        }

        private bool _interfaceNoAvailable;
        /// <summary>
        /// The field is hidden when the selected interface option sits at position 0. At position
        /// 1, at any other position or with no selection, the getter returns the stored flag.
        /// </summary>
        public bool InterfaceNoAvailable
        {
            get
            {
                if (SelectedInterface != null)
                {
                    switch (SelectedInterface.Index)
                    {
                        case 0:
                            return false;

                        case 1:
                            return _interfaceNoAvailable;
                    }
                }
                return _interfaceNoAvailable;
            }
            set
            {
                SetProperty(ref _interfaceNoAvailable, value);
            }
        }

        //
        // Angezeigt das "Interface.No" Eingabefeld
        //
        private string _labelInterfaceNo;
        public string LabelInterfaceNo
        {
            get => _labelInterfaceNo;
            set => SetProperty(ref _labelInterfaceNo, value);
        }

        private string _interfaceNo;
        /// <summary>
        /// Each change is written under InterfaceNo into the selected driver's access parameters as
        /// the entered text.
        /// </summary>
        public string InterfaceNo
        {
            get => _interfaceNo;
            set
            {
                SetProperty(ref _interfaceNo, value);
                _selectedDriverProxyViewModel.AccessParameter["InterfaceNo"] = _interfaceNo;
            }
        }

        private bool _movingAverageAvailable;
        /// <summary>
        /// Set only by the driver selection, and true just for the driver names checked in the
        /// MovingAverage block there.
        /// </summary>
        public bool MovingAverageAvailable
        {
            get => _movingAverageAvailable;
            set
            {
                SetProperty(ref _movingAverageAvailable, value);
            }
        }

        //
        // Angezeigt das "MovingAverage" Eingabefeld
        //
        private string _labelMovingAverage;
        public string LabelMovingAverage
        {
            get => _labelMovingAverage;
            set => SetProperty(ref _labelMovingAverage, value);
        }

        private string _movingAverage;
        /// <summary>
        /// Stored as text under MovingAverage in the selected driver's access parameters. A saved
        /// integer comes back here through ToString when a driver is selected.
        /// </summary>
        public string MovingAverage
        {
            get => _movingAverage;
            set
            {
                SetProperty(ref _movingAverage, value);
                _selectedDriverProxyViewModel.AccessParameter["MovingAverage"] = _movingAverage;
            }
        }

        private bool _networkNoAvailable;
        /// <summary>
        /// Set only by the driver selection, and true just for the single driver name checked in
        /// the NetworkNo block.
        /// </summary>
        public bool NetworkNoAvailable
        {
            get => _networkNoAvailable;
            set
            {
                SetProperty(ref _networkNoAvailable, value);
            }
        }


        //
        // Angezeigt das "NetworkNo" Eingabefeld
        //
        private string _labelNetworkNo;
        public string LabelNetworkNo
        {
            get => _labelNetworkNo;
            set => SetProperty(ref _labelNetworkNo, value);
        }

        private string _networkNo;
        /// <summary>
        /// Stored as text under NetworkNo in the selected driver's access parameters; a driver must
        /// be selected before this is set.
        /// </summary>
        public string NetworkNo
        {
            get => _networkNo;
            set
            {
                SetProperty(ref _networkNo, value);
                _selectedDriverProxyViewModel.AccessParameter["NetworkNo"] = _networkNo;
            }
        }

        //
        // Angezeigt die Comboboxen "SondenVarianten" und "Verbindungstypen" und "BaudRaten"
        //
        private bool _sondenVariantenAvailable;
        /// <summary>
        /// Controls whether the probe variant combo box is visible; set by the driver selection.
        /// </summary>
        public bool SondenVariantenAvailable
        {
            get => _sondenVariantenAvailable;
            set => SetProperty(ref _sondenVariantenAvailable, value);
        }

        private string _labelSondenVarianten;
        public string LabelSondenVarianten
        {
            get => _labelSondenVarianten;
            set => SetProperty(ref _labelSondenVarianten, value);
        }

        private TextOption _selectedSondenVariante;
        /// <summary>
        /// This setter marks the page edited even when it runs during driver selection. It stores
        /// the option's internal Value, not its display text, under Sondenvariante. A null
        /// assignment clears the selection but leaves the stored parameter unchanged.
        /// </summary>
        public TextOption SelectedSondenVariante
        {
            get => _selectedSondenVariante;
            set
            {
                SetProperty(ref _selectedSondenVariante, value);
                Edited = true;
                if (_selectedSondenVariante != null)
                {
                    _selectedDriverProxyViewModel.AccessParameter["Sondenvariante"] = _selectedSondenVariante.Value;
                }
            }
        }

        private bool _verbindungstypAvailable;
        public bool VerbindungstypAvailable
        {
            get => _verbindungstypAvailable;
            set => SetProperty(ref _verbindungstypAvailable, value);
        }

        private string _labelVerbindungstyp;
        public string LabelVerbindungstyp
        {
            get => _labelVerbindungstyp;
            set => SetProperty(ref _labelVerbindungstyp, value);
        }

        private TextOption _selectedVerbindungstyp;
        /// <summary>
        /// After storing the Value under Verbindungstyp, the setter raises changes for
        /// SchnittstelleAvailable and BluetoothParamsAvailable, because both getters depend on this
        /// selection. Without those notifications the serial and Bluetooth fields would not
        /// refresh.
        /// </summary>
        public TextOption SelectedVerbindungstyp
        {
            get => _selectedVerbindungstyp;
            set
            {
                SetProperty(ref _selectedVerbindungstyp, value);
                Edited = true;
                if (_selectedVerbindungstyp != null)
                {
                    _selectedDriverProxyViewModel.AccessParameter["Verbindungstyp"] = _selectedVerbindungstyp.Value;
                    OnPropertyChanged("SchnittstelleAvailable");
                    OnPropertyChanged("BluetoothParamsAvailable");
                }
            }
        }

        //
        // Magnetic declination
        //
        private bool _magneticDeclinationAvailable;
        /// <summary>
        /// Shows or hides all three declination axis fields together; true only for the two driver
        /// names checked in the declination block.
        /// </summary>
        public bool MagneticDeclinationAvailable
        {
            get => _magneticDeclinationAvailable;
            set => SetProperty(ref _magneticDeclinationAvailable, value);
        }

        private string _labelMagneticDeclinationX;
        public string LabelMagneticDeclinationX
        {
            get => _labelMagneticDeclinationX;
            set => SetProperty(ref _labelMagneticDeclinationX, value);
        }

        private string _magneticDeclinationX;
        /// <summary>
        /// Stored as text under MagneticDeclinationX. A saved double is turned back into text with
        /// ToString when a driver is selected, so the current culture's number format applies.
        /// </summary>
        public string MagneticDeclinationX
        {
            get => _magneticDeclinationX;
            set
            {
                SetProperty(ref _magneticDeclinationX, value);
                _selectedDriverProxyViewModel.AccessParameter["MagneticDeclinationX"] = _magneticDeclinationX;
            }
        }

        private string _labelMagneticDeclinationY;
        public string LabelMagneticDeclinationY
        {
            get => _labelMagneticDeclinationY;
            set => SetProperty(ref _labelMagneticDeclinationY, value);
        }

        private string _magneticDeclinationY;
        /// <summary>
        /// Same handling as the X axis, under the key MagneticDeclinationY.
        /// </summary>
        public string MagneticDeclinationY
        {
            get => _magneticDeclinationY;
            set
            {
                SetProperty(ref _magneticDeclinationY, value);
                _selectedDriverProxyViewModel.AccessParameter["MagneticDeclinationY"] = _magneticDeclinationY;
            }
        }

        private string _labelMagneticDeclinationZ;
        public string LabelMagneticDeclinationZ
        {
            get => _labelMagneticDeclinationZ;
            set => SetProperty(ref _labelMagneticDeclinationZ, value);
        }

        private string _magneticDeclinationZ;
        /// <summary>
        /// Same handling as the X axis, under the key MagneticDeclinationZ.
        /// </summary>
        public string MagneticDeclinationZ
        {
            get => _magneticDeclinationZ;
            set
            {
                SetProperty(ref _magneticDeclinationZ, value);
                _selectedDriverProxyViewModel.AccessParameter["MagneticDeclinationZ"] = _magneticDeclinationZ;
            }
        }

        private bool _baudRateAvailable;
        public bool BaudRateAvailable
        {
            get => _baudRateAvailable;
            set => SetProperty(ref _baudRateAvailable, value);
        }

        private string _labelBaudRate;
        public string LabelBaudRate
        {
            get => _labelBaudRate;
            set => SetProperty(ref _labelBaudRate, value);
        }

        private TextOption _selectedBaudRate;
        /// <summary>
        /// Unlike the probe variant and connection type setters, this one does not set Edited. It
        /// writes the option's Value under Baudrate and raises BaudRateAvailable again.
        /// </summary>
        public TextOption SelectedBaudRate
        {
            get => _selectedBaudRate;
            set
            {
                SetProperty(ref _selectedBaudRate, value);
                if (_selectedBaudRate != null)
                {
                    _selectedDriverProxyViewModel.AccessParameter["Baudrate"] = _selectedBaudRate.Value;
                    OnPropertyChanged("BaudRateAvailable");
                }
            }
        }

        private bool _interfaceAvailable;
        public bool InterfaceAvailable
        {
            get => _interfaceAvailable;
            set => SetProperty(ref _interfaceAvailable, value);
        }

        private string _labelInterface;
        public string LabelInterface
        {
            get => _labelInterface;
            set => SetProperty(ref _labelInterface, value);
        }

        private TextOption _selectedInterface;
        /// <summary>
        /// Writes the option's Value under Interface and raises InterfaceNoAvailable again, because
        /// that getter depends on the selected option's Index.
        /// </summary>
        public TextOption SelectedInterface
        {
            get => _selectedInterface;
            set
            {
                SetProperty(ref _selectedInterface, value);
                if (_selectedInterface != null)
                {
                    _selectedDriverProxyViewModel.AccessParameter["Interface"] = _selectedInterface.Value;
                    OnPropertyChanged("InterfaceNoAvailable");
                }
            }
        }

        private bool _verfahrenAvailable;
        public bool VerfahrenAvailable
        {
            get => _verfahrenAvailable;
            set => SetProperty(ref _verfahrenAvailable, value);
        }

        private string _labelVerfahren;
        public string LabelVerfahren
        {
            get => _labelVerfahren;
            set => SetProperty(ref _labelVerfahren, value);
        }

        private TextOption _selectedVerfahren;
        /// <summary>
        /// Writes the option's Value under Verfahren without setting Edited; a null selection
        /// leaves the stored parameter as it was.
        /// </summary>
        public TextOption SelectedVerfahren
        {
            get => _selectedVerfahren;
            set
            {
                SetProperty(ref _selectedVerfahren, value);
                if (_selectedVerfahren != null)
                {
                    _selectedDriverProxyViewModel.AccessParameter["Verfahren"] = _selectedVerfahren.Value;
                    OnPropertyChanged("VerfahrenAvailable");
                }
            }
        }

        /// <summary>
        /// Control value for Bluetooth controls
        /// </summary>
        private bool _bluetoothParamsAvailable;
        /// <summary>
        /// The rule is the opposite of SchnittstelleAvailable. With Comport selected it returns
        /// false; with Bluetooth, any other value or no selection it returns the stored flag.
        /// Outside Windows the driver selection forces Bluetooth, so the flag alone decides there.
        /// </summary>
        public bool BluetoothParamsAvailable
        {
            get
            {
                if (SelectedVerbindungstyp != null)
                {
                    switch (SelectedVerbindungstyp.Value)
                    {
                        case "Comport":
                            return false;

                        case "Bluetooth":
                            return _bluetoothParamsAvailable;
                    }
                }
                return _bluetoothParamsAvailable;
            }
            set
            {
                SetProperty(ref _bluetoothParamsAvailable, value);
            }
        }

        private bool _scanningForBluetoothDevices = false;
        /// <summary>
        /// Each change makes both the scan command and the save command check whether they can run,
        /// so both buttons are disabled while a scan runs and enabled again when it ends.
        /// </summary>
        public bool ScanningForBluetoothDevices
        {
            get => _scanningForBluetoothDevices;
            set
            {
                SetProperty(ref _scanningForBluetoothDevices, value);
                // Button deaktivieren bzw aktivieren
                CommandGetBluetoothDevices.NotifyCanExecuteChanged();
                CommandSave.NotifyCanExecuteChanged();
            }
        }

        private string _labelBluetoothName;
        public string LabelBluetoothName
        {
            get => _labelBluetoothName;
            set => SetProperty(ref _labelBluetoothName, value);
        }

        private DriverProxyViewModel _selectedDriverProxyViewModel;
        /// <summary>
        /// The setter rebuilds the whole driver-specific part of the page in a fixed order. Each
        /// block is gated by the driver's Name, looks up its parameter in the driver's structure,
        /// sets the label, fills the options or text, picks a value and sets the matching Available
        /// flag. Saved values come from _config.DeviceAccessParameter regardless of which driver
        /// they were saved for, and when a key is missing the structure's Default is used.
        /// </summary>
        public DriverProxyViewModel SelectedDriverProxyViewModel
        {
            get 
            {
                // On first read with nothing selected, this picks the first driver. It goes
                // through the setter, so the dependent fields are filled and Edited is set.
                if (_selectedDriverProxyViewModel == null && DriverProxies != null && DriverProxies.Any())
                    SelectedDriverProxyViewModel = DriverProxies.First();

                return _selectedDriverProxyViewModel; 
            }
            set
            {
                // A null assignment is ignored, so once a driver is selected the selection can't
                // be cleared through this property.
                if (value == null)
                    return;

                // The field is assigned before any dependent setter runs, because those setters
                // write into this driver's AccessParameter.
                _selectedDriverProxyViewModel = value;

                Edited = true;

                // Read once here because every read of that property asks the driver connection
                // again.
                Parameterstruktur parameterstruktur = _selectedDriverProxyViewModel.Parameterstruktur;

                // Sondenvariante
                string parameterName = "Sondenvariante";
                if (_selectedDriverProxyViewModel.Name is "GALRALIO-HPG" or "GALRALIO-HPGSimulation" or "TORSATRASimulation")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterSondenVariante);

                    LabelSondenVarianten = parameterSondenVariante.Anzeigename;
                    // Display names and internal names are split on ';' and paired by position, so
                    // both lists need the same number of entries; a shorter display list makes the
                    // loop index past its end. For example, internal names A;B;C with display
                    // names X;Y;Z give three options with Index 0, 1 and 2.
                    string[] anzeigenamen = parameterSondenVariante.Elementanzeigenamen.Split(';');
                    string[] namen = parameterSondenVariante.Elementnamen.Split(';');

                    SondenVarianten.Clear();
                    for (int idx = 0; idx < namen.Length; idx++)
                    {
                        var option = new TextOption
                        {
                            Text = anzeigenamen[idx],
                            Value = namen[idx],
                            Index = idx
                        };
                        SondenVarianten.Add(option);
                    }

                    OnPropertyChanged("SondenVarianten");
                    // GetEnumIdxIfExists yields the position of the saved value within the
                    // structure's element list, and that position is used directly as an index
                    // into the freshly built options. Without a saved value, the option whose
                    // Value equals the structure's Default is chosen, or null when none matches.
                    if (_config.DeviceAccessParameter.GetEnumIdxIfExists(parameterName, parameterstruktur, out int enumIdx))
                    {
                        SelectedSondenVariante = SondenVarianten[enumIdx];
                    }
                    else
                    {
                        SelectedSondenVariante = SondenVarianten.FirstOrDefault(x => x.Value == parameterSondenVariante.Default);
                    }

                    SondenVariantenAvailable = true;
                }
                else
                    SondenVariantenAvailable = false;

                // Interface
                parameterName = "Interface";
                if (_selectedDriverProxyViewModel.Name == "VMG11" || _selectedDriverProxyViewModel.Name == "VMG14" || _selectedDriverProxyViewModel.Name == "NMA9")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterInterface);

                    LabelInterface = parameterInterface.Anzeigename;
                    string[] anzeigenamen = parameterInterface.Elementanzeigenamen.Split(';');
                    string[] namen = parameterInterface.Elementnamen.Split(';');

                    InterfaceOptions.Clear();
                    for (int idx = 0; idx < namen.Length; idx++)
                    {
                        var option = new TextOption
                        {
                            Text = anzeigenamen[idx],
                            Value = namen[idx],
                            Index = idx
                        };
                        InterfaceOptions.Add(option);
                    }

                    OnPropertyChanged("InterfaceOptions");
                    if (_config.DeviceAccessParameter.GetEnumIdxIfExists(parameterName, parameterstruktur, out int enumIdx))
                    {
                        SelectedInterface = InterfaceOptions[enumIdx];
                    }
                    else
                    {
                        SelectedInterface = InterfaceOptions.FirstOrDefault(x => x.Value == parameterInterface.Default);
                    }

                    InterfaceAvailable = true;
                }
                else
                    InterfaceAvailable = false;

                // InterfaceNo
                parameterName = "InterfaceNo";
                if (_selectedDriverProxyViewModel.Name == "VMG11" || _selectedDriverProxyViewModel.Name == "VMG14" || _selectedDriverProxyViewModel.Name == "NMA9")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterInterfaceNo);

                    LabelInterfaceNo = parameterInterfaceNo.Anzeigename;
                    // The saved number is read as an Int32 and shown as text. When it is absent,
                    // the structure's default text is used as it stands.
                    if (_config.DeviceAccessParameter.GetInt32IfExists("InterfaceNo", out int interfaceNo))
                    {
                        InterfaceNo = interfaceNo.ToString();
                    }
                    else
                    {
                        InterfaceNo = parameterInterfaceNo.Default;
                    }

                    InterfaceNoAvailable = true;
                }
                else
                    InterfaceNoAvailable = false;

                // serielle Schnittstelle
                parameterName = "Schnittstelle";
                // This driver list differs from the one in the connection type block below. A
                // driver that is only in this list shows the serial field without a connection
                // type selector.
                if (_selectedDriverProxyViewModel.Name == "GALRALIO-HPG" || _selectedDriverProxyViewModel.Name == "TORSATRA" || _selectedDriverProxyViewModel.Name == "NMG-D-K2" || _selectedDriverProxyViewModel.Name == "SINC" || _selectedDriverProxyViewModel.Name == "VMGSimulation")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterSchnittstelle);

                    LabelSchnittstelle = parameterSchnittstelle.Anzeigename;
                    if (_config.DeviceAccessParameter.GetInt32IfExists("Schnittstelle", out int schnittstelle))
                    {
                        Schnittstelle = schnittstelle.ToString();
                    }
                    else
                    {
                        Schnittstelle = parameterSchnittstelle.Default;
                    }

                    SchnittstelleAvailable = true;
                }
                else
                    SchnittstelleAvailable = false;

                // Verbindungstyp
                parameterName = "Verbindungstyp";
                if (_selectedDriverProxyViewModel.Name == "GALRALIO-HPG" || _selectedDriverProxyViewModel.Name == "NMG-D-K2" || _selectedDriverProxyViewModel.Name == "SINC" || _selectedDriverProxyViewModel.Name == "TORSATRA")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterVerbindungstyp);

                    // On Windows the connection type is a visible choice built from the structure.
                    // On other systems it is fixed to a Bluetooth option that is not in
                    // Verbindungstypen, and the selector is hidden, which also hides the serial
                    // field through SchnittstelleAvailable.
                    if (OperatingSystem.IsWindows())
                    {
                        LabelVerbindungstyp = parameterVerbindungstyp.Anzeigename;

                        // If either name list is missing, the options are only cleared and the
                        // previous selection stays; the selector is still shown.
                        if (parameterVerbindungstyp.Elementanzeigenamen != null && parameterVerbindungstyp.Elementnamen != null)
                        {
                            string[] anzeigenamen = parameterVerbindungstyp.Elementanzeigenamen.Split(';');
                            string[] namen = parameterVerbindungstyp.Elementnamen.Split(';');
                            Verbindungstypen.Clear();
                            for (int idx = 0; idx < namen.Length; idx++)
                            {
                                var option = new TextOption
                                {
                                    Text = anzeigenamen[idx],
                                    Value = namen[idx],
                                    Index = idx
                                };
                                Verbindungstypen.Add(option);
                            }

                            OnPropertyChanged("Verbindungstypen");
                            if (_config.DeviceAccessParameter.GetEnumIdxIfExists(parameterName, parameterstruktur, out int enumIdx))
                            {
                                SelectedVerbindungstyp = Verbindungstypen[enumIdx];
                            }
                            else
                            {
                                SelectedVerbindungstyp = Verbindungstypen.FirstOrDefault(x => x.Value == parameterVerbindungstyp.Default);
                            }
                        }
                        else
                            Verbindungstypen.Clear();

                        VerbindungstypAvailable = true;
                    }
                    else
                    {
                        SelectedVerbindungstyp = new TextOption { Value = "Bluetooth" };
                        VerbindungstypAvailable = false;
                    }
                }
                else
                    VerbindungstypAvailable = false;

                if (_selectedDriverProxyViewModel.Name == "GALRALIO-HPG" || _selectedDriverProxyViewModel.Name == "NMG-D-K2")
                {
                    // The Bluetooth label comes from the BluetoothTrommel element. The saved
                    // device is rebuilt only when a non-empty address was stored.
                    parameterstruktur.SearchElement("BluetoothTrommel", out Strukturelement parameterBluetoothDevice);

                    LabelBluetoothName = parameterBluetoothDevice.Anzeigename;

                    if (_config.DeviceAccessParameter.GetStringIfExists("BluetoothAddresse", out string bluetoothAddress) && !string.IsNullOrEmpty(bluetoothAddress))
                    {
                        DeviceProxy bluetoothDevice = new DeviceProxy();
                        bluetoothDevice.DeviceAddress = bluetoothAddress;
                        // The rebuilt entry is always marked as a Bluetooth LE device, and its
                        // name falls back to Unknown when no name was saved.
                        bluetoothDevice.Variant = BluetoothVariants.LE;

                        if (_config.DeviceAccessParameter.GetStringIfExists("BluetoothTrommel", out string bluetoothDeviceName))
                        {
                            bluetoothDevice.DeviceName = bluetoothDeviceName;
                        }
                        else
                        {
                            bluetoothDevice.DeviceName = "Unknown";
                        }
                        // Entries with the saved address are removed before the rebuilt device is
                        // added, so it takes the place of a scanned entry for that address.
                        for (int i = 0; i < BluetoothDevices.Count; i++)
                        {
                            if (BluetoothDevices[i].DeviceAddress == bluetoothDevice.DeviceAddress)
                            {
                                BluetoothDevices.RemoveAt(i);
                            }
                        }
                        BluetoothDevices.Add(bluetoothDevice);
                        // Selecting the device goes through its setter, which writes the address
                        // and name back into the access parameters and marks the page edited.
                        SelectedBluetoothDevice = bluetoothDevice;
                    }
                    BluetoothParamsAvailable = true;
                }
                else
                    BluetoothParamsAvailable = false;

                parameterName = "Baudrate";
                // The baud rate list follows the same split, seed and default pattern as the probe
                // variants, for the six driver names checked here.
                if (_selectedDriverProxyViewModel.Name == "SINC" || _selectedDriverProxyViewModel.Name == "NMG-D-K2" || _selectedDriverProxyViewModel.Name == "NMA9" || _selectedDriverProxyViewModel.Name == "VMGSimulation" || _selectedDriverProxyViewModel.Name == "VMG14" || _selectedDriverProxyViewModel.Name == "VMG11")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterBaudrate);

                    LabelBaudRate = parameterBaudrate.Anzeigename;
                    string[] anzeigenamen = parameterBaudrate.Elementanzeigenamen.Split(';');
                    string[] namen = parameterBaudrate.Elementnamen.Split(';');
                    BaudRaten.Clear();
                    for (int idx = 0; idx < namen.Length; idx++)
                    {
                        var option = new TextOption
                        {
                            Text = anzeigenamen[idx],
                            Value = namen[idx],
                            Index = idx
                        };
                        BaudRaten.Add(option);
                    }

                    OnPropertyChanged("BaudRaten");
                    if (_config.DeviceAccessParameter.GetEnumIdxIfExists(parameterName, parameterstruktur, out int enumIdx))
                    {
                        SelectedBaudRate = BaudRaten[enumIdx];
                    }
                    else
                    {
                        SelectedBaudRate = BaudRaten.FirstOrDefault(x => x.Value == parameterBaudrate.Default);
                    }

                    BaudRateAvailable = true;
                }
                else
                    BaudRateAvailable = false;

                // MovingAverage
                parameterName = "MovingAverage";
                // Only the two driver names checked here show the moving average field.
                if (_selectedDriverProxyViewModel.Name == "NMG-D-K2" || _selectedDriverProxyViewModel.Name == "NMG-D-K2Simulation")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterMovingAverage);

                    LabelMovingAverage = parameterMovingAverage.Anzeigename;
                    if (_config.DeviceAccessParameter.GetInt32IfExists("MovingAverage", out int movingAverage))
                    {
                        MovingAverage = movingAverage.ToString();
                    }
                    else
                    {
                        MovingAverage = parameterMovingAverage.Default;
                    }

                    MovingAverageAvailable = true;
                }
                else
                    MovingAverageAvailable = false;

                // NetworkNo
                parameterName = "NetworkNo";
                if (_selectedDriverProxyViewModel.Name == "SINC")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterNetworkNo);

                    LabelNetworkNo = parameterNetworkNo.Anzeigename;
                    if (_config.DeviceAccessParameter.GetInt32IfExists("NetworkNo", out int networkNo))
                    {
                        NetworkNo = networkNo.ToString();
                    }
                    else
                    {
                        NetworkNo = parameterNetworkNo.Default;
                    }

                    NetworkNoAvailable = true;
                }
                else
                    NetworkNoAvailable = false;

                // Verfahren
                parameterName = "Verfahren";
                if (_selectedDriverProxyViewModel.Name == "VMGSimulation")
                {
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterVerfahren);

                    LabelVerfahren = parameterVerfahren.Anzeigename;
                    string[] anzeigenamen = parameterVerfahren.Elementanzeigenamen.Split(';');
                    string[] namen = parameterVerfahren.Elementnamen.Split(';');

                    VerfahrenOptions.Clear();
                    for (int idx = 0; idx < namen.Length; idx++)
                    {
                        var option = new TextOption
                        {
                            Text = anzeigenamen[idx],
                            Value = namen[idx],
                            Index = idx
                        };
                        VerfahrenOptions.Add(option);
                    }

                    OnPropertyChanged("VerfahrenOptions");
                    if (_config.DeviceAccessParameter.GetEnumIdxIfExists(parameterName, parameterstruktur, out int enumIdx))
                    {
                        SelectedVerfahren = VerfahrenOptions[enumIdx];
                    }
                    else
                    {
                        SelectedVerfahren = VerfahrenOptions.FirstOrDefault(x => x.Value == parameterVerfahren.Default);
                    }

                    VerfahrenAvailable = true;
                }
                else
                    VerfahrenAvailable = false;

                //Magnetic declination
                if (_selectedDriverProxyViewModel.Name is "NMG-D-K2" or "SINC")
                {
                    // The three declination axes are read as doubles from the saved parameters,
                    // and each falls back to its own structure default.
                    parameterName = "MagneticDeclinationX";
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterMagneticDeclinationX);
                    LabelMagneticDeclinationX = parameterMagneticDeclinationX.Anzeigename;
                    if (_config.DeviceAccessParameter.GetDoubleIfExists(parameterName, out double magneticDeclinationX))
                        MagneticDeclinationX = magneticDeclinationX.ToString();
                    else
                        MagneticDeclinationX = parameterMagneticDeclinationX.Default;

                    parameterName = "MagneticDeclinationY";
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterMagneticDeclinationY);
                    LabelMagneticDeclinationY = parameterMagneticDeclinationY.Anzeigename;
                    if (_config.DeviceAccessParameter.GetDoubleIfExists(parameterName, out double magneticDeclinationY))
                        MagneticDeclinationY = magneticDeclinationY.ToString();
                    else
                        MagneticDeclinationY = parameterMagneticDeclinationY.Default;

                    parameterName = "MagneticDeclinationZ";
                    parameterstruktur.SearchElement(parameterName, out Strukturelement parameterMagneticDeclinationZ);
                    LabelMagneticDeclinationZ = parameterMagneticDeclinationZ.Anzeigename;
                    if (_config.DeviceAccessParameter.GetDoubleIfExists(parameterName, out double magneticDeclinationZ))
                        MagneticDeclinationZ = magneticDeclinationZ.ToString();
                    else
                        MagneticDeclinationZ = parameterMagneticDeclinationZ.Default;

                    MagneticDeclinationAvailable = true;
                }
                else
                    MagneticDeclinationAvailable = false;

                // Raised by name at the end, after all dependent lists and flags are set, and also
                // when the setter runs from inside the getter.
                OnPropertyChanged("SelectedDriverProxyViewModel");
            }
        }

        private DeviceProxy _selectedBluetoothDevice;
        /// <summary>
        /// There is no equality check, so every assignment, including null, sets Edited and raises
        /// the change. A non-null device writes its address under BluetoothAddresse and its name
        /// under BluetoothTrommel.
        /// </summary>
        public DeviceProxy SelectedBluetoothDevice
        {
            get => _selectedBluetoothDevice;
            set
            {
                _selectedBluetoothDevice = value;
                Edited = true;
                if (_selectedBluetoothDevice != null)
                {
                    _selectedDriverProxyViewModel.AccessParameter["BluetoothAddresse"] = _selectedBluetoothDevice.DeviceAddress;
                    _selectedDriverProxyViewModel.AccessParameter["BluetoothTrommel"] = _selectedBluetoothDevice.DeviceName;
                }
                OnPropertyChanged("SelectedBluetoothDevice");
            }
        }

        private RelayCommand _getBluetoothDevices;
        public RelayCommand CommandGetBluetoothDevices
        {
            get
            {
                // The command is created on first access and reused afterwards; its enabled state
                // follows CanExecuteCommandGetBluetoothDevices.
                return _getBluetoothDevices ?? (_getBluetoothDevices = new RelayCommand(ExecuteCommandGetBluetoothDevices, CanExecuteCommandGetBluetoothDevices));
            }
        }

        /// <summary>
        /// Runs one discovery through an IDeviceManager resolved from the Ninject kernel on each
        /// call. ConfigureAwait(true) resumes on the captured context, so the bound collection is
        /// changed there. The results replace the list; with one or more devices the first is
        /// selected, and a notification reports the count. Any exception is only logged, and the
        /// finally block always ends the scanning state so the buttons come back.
        /// </summary>
        private async void ExecuteCommandGetBluetoothDevices()
        {
            // Set before the try block, so the buttons stay disabled for the whole scan, including
            // the resolution of the device manager.
            ScanningForBluetoothDevices = true;
            try
            {
                IDeviceManager deviceManager = NinjectKernel.GetStandardKernel().Get<IDeviceManager>();

                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken token = cts.Token;
                IEnumerable<DeviceProxy> devices = await deviceManager.DiscoverDevicesAsync(token).ConfigureAwait(true);

                // The list is cleared even when no devices are found, which also removes a saved
                // device that was added on driver selection; the current selection itself is left
                // as it was.
                BluetoothDevices.Clear();
                foreach (DeviceProxy device in devices.ToList())
                {
                    BluetoothDevices.Add(device);
                }

                int count = BluetoothDevices.Count;
                // For example, three found devices select the first one and format the count 3
                // into the multiple-devices message, while none found sends only the no-device
                // notice.
                switch (count)
                {
                    case 0:
                        _messenger.Send(
                            new UserNotificationMessage()
                            {
                                Type = NotificationType.Information,
                                Message = AppResources.NoDeviceFound
                            });
                        break;
                    case 1:
                        SelectedBluetoothDevice = BluetoothDevices.FirstOrDefault();
                        _messenger.Send(
                            new UserNotificationMessage()
                            {
                                Type = NotificationType.Information,
                                Message = AppResources.OneDeviceFound
                            });
                        break;
                    default:
                        SelectedBluetoothDevice = BluetoothDevices.FirstOrDefault();
                        _messenger.Send(
                            new UserNotificationMessage()
                            {
                                Type = NotificationType.Information,
                                Message = string.Format(AppResources.MultipleDevicesFound, count)
                            });
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Scanning for Bluetooth devices failed.");
            }
            finally
            {
                ScanningForBluetoothDevices = false;
            }
        }

        private bool CanExecuteCommandGetBluetoothDevices()
        {
            // Blocks a second scan while one is running; ScanningForBluetoothDevices makes the
            // command check this again on every change.
            if (ScanningForBluetoothDevices)
                return false;
            return true;
        }

        /// <summary>
        /// Fill drivers
        /// </summary>
        public void FillDrivers()
        {
            // Rebuilds the list from the driver service. The driver whose family equals the
            // service's current family is selected, which fills the page from _config, and that
            // driver then receives the configuration's saved container if the entry counts match.
            // If no family matches, nothing is selected here and the getter later falls back to
            // the first driver.
            DriverProxies.Clear();
            int i = 0;
            foreach (DriverProxy driverProxy in _driverService.DriverProxyList)
            {
                DriverProxyViewModel driverProxyViewModel = new DriverProxyViewModel(driverProxy, _driverService.DriverProxyList);
                {
                    DriverProxies.Add(driverProxyViewModel);
                    if (driverProxyViewModel.Messanlagenfamilie == _driverService.MStationAccess.Messanlagenfamilie)
                    {
                        SelectedDriverProxyViewModel = driverProxyViewModel;
                        // This runs after the selection, so the setter's writes go into the
                        // default container first; the swap then installs the configuration's
                        // container where the counts match.
                        driverProxyViewModel.AccessParameter = _config.DeviceAccessParameter;
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Reads and writes _config directly and marks the page edited only when the value actually
        /// changes.
        /// </summary>
        public bool ValueWatchEnabled
        {
            get => _config.ValueWatchEnabled; 
            set
            {
                if (_config.ValueWatchEnabled != value)
                {
                    _config.ValueWatchEnabled = value;
                    Edited = true;
                    OnPropertyChanged();
                }                
            }
        }

        /// <summary>
        /// Shown in seconds but stored as a count of samples taken every 0.5 seconds: setting 10
        /// stores 20, and reading 20 gives 10. Both directions truncate, so a stored count of 5
        /// reads back as 2. With no equality check, any assignment marks the page edited.
        /// </summary>
        public int ValueWatchTimeInterval
        {
            get => (int)(_config.ValueWatchNumberLastValues * SamplingTime); 
            set
            {
                _config.ValueWatchNumberLastValues = (int)(value / SamplingTime);
                Edited = true;
                OnPropertyChanged();
            }            
        }

        /// <summary>
        /// Passed straight to the configuration; Edited is set only on a real change.
        /// </summary>
        public int ValueWatchEpsilon
        {
            get => _config.ValueWatchEpsilon;
            set
            {
                if (_config.ValueWatchEpsilon != value)
                {
                    _config.ValueWatchEpsilon = value;
                    Edited = true;
                    OnPropertyChanged();
                }                
            }
        }

        /// <summary>
        /// Passed straight to the configuration; Edited is set only on a real change.
        /// </summary>
        public int ValueWatchTimeout
        {
            get => _config.ValueWatchTimeout;
            set
            {
                if (_config.ValueWatchTimeout != value)
                {
                    _config.ValueWatchTimeout = value;
                    Edited = true;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Data files directory
        /// </summary>
        public string DataDirectory
        {
            // Writes straight into _config and marks the page edited on every assignment, even
            // with the same value; the path is not checked here.
            get => _config.DataDirectory;
            set
            {
                _config.DataDirectory = value;                
                Edited = true;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Log files directory
        /// </summary>
        public string LogDirectory
        {
            get => _config.LogDirectory;
            set
            {
                _config.LogDirectory = value;
                Edited = true;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Horizontal Kontrolle die Vertical Kontrolle brauchen unterschiedlicte Ordner pfade.
        /// </summary>
        public string HKVerticalDataDirectory
        {
            // Same pattern as DataDirectory: every assignment is written to the configuration and
            // marks the page edited.
            get => _config.HKVerticalDataDirectory;
            set
            {
                _config.HKVerticalDataDirectory = value;
                Edited = true;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Language options
        /// </summary>
        public List<LanguageOption> LanguageOptions
        {
            // Built on first read with three fixed entries: Value -1 for the system language, then
            // 10 and 20 for the German and English program languages, with Index matching the list
            // position. The same list instance is returned afterwards.
            get
            {
                if (_languageOptions.Count == 0)
                {
                    _languageOptions.Add(new LanguageOption { Index = 0, Value = -1, Text = AppResources.UseSystemLanguage });
                    _languageOptions.Add(new LanguageOption { Index = 1, Value = 10, Text = AppResources.ProgramLanguageGerman });
                    _languageOptions.Add(new LanguageOption { Index = 2, Value = 20, Text = AppResources.ProgramLanguageEnglish });
                }
                return _languageOptions;
            }
        }

        /// <summary>
        /// Selected language
        /// </summary>
        public int SelectedLanguage
        {
            // Returns the list position whose Value equals the configured language. FindIndex
            // yields -1 when no entry matches, and also when LanguageOptions has not been read
            // yet, because this reads the backing list directly.
            get
            {
                int index = 0;
                try
                {
                    index = _languageOptions.FindIndex(x => x.Value == _config.ProgramLanguage);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "GetProgramLanguage");
                }
                return index;
            }
            // The index picks an entry, and that entry's Value is stored in the configuration. An
            // index outside the list is caught and logged. The change notification and
            // LanguageSettingsChanged are raised in either case, and Edited is not touched.
            set
            {
                try
                {
                    int language = _languageOptions[value].Value;
                    _config.ProgramLanguage = language;
                }
                catch (Exception e)
                {
                    _logger.Error(e, "SetProgramLanguage");
                }
                OnPropertyChanged();
                LanguageSettingsChanged = true;
            }
        }

        /// <summary>
        /// Language setting changed?
        /// </summary>
        private bool _languageSettingsChanged;
        /// <summary>
        /// Set by the SelectedLanguage setter and never cleared in this class; it raises a change
        /// only when the value flips.
        /// </summary>
        public bool LanguageSettingsChanged
        {
            get => _languageSettingsChanged;
            set
            {
                if (_languageSettingsChanged != value)
                {
                    _languageSettingsChanged = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Maps onto the configuration's AudioSaveSignalEnabled setting, and sets Edited only on a
        /// real change.
        /// </summary>
        public bool AudioFeedbackEnabled
        {
            get => _config.AudioSaveSignalEnabled;
            set
            {
                if (_config.AudioSaveSignalEnabled != value)
                {
                    _config.AudioSaveSignalEnabled = value;
                    Edited = true;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// HÖK Synchronisation...
        /// </summary>
        public bool SyncEnabled
        {
            // Maps onto the configuration's SyncEnabled setting, and sets Edited only on a real
            // change.
            get => _config.SyncEnabled;
            set
            {
                if (_config.SyncEnabled != value)
                {
                        _config.SyncEnabled = value;
                    Edited = true;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// App version
        /// </summary>
        public static string Version
        {
            get
            {
                // Appends the process bitness to the program version, for example the text (64
                // bit) in a 64-bit process.
                if (Environment.Is64BitProcess)
                    return VersionInfo.ProgramVersion + " (64 bit)";
                return VersionInfo.ProgramVersion + " (32 bit)";
            }
        }

        /// <summary>
        /// App name
        /// </summary>
        public static string ProgramName => VersionInfo.ProgramName;

        /// <summary>
        /// Setting changed?
        /// </summary>
        private bool _edited;
        /// <summary>
        /// Set by most setters and cleared only by the save command. It raises a change only when
        /// the value flips.
        /// </summary>
        public bool Edited
        {
            get => _edited;
            set
            {
                if (_edited != value)
                {
                    _edited = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Initial driverProxyViewModel - value.
        /// Used to check if something has changed
        /// </summary>
        public DriverProxyViewModel OriginalSelectedDriverProxyViewModel { get; set; }

        /// <summary>
        /// Initial sondenVariante - value.
        /// </summary>
        public TextOption OriginalSelectedSondenVariante { get; set; }

        /// <summary>
        /// Initial verbindungstyp - value.
        /// </summary>
        public TextOption OriginalSelectedVerbindungstyp { get; set; }

        /// <summary>
        /// Initial bluetoothDevice - value.
        /// </summary>
        public DeviceProxy OriginalSelectedBluetoothDevice { get; set; }

        /// <summary>
        /// Initial audioFeedbackEnabled - value.
        /// </summary>
        public bool OriginalAudioFeedbackEnabled { get; set; }

        /// <summary>
        /// Initial syncEnabled - value.
        /// </summary>
        public bool OriginalSyncEnabled { get; set; }
        /// <summary>
        /// Filled by SetOriginalValues after loading and after saving; nothing in this class
        /// compares against them.
        /// </summary>
        public bool OriginalValueWatchEnabled { get; set; }
        public int OriginalValueWatchTimeInterval { get; set; }
        public int OriginalValueWatchEpsilon { get; set; }
        public int OriginalValueWatchTimeout { get; set; }

        private string _licenseKey;
        /// <summary>
        /// Each change makes the read-licence command check again, and that command is enabled only
        /// for non-empty text.
        /// </summary>
        public string LicenseKey
        {
            get => _licenseKey;
            set
            {
                _licenseKey = value;
                OnPropertyChanged();
                CommandReadLicenseKey.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Set by the read-licence command on a match; a change marks the page edited, so it is
        /// stored with the next save.
        /// </summary>
        public bool HKVerticalIsLicensed
        {
            get => _config.HKVerticalIsLicensed;
            set
            {
                if (_config.HKVerticalIsLicensed != value)
                {
                    _config.HKVerticalIsLicensed = value;
                    Edited = true;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Last visited view
        /// </summary>
        public string LastVisitedView
        {
            // Navigation state: it is written to _config without setting Edited, so it does not
            // count as a user change. The comparison goes through the getter.
            get => _config.LastVisitedView;
            set
            {
                if (LastVisitedView != value)
                {
                    _config.LastVisitedView = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Horizontal Kontrolle
        /// </summary>
        public Guid LastVisitedCompanyGlobalId
        {
            // Like LastVisitedView, this is written to the configuration without marking the page
            // edited and only when the id changes.
            get => _config.LastVisitedCompanyGlobalId;
            set
            {
                if (LastVisitedCompanyGlobalId != value)
                {
                    _config.LastVisitedCompanyGlobalId = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Horizontal Kontrolle
        /// </summary>
        public Guid LastVisitedProjectGlobalId
        {
            // Same rule as the company id: changed ids go to the configuration, and Edited is left
            // alone.
            get => _config.LastVisitedProjectGlobalId;
            set
            {
                if (LastVisitedProjectGlobalId != value)
                {
                    _config.LastVisitedProjectGlobalId = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Horizontal Kontrolle
        /// </summary>
        public Guid LastVisitedMLevelGlobalId
        {
            // Same rule as the company id: changed ids go to the configuration, and Edited is left
            // alone.
            get => _config.LastVisitedMLevelGlobalId;
            set 
            { 
                if (LastVisitedMLevelGlobalId != value) 
                {
                    _config.LastVisitedMLevelGlobalId= value;
                    OnPropertyChanged();
                } 
            }
        }

        /// <summary>
        /// Vertical Kontrolle
        /// </summary>
        public Guid LastVisitedVertTunnelGlobalId
        {
            // Same rule as the company id: changed ids go to the configuration, and Edited is left
            // alone.
            get => _config.LastVisitedVertTunnelGlobalId;
            set
            {
                if (LastVisitedVertTunnelGlobalId != value)
                {
                    _config.LastVisitedVertTunnelGlobalId = value;
                    OnPropertyChanged();
                }
            }
        }

        public void HandleBelrenexLinkClicked()
        {
            // Opens a fixed web page through OpenBrowser.
            OpenBrowser("http://www.instrument-maker.example/");
        }

        public void HandleZalviviaLinkClicked()
        {
            // Opens a fixed web page through OpenBrowser.
            OpenBrowser("http://www.software-vendor.example");
        }

        /// <summary>
        /// Open browser
        /// </summary>
        /// <param name="url"></param>
        public void OpenBrowser(string url)
        {
            // Windows uses shell execution so the default handler opens the URL; Linux and macOS
            // start xdg-open and open. Android hands the URL to the dispatcher, whose task is not
            // awaited. On any other platform nothing happens.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var ps = new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                };
                Process.Start(ps);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", url);
            }
            else if (OperatingSystem.IsAndroid())
            {
                _dispatcher.OpenAsync(url);
            }
        }

        public RelayCommand CommandSave
        {
            get
            {
                // Created on first access and reused; it stays disabled while a Bluetooth scan
                // runs.
                return _saveSettings ?? (_saveSettings = new RelayCommand(ExecuteCommandSaveSettings, CanExecuteCommandSaveSettings));
            }
        }

        private void ExecuteCommandSaveSettings()
        {
            // Order matters here. The driver service first receives the selected driver's family,
            // version and access parameters, and the configuration then takes those values back
            // from the service, so what is saved is what the service holds.
            _driverService.SetMStationAccess(SelectedDriverProxyViewModel.Messanlagenfamilie, SelectedDriverProxyViewModel.Messanlagenversion, SelectedDriverProxyViewModel.AccessParameter);
            _driverService.SetDriverProxy(SelectedDriverProxyViewModel.DriverProxy);

            _config.DeviceFamily = _driverService.MStationAccess.Messanlagenfamilie;
            _config.DeviceVersion = _driverService.MStationAccess.Messanlagenversion;
            _config.DeviceAccessParameter = _driverService.MStationAccess.AccessParameter;

            // Persists the whole configuration, including the simple settings that the property
            // setters already wrote into it.
            _configurationDataService.Save(_config);

            // Update Log-file...
            GlobalDiagnosticsContext.Set("logDirectory", _config.LogDirectory);

            // After the log directory is placed in the NLog global context under logDirectory, the
            // probe flag is refreshed from the service. Edited is cleared and the saved values
            // become the new Original snapshot.
            CurrentDeviceIsProbe = _driverService.IsProbe;
            Edited = false;
            SetOriginalValues();
            // Navigation back uses the MainViewModel instance the kernel returns, so a successful
            // save always leaves this page.
            NinjectKernel.GetStandardKernel().Get<MainViewModel>().CommandGoBack.Execute(null);
        }

        private bool CanExecuteCommandSaveSettings()
        {
            // Saving is blocked while a scan runs, so a half-filled device list can't be stored.
            if (ScanningForBluetoothDevices)
                return false;
            return true;
        }

        private RelayCommand _saveSettings;
        private RelayCommand _readLicenseKey;
        public RelayCommand CommandReadLicenseKey
        {
            get
            {
                // Created on first access and reused; it becomes enabled once LicenseKey holds
                // text.
                return _readLicenseKey ?? (_readLicenseKey = new RelayCommand(ExecuteCommandReadLicenseKey, CanExecuteCommandReadLicenseKey));
            }
        }

        /// <summary>
        /// Lizensschlüssel eingeben
        /// </summary>
        private void ExecuteCommandReadLicenseKey()
        {
            // Only an exact, case-sensitive match with the fixed comparison text sets the licence
            // flag, which also marks the page edited. Any other input changes nothing and gives no
            // feedback.
            if (LicenseKey == "LICENSE_KEY_PLACEHOLDER")
            {
                HKVerticalIsLicensed = true;
            }
        }

        /// <summary>
        /// CanExecuteCommandReadLicenseKey
        /// </summary>
        private bool CanExecuteCommandReadLicenseKey()
        {
            // Enabled for any non-empty key; the check against the comparison text happens only
            // when the command runs.
            if (string.IsNullOrEmpty(LicenseKey))
                return false;
            return true;
        }
    }
}
