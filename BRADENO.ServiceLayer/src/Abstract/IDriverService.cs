namespace BRADENO.ServiceLayer.Abstract;

using System.Threading.Tasks;
using BusinessObjects;
using BusinessObjects.Enums;
using SELDANOR.Drivers;

/// <summary>
/// Abstraction for loading and working with measurement drivers.
/// </summary>
public interface IDriverService
{
    /// <summary>
    /// Get or set kanalinfos request
    /// </summary>
    Kanalinfo[] KanalinfosRequest { get; set; }

    /// <summary>
    /// Get MStationAccess which allows communication with messanlage
    /// </summary>
    MStationAccess MStationAccess { get; }

    /// <summary>
    /// Handling bradeno driver dlls
    /// </summary>
    DriverProxyList DriverProxyList { get; set; }

    /// <summary>
    /// Load all bradeno drivers
    /// </summary>
    /// <returns></returns>
    Task LoadDrivers();

    /// <summary>
    /// Select driver dll, requests user input, triggers loading dlls
    /// </summary>
    Task SelectDriver();

    /// <summary>
    /// Set current driver proxy that allows communication with messanlage
    /// </summary>
    void SetDriverProxy(DriverProxy dp);

    /// <summary>
    /// Set MStationAccess for the given messanlage family and version
    /// </summary>
    void SetMStationAccess(string messanlagenfamilie, string messanlagenversion, DriverContainer deviceAccessParameter);

    /// <summary>
    /// Get Current driver proxy name
    /// </summary>
    string CurrentDeviceName { get; }

    /// <summary>
    /// Get Current driver proxy description
    /// </summary>
    string CurrentDeviceDescription { get; }

    /// <summary>
    /// Test that drivers are loaded
    /// </summary>
    bool TestDriversLoaded();

    /// <summary>
    /// Opens probe.
    /// </summary>
    /// <returns></returns>
    bool OpenProbe();

    /// <summary>
    /// Creates kanalinfos for reading measurement values and sensor data of current probe.
    /// Only generic kanalinfos, additional sensors are added by different modules, e.g. DS.
    /// </summary>
    /// <param name="Orientierung"></param>
    /// <returns></returns>
    void CreateKanalinfosRequest(Orientierung Orientierung);

    /// <summary>
    /// Text describing the sensors of the kanalinfos request
    /// </summary>
    string KanalinfosRequestSensorsText();

    /// <summary>
    /// Test for probe driver: KAL8, KAL4, Ex
    /// </summary>
    bool IsProbe { get; }

    /// <summary>
    /// Test if probe is T4 probe
    /// </summary>
    bool IsT4Probe { get; }

    /// <summary>
    /// Test if probe is KAL4 probe
    /// </summary>
    bool IsKAL4Probe { get; }

    /// <summary>
    /// Test if probe is KAL8 probe
    /// </summary>
    bool IsKAL8Probe { get; }

    /// <summary>
    /// Test if probe is Ex probe
    /// </summary>
    bool IsExProbe { get; }

    /// <summary>
    /// Test if probe is dual-XY sensor
    /// </summary>
    bool IsXYProbe { get; }

    /// <summary>
    /// Ex-Probe: Enable/Disable Ex-Mode
    /// </summary>
    bool ExMode { get; set; }

    /// <summary>
    /// Return sensor information of current probe, null if there is no probe.
    /// </summary>
    Sondeninfo Sondeninfo { get; set; }

    /// <summary>
    /// Get the T4 sensors state, assumes that current driver is a t4 driver
    /// </summary>
    T4SensorsStates T4SensorsState { get; }

    /// <summary>
    /// Checks if current sond is a sinc sond
    /// </summary>
    bool IsSincProbe { get; set; }

    /// <summary>
    /// Close device
    /// </summary>
    bool CloseDevice();

    /// <summary>
    /// Sets the T4 position for the given diameter; the T4 methods assume the current driver is a
    /// T4 driver.
    /// </summary>
    void SetT4Position(double diameter);
    void ResetT4Position();
    /// <summary>
    /// Runs every queued command.
    /// </summary>
    void ExecuteAllCommands();
    /// <summary>
    /// Runs one queued command and returns its id; the result tells whether a command was run.
    /// </summary>
    bool ExecuteNextCommand(out int commandId);
    
    /// <summary>
    /// Reads measurement values from measurement station.
    /// </summary>
    /// <param name="messkanaele"></param>
    /// <param name="CallbackMV"></param>
    /// <param name="CallbackMsg"></param>
    /// <returns></returns>
    bool ReadMValues(int[] messkanaele, CallbackMesswerte CallbackMV, CallbackMeldungen CallbackMsg);

    /// <summary>
    /// Reads levels, sections and series from measurement unit or a file on disk.
    /// </summary>
    /// <returns></returns>
    ReadoutData ReadMeasurementUnit(
        Project selectedProject,
        MLevel[] mLevelsInSelectedProject,
        MLevel selectedMLevel);

    /// <summary>
    /// Reads one specified level, sections and series from measurement unit or file on disk.
    /// </summary>
    /// <param name="companyGlobalId"></param>
    /// <param name="readoutData"></param>
    /// <param name="selectedMessprojekte"></param>
    /// <returns></returns>
    Task<bool> ReadoutAsync(System.Guid companyGlobalId, ReadoutData readoutData, Messprojekt[] selectedMessprojekte);


}
