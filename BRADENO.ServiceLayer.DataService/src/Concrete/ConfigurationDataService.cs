/*
 * Loads, caches and saves the program's configuration as one XML file at
 * PathInfo.FilenameConfig(), and makes sure its working folders exist. Get returns the cached
 * Configuration unless a reload is asked for; otherwise it parses the file section by section into
 * a new object. A missing file is replaced by a freshly saved default, and a load that throws
 * deletes the file and rewrites it from whatever was read. Save writes every section back as
 * version 2.0 and then caches the object it was given, so both Get and Save update the shared
 * cache. Prepare fills empty folder paths with defaults and creates the folders after loads and
 * saves, one lock object serializes file access, and the async variants run the same work on a
 * thread-pool task.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Abstract;
using NLog;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
	/// <summary>
	/// One instance holds one cache and one lock, so callers sharing an instance share the loaded
	/// Configuration and are serialized against each other's file access.
	/// </summary>
	public class ConfigurationDataService : IConfigurationDataService
	{
		/// <summary>
		/// Cache of the last loaded or saved Configuration. It is assigned by a successful Get and
		/// by Save, and it stays null until one of them runs. Inside Get a local of the same name
		/// shadows it, so only this._configuration refers to the field there.
		/// </summary>
		private Configuration _configuration;
		
		private readonly Logger _logger = LogManager.GetLogger("ConfigurationDataService");
	    /// <summary>
	    /// Serializes reading, deleting and writing the config file and guards Get's cache check.
	    /// C# lock is re-entrant for the thread that holds it, which lets Get call Save while it
	    /// already holds this lock.
	    /// </summary>
	    private readonly object _ioLock = new object();

		#region XML

		/// <summary>
		/// Get accepts either version string, but Save always writes ProgramConfigXmlVersion, so a
		/// file loaded as version 1.0 becomes version 2.0 the next time it is saved.
		/// </summary>
		private const string ProgramConfigOldXmlVersion = "1.0";
		private const string ProgramConfigXmlVersion = "2.0";

		/// <summary>
		/// Element names shared by Get and Save. Changing one changes the file format in both
		/// directions, and an existing file with the old name then no longer supplies that value.
		/// </summary>
		private const string ValueWatchXml = "ValueWatch";
		private const string SensorXml = "Sensor";
		private const string ValueWatchEnabledXml = "ValueWatchEnabled";
		private const string EpsilonXml = "Epsilon";
		private const string NumberLastValuesXml = "NoLastValues";
		private const string AudioValueWatchEnabledXml = "AudioValueWatchEnabled";
		private const string TimeoutXml = "Timeout";
		
		private const string BluetoothPinReelsXml = "Reels";
		private const string BluetoothReelIdXml = "ReelId";
		private const string BluetoothLastDeviceAddressXml = "LastDeviceAddress";
		private const string RadioConfigXml = "RadioConfig";

		private const string AudioSettingsXml = "AudioSettings";
		private const string AudioSaveSignalEnabledXml = "SaveSignalEnabled";

		private const string SyncSettingsXml = "SyncSettings";
		private const string SyncEnabledXml = "SyncEnabled";

		private const string EmailExportXml = "EmailExportSettings";
		private const string EMailAddressXml = "EMailAddress";

        private const string MotorCableDrumDeviceXml = "MotorCableDrumDevice";
        private const string LaserCaliberDeviceXml = "LaserCaliberDevice";

		private const string SenderNameXML = "SenderName";
		private const string SMTPServerXML = "SMTPServer";
		private const string SMTPAuthentificationXML = "SMTPAuthentification";
		private const string UserNameXML = "UserName";
		private const string PasswordXML = "Password";

        private const string HKVerticalIsLicensedXML = "L1";

        #endregion
		#region Constants Navigation

		/// <summary>
		/// Element names of the Navigation section: the view is read as a string and the ids as
		/// Guids.
		/// </summary>
		private const string LastVisitedView = "LastVisitedView";
		private const string LastVisitedCompanyGlobalId = "LastVisitedCompanyGlobalId";
		private const string LastVisitedProjectGlobalId = "LastVisitedProjectGlobalId";
		private const string LastVisitedMLevelGlobalId = "LastVisitedMLevelGlobalId";
		private const string LastVisitedVertTunnelGlobalId = "LastVisitedVertTunnelGlobalId";

		#endregion

		#region IConfigurationDataService Members

		/// <summary>
		/// Runs the synchronous Get on a task from Task.Factory.StartNew; any exception Get lets
		/// escape surfaces when the task is awaited.
		/// </summary>
		public Task<Configuration> GetAsync(bool reload)
		{
			return Task.Factory.StartNew(() => Get(reload));
		}

		/// <summary>
		/// Every path that returns normally leaves the cache field set: the success path assigns it
		/// directly, and the missing-file and failure paths do so through Save. With reload true
		/// the cache is ignored and the file is always read again.
		/// </summary>
		public Configuration Get(bool reload)
		{

			// With reload false but nothing cached yet, control falls through to a full load
			// below.
			if (!reload)
			{
                lock (_ioLock)
                {
                    if (this._configuration != null)
                        return this._configuration;
                }
			}

			// Both flags are set only in the catch block. save makes the partly read object be
			// written back as the new file, and delConfigFile is set only if the file still exists
			// at that moment.
			bool delConfigFile = false;
		    bool save = false;

		    var configPath = PathInfo.FilenameConfig();
			_logger.Info("Loading configuration from file '" + configPath + "'...");
            // A fresh local object is filled before it is cached, so a failed load leaves only the
            // fields read before the exception on it, and that partly filled object is
            // what gets prepared, saved and returned below.
            var _configuration = new Configuration();

			try
			{
                // This existence check sits outside the lock. Writing a default file at once means
                // the next Get finds a file to parse.
                if (!File.Exists(configPath))
                {
                    _logger.Info("Config file missing. Creating new one.");

                    // Save writes the file, runs Prepare and stores this object in the cache
                    // field. Prepare then runs again on the same object, whose folder paths are
                    // filled by now, so it only re-checks that they exist.
                    _configuration = new Configuration();
                    Save(_configuration);
                    Prepare(_configuration);
                    return _configuration;
                }

                // Parsing runs under the lock, so a concurrent Save, which holds the same lock
                // while writing, cannot rewrite the file while XmlDocument.Load reads it.
                lock (_ioLock)
                {
                    var doc = new XmlDocument();
                    doc.Load(configPath);
                    var root = doc.DocumentElement;

                    if (root == null)
                        throw new Exception("Doc element missing.");

                    // The one reader is re-pointed at each section with SetXmlElement before that
                    // section's values are read through it.
                    var reader = new RiXmlReader();

                    // The XmlElement indexer returns the first child element with that name, or
                    // null. ProgramConfiguration must therefore be a direct child of the document
                    // element, and each section below is found by name regardless of its position.
                    root = root["ProgramConfiguration"];

                    if (root == null)
                        throw new Exception("'ProgramConfiguration' element missing.");

                    // Version
                    var versionAttr = root.Attributes["Version"];
                    // Any exception inside this try, including these format checks, is handled by
                    // the catch below, which deletes the file and writes a new one from the values
                    // read so far.
                    if (versionAttr == null)
                        throw new Exception("'Version' element missing.");
                    var versionText = versionAttr.InnerText;
                    // For example, a Version of "3.0" throws here before any section is read. The
                    // file is then deleted and rewritten as version 2.0 from a new Configuration's
                    // values, with the folder paths already filled in by Prepare.
                    if (versionText != ProgramConfigOldXmlVersion && versionText != ProgramConfigXmlVersion)
                        throw new Exception("Program version '" + versionText + "' not supported.");

                    // === Directories
                    var dirElem = root["Directories"];
                    // A missing section is skipped and its properties keep the values a new
                    // Configuration starts with. The same holds for every optional section below,
                    // so the fallback values passed to the reader only matter when the section
                    // itself is present.
                    if (dirElem != null)
                    {
                        reader.SetXmlElement(dirElem);
                        // Empty strings are allowed here, because Prepare replaces empty folder
                        // paths with defaults once the load has finished.
                        _configuration.DataDirectory = reader.ReadString("Data", "", false);
                        _configuration.ExportDirectory = reader.ReadString("Export", "", false);
                        _configuration.UsbDriveDirectory = reader.ReadString("UsbDrive", "", false);
                        _configuration.HKVerticalDataDirectory = reader.ReadString("HKVertical", "", false);
                        _configuration.LogDirectory = reader.ReadString("Log", "", false);
                    }

                    // === Device
                    dirElem = root["Device"];
                    // Falls back to an element named Probe when there is no Device element, and
                    // reads it with the same layout; Save only ever writes Device.
                    if (dirElem == null)
                        // deprecated
                        dirElem = root["Probe"];

                    if (dirElem != null)
                    {
                        #region Device

                        // Through the ReadString helper a missing child becomes an empty string
                        // instead of an exception.
                        ReadString(dirElem, "MStationFamily", out _configuration.DeviceFamily);
                        ReadString(dirElem, "MStationVersion", out _configuration.DeviceVersion);

                        var xmlNodeA1 = dirElem["AccessParameter"];
                        if (xmlNodeA1 != null)
                        {
                            // The map is cleared only when an AccessParameter element is present,
                            // then refilled. If a Name occurs twice, the value read last is kept.
                            _configuration.DeviceAccessParameter.Clear();
                            for (int iA1 = 0; iA1 < xmlNodeA1.ChildNodes.Count; iA1++)
                            {
                                var param = xmlNodeA1.ChildNodes[iA1];
                                // Every child node is treated as a parameter. One without a Name
                                // attribute makes this lookup throw, and that fails the whole
                                // load.
                                var pName = param.Attributes["Name"].InnerText;
                                var pValue = param.InnerText;
                                _configuration.DeviceAccessParameter[pName] = pValue;
                            }
                        }

                        #endregion
                    }

                    dirElem = root[ValueWatchXml];
                    if (dirElem != null)
                    {
                        reader.SetXmlElement(dirElem);
                        #region Value watch
                        _configuration.ValueWatchEnabled = reader.ReadSchemaBoolean(ValueWatchEnabledXml, false, false);
                        _configuration.ValueWatchEpsilon = reader.ReadSchemaInteger(EpsilonXml, 2, false);
                        _configuration.ValueWatchNumberLastValues = reader.ReadSchemaInteger(NumberLastValuesXml, 3, false);
                        _configuration.ValueWatchTimeout = reader.ReadSchemaInteger(TimeoutXml, 50, false);
                        #endregion
                    }

                    dirElem = root[RadioConfigXml];
                    if (dirElem != null)
                    {
                        reader.SetXmlElement(dirElem);
                        _configuration.BluetoothPinReels = reader.ReadSchemaString(BluetoothPinReelsXml, "4712", false);
                        _configuration.BluetoothLastDeviceAddress = reader.ReadSchemaString(BluetoothLastDeviceAddressXml, "", false);
                        _configuration.BluetoothReelId = reader.ReadSchemaString(BluetoothReelIdXml, "NM", false);
                    }

                    dirElem = root[AudioSettingsXml];
                    if (dirElem != null)
                    {
                        reader.SetXmlElement(dirElem);
                        _configuration.AudioSaveSignalEnabled = reader.ReadSchemaBoolean(AudioSaveSignalEnabledXml, false, false);
                        _configuration.ValueWatchAudioEnabled = reader.ReadSchemaBoolean(AudioValueWatchEnabledXml, false, false);
                    }

                    dirElem = root[SyncSettingsXml];
                    if (dirElem != null)
                    {
                        reader.SetXmlElement(dirElem);
                        _configuration.SyncEnabled = reader.ReadSchemaBoolean(SyncEnabledXml, false, false);
                    }

                    dirElem = root[EmailExportXml];
                    if (dirElem != null)
                    {
                        reader.SetXmlElement(dirElem);
                        _configuration.EMailAddress = reader.ReadSchemaString(EMailAddressXml, "", false);
                        _configuration.EMailSenderName = reader.ReadSchemaString(SenderNameXML, "", false);
                        _configuration.SMTPServer = reader.ReadSchemaString(SMTPServerXML, "", false);
                        _configuration.SMTPAuthentication = reader.ReadSchemaBoolean(SMTPAuthentificationXML, true, true);
                        _configuration.EMailUserName = reader.ReadSchemaString(UserNameXML, "", false);
                        _configuration.EMailPassword = reader.ReadSchemaString(PasswordXML, "", false);
                    }

                    dirElem = root[MotorCableDrumDeviceXml];
                    if (dirElem != null)
                    {
                        reader.SetXmlElement(dirElem);

                        #region Morot Cable Drum Device
                        string s;
                        ReadString(dirElem, "Family", out s);

                        // Enum.Parse needs Family to hold a MotorType member name or a numeric
                        // value. A missing Family arrives as an empty string, which Enum.Parse
                        // rejects, so the load fails and the file is rewritten.
                        _configuration.MotorType = (MotorType)Enum.Parse(typeof(MotorType), s);
                        ReadString(dirElem, "Version", out _configuration.MotorVersion);

                        // Unlike the Device map, these parameters go into fixed properties. A Name
                        // not listed in the switch is ignored, and a property whose Name is absent
                        // keeps its earlier value.
                        var xmlNodeA1 = dirElem["AccessParameter"];
                        if (xmlNodeA1 != null)
                        {
                            for (int iA1 = 0; iA1 < xmlNodeA1.ChildNodes.Count; iA1++)
                            {
                                var param = xmlNodeA1.ChildNodes[iA1];
                                var pName = param.Attributes["Name"].InnerText;
                                var pValue = param.InnerText;
                                switch (pName)
                                {
                                    case "ComPort":
                                        _configuration.MotorComPortNo = reader.ConvertSchemaInteger(pValue);
                                        break;
                                    case "BaudRate":
                                        _configuration.MotorBaudrate = reader.ConvertSchemaInteger(pValue);
                                        break;
                                    case "MaxVelocity":
                                        _configuration.MotorMaxVelocity = reader.ConvertSchemaInteger(pValue);
                                        break;
                                    case "DiveDepth":
                                        _configuration.DiveDepth = reader.ConvertSchemaDouble(pValue);
                                        break;
                                    case "MaxCurrent":
                                        _configuration.MotorMaxCurrent = reader.ConvertSchemaDouble(pValue);
                                        break;
                                }
                            }
                        }
                        #endregion
                    }

                    dirElem = root[LaserCaliberDeviceXml];
                    if (dirElem != null)
                    {
                        reader.SetXmlElement(dirElem);
                        #region Laser caliber device
                        string s;
                        ReadString(dirElem, "Family", out s);

                        // Same layout and failure behaviour as the motor section: Family must
                        // parse as a LaserCaliberType, and only the four Names in the switch below
                        // are applied.
                        _configuration.LaserCaliberType = (LaserCaliberType)Enum.Parse(typeof(LaserCaliberType), s);
                        ReadString(dirElem, "Version", out _configuration.LaserCaliberVersion);

                        var xmlNodeA1 = dirElem["AccessParameter"];
                        if (xmlNodeA1 != null)
                        {
                            for (int iA1 = 0; iA1 < xmlNodeA1.ChildNodes.Count; iA1++)
                            {
                                var param = xmlNodeA1.ChildNodes[iA1];
                                var pName = param.Attributes["Name"].InnerText;
                                var pValue = param.InnerText;
                                switch (pName)
                                {
                                    case "ComPort":
                                        _configuration.LaserCaliberComPortNo = reader.ConvertSchemaInteger(pValue);
                                        break;
                                    case "BaudRate":
                                        _configuration.LaserCaliberBaudrate = reader.ConvertSchemaInteger(pValue);
                                        break;
                                    case "CalibrationOffset":
                                        _configuration.LaserCaliberOffset = reader.ConvertSchemaDouble(pValue);
                                        break;
                                    case "CalibrationFactor":
                                        _configuration.LaserCaliberFactor = reader.ConvertSchemaDouble(pValue);
                                        break;
                                }
                            }
                        }
                        #endregion
                    }


                    // === Image settings ===
                    dirElem = root["Imagesettings"];
                    if (dirElem != null)
                    {
                        #region Image settings

                        reader.SetXmlElement(dirElem);
                        _configuration.Illumination = reader.ReadSchemaInteger("Illumination", 0, true);

                        #endregion
                    }

                    // === Other ===
                    dirElem = root["Other"];
                    if (dirElem != null)
                    {
                        #region Other

                        reader.SetXmlElement(dirElem);
                        _configuration.ProgramLanguage = reader.ReadSchemaInteger("ProgramLanguage", -1, false);
                        _configuration.LastMLevel = reader.ReadSchemaString("LastMLevel", string.Empty, true);
                        _configuration.T4Diameter = reader.ReadSchemaDouble("T4Diameter", true);
                        // T4Offset is indexed 0 to 3, matching the four elements Save writes, so
                        // the Configuration's array must hold at least four entries.
                        _configuration.T4Offset[0] = reader.ReadSchemaDouble("T4Offset1", true);
                        _configuration.T4Offset[1] = reader.ReadSchemaDouble("T4Offset2", true);
                        _configuration.T4Offset[2] = reader.ReadSchemaDouble("T4Offset3", true);
                        _configuration.T4Offset[3] = reader.ReadSchemaDouble("T4Offset4", true);
                        _configuration.HKVerticalIsLicensed =
                            reader.ReadSchemaBoolean(HKVerticalIsLicensedXML, false, false);

                        #endregion
                    }

                    // === Navigation ===
                    dirElem = root["Navigation"];
                    if (dirElem != null)
                    {
                        #region Navigation

                        reader.SetXmlElement(dirElem);
                        _configuration.LastVisitedView = reader.ReadSchemaString(LastVisitedView, "", false);
                        _configuration.LastVisitedCompanyGlobalId = reader.ReadSchemaGuid(LastVisitedCompanyGlobalId, true);
                        _configuration.LastVisitedProjectGlobalId = reader.ReadSchemaGuid(LastVisitedProjectGlobalId, true);
                        _configuration.LastVisitedMLevelGlobalId = reader.ReadSchemaGuid(LastVisitedMLevelGlobalId, true);
                        _configuration.LastVisitedVertTunnelGlobalId =
                            reader.ReadSchemaGuid(LastVisitedVertTunnelGlobalId, true);

                        #endregion
                    }
                }

		        // Reached only when every section was read without an exception. Prepare runs
		        // before the object is published to the cache, so anyone reading the cache sees
		        // filled-in folder paths.
		        _logger.Info("Configuration from file '" + configPath + "' loaded.");
                Prepare(_configuration);
                this._configuration = _configuration;
                return _configuration;
			}
			catch (Exception ex)
			{
				// This also catches an exception from Save in the missing-file path, which is why
				// the file may or may not exist when deciding whether to delete it.
				_logger.Error(ex, "Load config file failed.");
			    
				save = true;
				if (File.Exists(configPath))
					delConfigFile = true;
			}

            if (delConfigFile)
            {
                // The file that failed to load is removed under the lock before the partly read
                // object is written in its place below.
                lock (_ioLock)
                {
                    File.Delete(configPath);
                    _logger.Info("Config file '" + configPath + "' deleted.");
                }
            }
            
			// In this path folder defaults are filled before Save, so the rewritten file stores
			// the default paths. In the missing-file path Save runs first, so the file keeps the
			// paths a new Configuration starts with.
			Prepare(_configuration);

			if (save)
			{
                // Save takes _ioLock again; because lock is re-entrant for the holding thread,
                // this nested acquire does not block.
                lock (_ioLock)
                {
                    Save(_configuration);
                }
			}
            return _configuration;
		}

		/// <summary>
		/// Returns false and sets an empty string when the named child element is absent; otherwise
		/// it returns true with the element's text.
		/// </summary>
		private static bool ReadString(XmlElement xmlElem, string s, out string s1)
		{
			var elem = xmlElem[s];
			if (elem == null)
			{
				s1 = "";
				return false;
			}
			s1 = elem.InnerText;
			return true;
		}

		#endregion

		#region Save

		/// <summary>
		/// Runs Save on a task from Task.Factory.StartNew and awaits it, so exceptions from writing
		/// reach the caller at this await.
		/// </summary>
		public async Task SaveAsync(Configuration configuration)
		{
			await Task.Factory.StartNew(() => Save(configuration));
		}

		/// <summary>
		/// Writes every section, then runs Prepare and caches the given object, not a copy, so
		/// later changes the caller makes to it are seen by Get(false). Because the file is written
		/// before Prepare, folder paths that are empty on entry are saved empty and only filled in
		/// memory.
		/// </summary>
		public void Save(Configuration configuration)
		{
		    lock (_ioLock)
		    {
		        // Constructing XmlTextWriter on a path creates or truncates the file, so the
		        // previous content is gone from this point on. The using block disposes the writer
		        // even if writing throws.
		        using (var writer = new XmlTextWriter(PathInfo.FilenameConfig(), Encoding.UTF8))
		        {
		            var w = new RiXmlTextWriter(writer);

		            w.WriteStart();
		            w.WriteGeneralInfo(VersionInfo.ProgramName, VersionInfo.ProgramVersion, VersionInfo.ProgramDate);
		            w.WriteStartElement("ProgramConfiguration");
		            w.WriteAttributeSchemaString("Name", VersionInfo.ProgramName);
		            // Always writes the current version, whatever version the file was loaded
		            // with.
		            w.WriteAttributeSchemaString("Version", ProgramConfigXmlVersion);

                    #region Directories

                    w.WriteStartElement("Directories");
                    w.WriteElementSchemaString("Data", configuration.DataDirectory);
                    w.WriteElementSchemaString("Export", configuration.ExportDirectory);
                    w.WriteElementSchemaString("UsbDrive", configuration.UsbDriveDirectory);
                    w.WriteElementSchemaString("HKVertical", configuration.HKVerticalDataDirectory);
                    w.WriteElementSchemaString("Log", configuration.LogDirectory);
                    w.WriteEndElement();

                    #endregion

                    #region Device

                    w.WriteStartElement("Device");

                    w.WriteElementString("MStationFamily", configuration.DeviceFamily);
                    w.WriteElementString("MStationVersion", configuration.DeviceVersion);

                    w.WriteStartElement("AccessParameter");
                    // Each map entry becomes a Parameter element with the key in its Name
                    // attribute and the value as its text, the form the Device loop in Get reads
                    // back; their order follows the map's enumeration.
                    var dicEnum = configuration.DeviceAccessParameter.GetEnumerator();
                    dicEnum.Reset();
                    while (dicEnum.MoveNext())
                    {
                        var de = (DictionaryEntry)dicEnum.Current;
                        w.WriteStartElement("Parameter");
                        w.WriteAttributeString("Name", de.Key.ToString());
                        w.WriteString(de.Value.ToString());
                        w.WriteEndElement();
                    }
                    // The first WriteEndElement closes AccessParameter and the second closes
                    // Device; the motor and laser sections below close the same way.
                    w.WriteEndElement();
                    w.WriteEndElement();
                    #endregion

                    #region Value Watch

                    w.WriteStartElement(ValueWatchXml);
                    w.WriteElementBoolean(ValueWatchEnabledXml, configuration.ValueWatchEnabled);
                    w.WriteElementInteger(EpsilonXml, configuration.ValueWatchEpsilon);
                    w.WriteElementInteger(NumberLastValuesXml, configuration.ValueWatchNumberLastValues);
                    w.WriteElementInteger(TimeoutXml, configuration.ValueWatchTimeout);
                    w.WriteEndElement();
                    #endregion

                    #region RadioConfig
                    w.WriteStartElement(RadioConfigXml);
                    w.WriteElementSchemaString(BluetoothPinReelsXml, configuration.BluetoothPinReels);
                    w.WriteElementSchemaString(BluetoothLastDeviceAddressXml, configuration.BluetoothLastDeviceAddress);
                    w.WriteElementSchemaString(BluetoothReelIdXml, configuration.BluetoothReelId);
                    w.WriteEndElement();
                    #endregion

                    #region AudioSettings
                    w.WriteStartElement(AudioSettingsXml);
                    w.WriteElementBoolean(AudioSaveSignalEnabledXml, configuration.AudioSaveSignalEnabled);
                    w.WriteElementBoolean(AudioValueWatchEnabledXml, configuration.ValueWatchAudioEnabled);
                    w.WriteEndElement();
                    #endregion

                    #region SyncSettings
                    w.WriteStartElement(SyncSettingsXml);
                    w.WriteElementBoolean(SyncEnabledXml, configuration.SyncEnabled);
                    w.WriteEndElement();
                    #endregion

                    #region EMail Export
                    w.WriteStartElement(EmailExportXml);
                    w.WriteElementSchemaString(EMailAddressXml, configuration.EMailAddress);
                    w.WriteElementSchemaString(SenderNameXML, configuration.EMailSenderName);
                    w.WriteElementSchemaString(SMTPServerXML, configuration.SMTPServer);
                    w.WriteElementSchemaBoolean(SMTPAuthentificationXML, configuration.SMTPAuthentication);
                    w.WriteElementSchemaString(UserNameXML, configuration.EMailUserName);
                    w.WriteElementSchemaString(PasswordXML, configuration.EMailPassword);
                    w.WriteEndElement();
                    #endregion

                    #region MotorCable Drum Device


                    w.WriteStartElement(MotorCableDrumDeviceXml);

                    // ToString writes the member name, or the number for an undefined value;
                    // Enum.Parse in Get accepts both forms.
                    w.WriteElementString("Family", configuration.MotorType.ToString());
                    w.WriteElementString("Version", configuration.MotorVersion);

                    w.WriteStartElement("AccessParameter");

                    // These fixed Name values must match the case labels in Get's motor switch; a
                    // parameter written under any other name is ignored on load.
                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "ComPort");
                    w.WriteSchemaInteger(configuration.MotorComPortNo);
                    w.WriteEndElement();

                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "BaudRate");
                    w.WriteSchemaInteger(configuration.MotorBaudrate);
                    w.WriteEndElement();

                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "MaxVelocity");
                    w.WriteSchemaInteger(configuration.MotorMaxVelocity);
                    w.WriteEndElement();

                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "DiveDepth");
                    w.WriteSchemaDouble(configuration.DiveDepth);
                    w.WriteEndElement();

                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "MaxCurrent");
                    w.WriteSchemaDouble(configuration.MotorMaxCurrent);
                    w.WriteEndElement();

                    w.WriteEndElement();

                    w.WriteEndElement();

                    #endregion
                        
                    #region Laser caliber device

                    w.WriteStartElement(LaserCaliberDeviceXml);

                    w.WriteElementString("Family", configuration.LaserCaliberType.ToString());
                    w.WriteElementString("Version", configuration.LaserCaliberVersion);

                    w.WriteStartElement("AccessParameter");

                    // Names here must match the case labels in Get's laser switch in the same way.
                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "ComPort");
                    w.WriteSchemaInteger(configuration.LaserCaliberComPortNo);
                    w.WriteEndElement();

                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "BaudRate");
                    w.WriteSchemaInteger(configuration.LaserCaliberBaudrate);
                    w.WriteEndElement();

                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "CalibrationOffset");
                    w.WriteSchemaDouble(configuration.LaserCaliberOffset);
                    w.WriteEndElement();

                    w.WriteStartElement("Parameter");
                    w.WriteAttributeString("Name", "CalibrationFactor");
                    w.WriteSchemaDouble(configuration.LaserCaliberFactor);
                    w.WriteEndElement();

                    w.WriteEndElement();

                    w.WriteEndElement();

                    #endregion

                    #region Image settings

                    w.WriteStartElement("Imagesettings");
                    w.WriteElementSchemaInteger("Illumination", configuration.Illumination);
                    w.WriteEndElement();

                    #endregion

                    #region Other
                    w.WriteStartElement("Other");
                    w.WriteElementSchemaInteger("ProgramLanguage", configuration.ProgramLanguage);
                    w.WriteElementSchemaString("LastMLevel", configuration.LastMLevel);
                    w.WriteElementSchemaDouble("T4Diameter", configuration.T4Diameter);
                    // Four offsets, indices 0 to 3, written under the same names Get reads them
                    // from.
                    w.WriteElementSchemaDouble("T4Offset1", configuration.T4Offset[0]);
                    w.WriteElementSchemaDouble("T4Offset2", configuration.T4Offset[1]);
                    w.WriteElementSchemaDouble("T4Offset3", configuration.T4Offset[2]);
                    w.WriteElementSchemaDouble("T4Offset4", configuration.T4Offset[3]);
                    w.WriteElementSchemaBoolean(HKVerticalIsLicensedXML, configuration.HKVerticalIsLicensed);
                    w.WriteEndElement();
                    #endregion

                    #region Navigation
                    w.WriteStartElement("Navigation");
                    w.WriteElementString(LastVisitedView, configuration.LastVisitedView);
                    w.WriteElementSchemaGuid(LastVisitedCompanyGlobalId, configuration.LastVisitedCompanyGlobalId);
                    w.WriteElementSchemaGuid(LastVisitedProjectGlobalId, configuration.LastVisitedProjectGlobalId);
                    w.WriteElementSchemaGuid(LastVisitedMLevelGlobalId, configuration.LastVisitedMLevelGlobalId);
                    w.WriteElementSchemaGuid(LastVisitedVertTunnelGlobalId, configuration.LastVisitedVertTunnelGlobalId);
                    w.WriteEndElement();
                    #endregion

                    // Closes ProgramConfiguration, the element Get looks for directly under the
                    // document element.
                    w.WriteEndElement();

                    w.WriteEnd();
                    w.Close();
		        }
		    }

			// Runs after the file is closed and the lock is released, and changes only the
			// in-memory object, not the file just written.
			Prepare(configuration);

			_configuration = configuration;
		}

		#endregion

		#region Prepare
		/// <summary>
		/// For each of the data, export, HKVertical and log folders, replaces a null or empty path
		/// with its PathInfo default and creates the folder if it is missing, changing the passed
		/// object in place. It returns true when all four succeed. On the first exception it logs
		/// and returns false, leaving the remaining folders unchecked. UsbDriveDirectory is left as
		/// it is.
		/// </summary>
		public bool Prepare(Configuration configuration)
		{
			try
			{
				// IsNullOrEmpty covers both a path read from a missing element, which arrives as
				// an empty string, and a null property; a path of only spaces is kept and then
				// makes CreateDirectory throw.
				if (string.IsNullOrEmpty(configuration.DataDirectory))
				{
					configuration.DataDirectory = PathInfo.DefaultDataDirectory();
					_logger.Info("DataDirectory is empty. Setting to default: " + configuration.DataDirectory);
				}
				if (!Directory.Exists(configuration.DataDirectory))
				{
					// CreateDirectory also creates any missing parent folders of the path.
					Directory.CreateDirectory(configuration.DataDirectory);
				}

				if (string.IsNullOrEmpty(configuration.ExportDirectory))
				{
					configuration.ExportDirectory = PathInfo.DefaultExportDirectory();
					_logger.Info("DataDirectory is empty. Setting to default: " + configuration.ExportDirectory);
				}
				if (!Directory.Exists(configuration.ExportDirectory))
				{
					Directory.CreateDirectory(configuration.ExportDirectory);
				}

				if (string.IsNullOrEmpty(configuration.HKVerticalDataDirectory))
				{
					configuration.HKVerticalDataDirectory = PathInfo.DefaultHKVerticalDirectory();
					_logger.Info("HKVerticalDataDirectory is empty. Setting to default: " + configuration.HKVerticalDataDirectory);
				}
				if (!Directory.Exists(configuration.HKVerticalDataDirectory))
				{
					Directory.CreateDirectory(configuration.HKVerticalDataDirectory);
				}

				if (string.IsNullOrEmpty(configuration.LogDirectory))
				{
					configuration.LogDirectory = PathInfo.DefaultLogDirectory();
					_logger.Info("LogDirectory is empty. Setting to default: " + configuration.LogDirectory);
				}
				if (!Directory.Exists(configuration.LogDirectory))
				{
					Directory.CreateDirectory(configuration.LogDirectory);
				}
				return true;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Prepare directories FAILED");
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Loads on first use: with no cache yet, Get(false) runs a full load, and every path
		/// through Get that returns sets the cache field, so the property read that follows has an
		/// object. The check and the read take place without the lock.
		/// </summary>
		public string GetDataDirectory()
		{
			if (_configuration == null)
				Get(false);
			return _configuration.DataDirectory;
		}

		/// <summary>
		/// Same lazy load as GetDataDirectory, returning the HKVertical folder that Prepare has
		/// filled in.
		/// </summary>
		public string GetHKVerticalDataDirectory()
		{
			if (_configuration == null)
				Get(false);
			return _configuration.HKVerticalDataDirectory;
		}
		
		/// <summary>
		/// Same lazy load as GetDataDirectory, returning the export folder.
		/// </summary>
		public string GetExportDirectory()
		{
			if (_configuration == null)
				Get(false);
            return _configuration.ExportDirectory;
		}

		/// <summary>
		/// Same lazy load as GetDataDirectory, returning the log folder.
		/// </summary>
		public string GetLogDirectory()
		{
			if (_configuration == null)
				Get(false);
			return _configuration.LogDirectory;
		}
	}
}
