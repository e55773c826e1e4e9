/*
 * Stores measuring levels as XML, one folder per level under data directory / company id / project
 * id / level id, each holding MeasuringLevel.xml. Load parses that file and accepts format
 * versions 1.0 and 1.1; it sets up sync data for a 1.0 file and rewrites it in the 1.1 layout.
 * Save writes the file, sets up or advances the level's sync data from the company replica and
 * project knowledge, saves the project, and announces the change through the messenger.
 * RemoveAsync only marks a level and its series as deleted, while RemoveFinallyAsync erases the
 * folder. The async variants run the synchronous methods on a task.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using NLog;
using DALTEDOR.Sync.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
    /// <summary>
    /// This is the class for the data service.
    /// You should implement all methods here according to your data service interface contract (IMLevelDataService)
    /// Additional, do not forget to include the target communication interface in your binding module for dependency injection
    /// </summary>
    public class MLevelDataService : BaseDataService, IMLevelDataService
    {
        private readonly Logger _logger = LogManager.GetLogger("MLevelDataService");

        private readonly ICompanyDataService _companyDataService;
        private readonly IProjectDataService _projectDataService;
        private readonly IMSeriesDataService _mSeriesDataService;

        /// <summary>
        /// Save always writes 1.1. Version 1.0 is only read, and converted when loaded.
        /// </summary>
        private const string MLevelXmlVersion10 = "1.0";
        private const string MLevelXmlVersion11 = "1.1";

        /// <summary>
        /// Get(company, project, fullyLoadItems) uses the presence of this file to recognise a
        /// level folder.
        /// </summary>
        public const string MLevelXmlFilename = "MeasuringLevel.xml";
        public const string MLevelMetaDataFilename = "MeasuringLevel_meta.json";

        /// <summary>
        /// Leaves every dependency unset; the constructor below supplies them.
        /// </summary>
        public MLevelDataService()
        { }

        public MLevelDataService(IConfigurationDataService configurationDataService, IMessenger messenger, ICompanyDataService companyDataService, IProjectDataService projectDataService, IMSeriesDataService mSeriesDataService)
        {
            this._configurationDataService = configurationDataService;
            this._companyDataService = companyDataService;
            this._projectDataService = projectDataService;
            this._messenger = messenger;
            this._mSeriesDataService = mSeriesDataService;
        }

        /// <summary>
        /// Async method to get a MeasuringLevel.
        /// </summary>
        /// <returns>MeasuringLevel as Task</returns>
        /// <param name="mLevelGlobalId">the id of the MeasuringLevel to load</param>
        public async Task<MLevel> GetAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string dataPath = null)
        {
            // Runs Load on a thread-pool task. Like Load, it yields null on failure rather than a
            // faulted task.
            return await Task.Factory.StartNew(() => Load(companyGlobalId, projectGlobalId, mLevelGlobalId, dataPath));
        }

        public MLevel Get(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string dataPath = null)
        {
            return Load(companyGlobalId, projectGlobalId, mLevelGlobalId, dataPath);
        }

        /// <summary>
        /// Scans data directory / company / project. Only subfolders that contain
        /// MeasuringLevel.xml and whose name parses as a GUID are returned. Folders without the
        /// file are skipped silently, and unparsable names are skipped with a warning. A missing
        /// project folder yields an empty list.
        /// </summary>
        public IEnumerable<MLevel> Get(Guid companyGlobalId, Guid projectGlobalId, bool fullyLoadItems)
        {
            CheckGuidAndThrowException("companyGlobalId", companyGlobalId);
            CheckGuidAndThrowException("projectGlobalId", projectGlobalId);

            var listMLevels = new List<MLevel>();
            var parentDir = new DirectoryInfo(Path.Combine(_configurationDataService.GetDataDirectory(),
                companyGlobalId.ToString("D"),
                projectGlobalId.ToString("D")));
            if (!parentDir.Exists)
            {
                return listMLevels;
            }

            foreach (DirectoryInfo subDir in parentDir.EnumerateDirectories())
            {
                if (File.Exists(Path.Combine(subDir.FullName, MLevelXmlFilename)))
                {
                    if (Guid.TryParse(subDir.Name, out Guid mLevelGlobalId))
                    {
                        // Full loading goes through Load, so it may rewrite 1.0 files. A failed
                        // load is logged and left out of the list.
                        if (fullyLoadItems)
                        {
                            MLevel mLevel = Load(companyGlobalId, projectGlobalId, mLevelGlobalId);
                            if (mLevel != null)
                            {
                                listMLevels.Add(mLevel);
                            }
                            else
                            {
                                _logger.Warn($"Load MLevel failed for {mLevelGlobalId}");
                            }
                        }
                        else
                        {
                            // Stub carrying only the three ids; nothing is read from the file.
                            listMLevels.Add(new MLevel()
                            {
                                CompanyGlobalId = companyGlobalId,
                                ProjectGlobalId = projectGlobalId,
                                GlobalId = mLevelGlobalId
                            });
                        }
                    }
                    else
                    {
                        _logger.Warn("Parse Guid failed for " + subDir.Name);
                    }
                }
            }
            return listMLevels;
        }

        public Task<IEnumerable<MLevel>> GetAsync(Guid companyGlobalId, Guid projectGlobalId, bool fullyLoadItems)
        {
            return Task<IEnumerable<MLevel>>.Factory.StartNew(() => Get(companyGlobalId, projectGlobalId, fullyLoadItems));
        }

        public async Task<Result> SaveAsync(MLevel mLevel, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null)
        {
            // Runs Save on a thread-pool task; errors come back in the Result, not as a faulted
            // task.
            return await Task.Factory.StartNew(() => Save(mLevel, skipSyncUpdate, skipNotificationOnSave, dataPath));
        }

        public void RemoveAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId)
        {
            // Load measuring level
            MLevel mLevel = Get(companyGlobalId, projectGlobalId, mLevelGlobalId);

            // Soft delete: nothing is erased from disk. A level that is missing or already marked
            // deleted is left alone, so a repeated call sends no message.
            if (mLevel != null && !mLevel.Deleted)
            {
                // Company and project supply the sync replica and knowledge used to stamp the
                // deletion.
                Company comp = _companyDataService.Get(companyGlobalId);
                Project proj = _projectDataService.Get(companyGlobalId, projectGlobalId, "");

                // Schedule measuring level for deletion
                mLevel.Delete(comp.SyncReplica, proj.SyncKnowledgeInclinoData);
                // Schedule measuring series for deletion
                IEnumerable<MSeries> series = _mSeriesDataService.Get(companyGlobalId, projectGlobalId, mLevelGlobalId, false);
                // Each series of the level, taken from the list that is not fully loaded, is
                // removed through the series service.
                foreach (MSeries ms in series)
                {
                    _mSeriesDataService.RemoveAsync(companyGlobalId, projectGlobalId, mLevelGlobalId, ms.GlobalId);
                }
                // workaround to ensure name is set for message
                mLevel.Name = mLevel.Name;

                // Save measuring level
                Save(mLevel, true);

                // The Save above runs with skipSyncUpdate, so Update is not applied after Delete.
                // It runs with notifications on, so listeners receive a Changed message for the
                // level before this Deleted message.
                _messenger.Send(new MLevelMessage
                {
                    Message = DataManagerMessages.Deleted,
                    CompanyGlobalId = companyGlobalId,
                    ProjectGlobalId = projectGlobalId,
                    MLevelGlobalId = mLevelGlobalId
                });
            }
        }

        /// <summary>
        /// Hard delete: removes the level folder under the configured data directory, with
        /// everything in it. A missing folder is ignored, and no message is sent.
        /// </summary>
        public void RemoveFinallyAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId)
        {
            _logger.Info($"Deleting MLevel {mLevelGlobalId}.");

            DirectoryInfo parentDir = new DirectoryInfo(DirName(companyGlobalId, projectGlobalId, mLevelGlobalId));
            if (parentDir.Exists)
            {
                parentDir.Delete(true);
            }
        }

        private string DataDirectory()
        {
            return _configurationDataService.GetDataDirectory();
        }

        /// <summary>
        /// An empty dataPath falls back to the configured data directory, which then serves as the
        /// root for the company, project and level folders.
        /// </summary>
        private string DirName(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string dataPath = null)
        {
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = _configurationDataService.GetDataDirectory();
            }
            return Path.Combine(dataPath, companyGlobalId.ToString("D"), projectGlobalId.ToString("D"), mLevelGlobalId.ToString("D"));
        }

        /// <summary>
        /// A non-empty dataPath is taken as the level's own folder, not as a data root. For
        /// example, "/export/ml" gives "/export/ml/MeasuringLevel.xml" with no ids added. Only an
        /// empty dataPath builds the path from the ids through DirName.
        /// </summary>
        public string GetXmlFilename(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string dataPath)
        {
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = DirName(companyGlobalId, projectGlobalId, mLevelGlobalId, dataPath);
            }
            return Path.Combine(dataPath, MLevelXmlFilename);
        }

        /// <summary>
        /// Returns null on failure: a missing file, a missing element or Name/Version attribute, a
        /// version above 1.1, or any exception, which is logged. dataPath follows the
        /// GetXmlFilename rule.
        /// </summary>
        public MLevel Load(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string dataPath = null)
        {
            try
            {
                CheckGuidAndThrowException("companyGlobalId", companyGlobalId);
                CheckGuidAndThrowException("projectGlobalId", projectGlobalId);
                CheckGuidAndThrowException("mLevelGlobalId", mLevelGlobalId);

                var filename = GetXmlFilename(companyGlobalId, projectGlobalId, mLevelGlobalId, dataPath);
                if (!File.Exists(filename))
                {
                    _logger.Warn(filename + " not found.");
                    return null;
                }

                // For version 1.1 the id given here, taken from the path, stays the level's id.
                MLevel ret = new MLevel(companyGlobalId, projectGlobalId, mLevelGlobalId);
                // Set when the file was in the 1.0 format, and set again when sync data had to be
                // created. Either case triggers the rewrite at the end.
                var syncInfoInitialized = false;
                var xd = new XmlDocument();
                xd.Load(filename);

                XmlElement element = xd.DocumentElement;
                if (element == null)
                {
                    _logger.Error($"Error loading MLevel {mLevelGlobalId}: Element <Document> not found!");
                    return null;
                }

                var reader = new RiXmlReader();

                var content = element["Content"];
                if (content == null)
                {
                    _logger.Error($"Error loading MLevel {mLevelGlobalId}: Element <Content> not found!");
                    return null;
                }
                element = content["MeasuringLevel"];
                if (element == null)
                {
                    _logger.Error($"Error loading MLevel {mLevelGlobalId}: Element <MeasuringLevel> not found!");
                    return null;
                }

                XmlAttribute attribute = element.Attributes["Name"];
                // A level without a Name attribute is rejected without a log entry.
                if (attribute == null) { return null; }
                string mlName = attribute.InnerText;
                ret.Name = mlName;

                var xmlVersion = "";
                attribute = element.Attributes["Version"];
                if (attribute == null)
                {
                    _logger.Error($"Error loading MLevel {mLevelGlobalId}: Attribute 'Version' not found!");
                    return null;
                }
                xmlVersion = attribute.InnerText;
                // Ordinal comparison: "1.2" or "2.0" sorts above "1.1" and is rejected, while
                // "1.0" and "1.1" pass.
                if (string.Compare(xmlVersion, MLevelXmlVersion11, StringComparison.Ordinal) > 0)
                {
                    _logger.Error($"Error loading Mlevel {mLevelGlobalId}: Attribute 'Version' not found!");
                    return null;
                }

                reader.SetXmlElement(element);
                switch (xmlVersion)
                {
                    // 1.0 files store the id in an Identifier element, which replaces the id from
                    // the path. These files are always rewritten at the end, and Save writes the
                    // 1.1 layout.
                    case "1.0":
                        ret.GlobalId = reader.ReadSchemaGuid("Identifier", true);
                        syncInfoInitialized = true;
                        break;
                    // In 1.1 the sync info is read later from Content.
                    case "1.1":
                        break;
                }

                ret.Description = reader.ReadString("Description", "", false);
                // The stored string is looked up in OrientationXmlStr, and its index is cast to
                // the enum.
                ret.Orientation = (SELDANOR.Drivers.Orientierung)reader.ReadSchemaEnum("Orientation", OrientationXmlStr, false);
                ret.Praefix = reader.ReadSchemaString("Praefix", "", false);
                ret.NominalBoreDiameter = reader.ReadSchemaDouble("NominalBoreDiameter", true);
                ret.CalibrationDiameter = reader.ReadSchemaDouble("CalibrationDiameter", true);
                ret.Rfid = reader.ReadString("RFID", "", false);
                ret.UserDefined1 = reader.ReadSchemaString("UserDefined1", "", true);
                ret.UserDefined2 = reader.ReadSchemaString("UserDefined2", "", true);
                ret.UserDefined3 = reader.ReadSchemaString("UserDefined3", "", true);

                // The element must exist even though its content is not read here; Save always
                // writes it, empty.
                element = element["MeasuringSeries"];
                if (element == null)
                {
                    _logger.Error($"Error loading MLevel {mLevelGlobalId}: Element <MeasuringSeries> not found!");
                    return null;
                }
                switch (xmlVersion)
                {
                    case "1.0":
                        // Sync data is set up from the company replica and project knowledge, then
                        // the project is saved.
                        if (!ret.SyncDataInitialized())
                        {
                            // initialize SyncData 
                            Company comp = _companyDataService.Get(companyGlobalId);
                            Project proj = _projectDataService.Get(companyGlobalId, projectGlobalId, "");
                            ret.Init(comp.SyncReplica, proj.SyncKnowledgeInclinoData);

                            // save project to persist correct data
                            _projectDataService.Save(proj, true);
                            syncInfoInitialized = true;
                        }
                        break;
                    case "1.1":
                        // Sync info sits beside MeasuringLevel under Content, where
                        // XmlSaveSyncInfo writes it.
                        XmlLoadSyncInfo(reader, content, ret);
                        break;
                }

                // persist initialized sync info in the current file format
                if (syncInfoInitialized)
                {
                    // The rewrite skips the sync update and the notification, and passes the same
                    // dataPath, so the file just read is the one overwritten.
                    Save(ret, true, true, dataPath);
                }

                return ret;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Load MLevel {mLevelGlobalId} FAILED");
                return null;
            }
        }

        /// <summary>
        /// A missing level folder marks the level as new: the folder is created, sync data is set
        /// up and a New message is sent; otherwise the message is Changed. Any exception, including
        /// one from a null mLevel, is logged, shown to the user through a UserNotificationMessage
        /// and returned as an Error result.
        /// </summary>
        public Result Save(MLevel mLevel, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null)
        {
            Result res = new Result();

            try
            {
                DataManagerMessages message = DataManagerMessages.Changed;
                CheckGuidAndThrowException("CompanyGlobalId", mLevel.CompanyGlobalId);
                CheckGuidAndThrowException("ProjectGlobalId", mLevel.ProjectGlobalId);
                CheckGuidAndThrowException("GlobalId", mLevel.GlobalId);
                // Same dataPath rule as GetXmlFilename: an explicit dataPath must be the level
                // folder itself.
                var filename = GetXmlFilename(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, dataPath);

                // Both are loaded up front: the sync stamping in either branch needs them, and the
                // project is saved after the file is written.
                var comp = _companyDataService.Get(mLevel.CompanyGlobalId);
                var proj = _projectDataService.Get(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, "");

                // check path
                if (!Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    // mLevel is new, add item and sync id
                    message = DataManagerMessages.New;
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));

                    // Init sync data
                    if (!mLevel.SyncDataInitialized())
                    {
                        mLevel.Init(comp.SyncReplica, proj.SyncKnowledgeInclinoData);
                    }
                }
                else
                {
                    // mLevel already exists
                    // Init data if do not exists
                    if (!mLevel.SyncDataInitialized())
                    {
                        // An existing level without sync data gets it here. Update then still runs
                        // unless skipSyncUpdate is set.
                        _logger.Warn($"{mLevel}: Init sync data");
                        mLevel.Init(comp.SyncReplica, proj.SyncKnowledgeInclinoData);
                    }

                    // update sync id
                    if (!skipSyncUpdate)
                    {
                        // skipSyncUpdate lets internal rewrites, such as the load conversion or a
                        // deletion, persist without advancing the sync state.
                        mLevel.Update(comp.SyncReplica, proj.SyncKnowledgeInclinoData);
                    }
                }

                var fi = new FileInfo(filename);
                // Create truncates an existing file, so the XML is rewritten in full. The using
                // declaration closes the stream when Save returns.
                using var fileStream = fi.Create();
                var xtw = new RiXmlTextWriter(new XmlTextWriter(fileStream, Encoding.UTF8));
                // Order is fixed: start, general program info, content, end.
                xtw.WriteStart();
                xtw.WriteGeneralInfo(VersionInfo.ProgramName, VersionInfo.ProgramVersion, VersionInfo.ProgramDate);
                XmlSave(xtw, mLevel);
                xtw.WriteEnd();
                xtw.Close();

                // save local proj-data
                _projectDataService.Save(proj, true);

                // create new item event
                if (!skipNotificationOnSave)
                {
                    // The project is saved just before this on every level save, whether or not
                    // anything in it changed.
                    _messenger.Send(new MLevelMessage
                    {
                        Message = message,
                        CompanyGlobalId = mLevel.CompanyGlobalId,
                        ProjectGlobalId = mLevel.ProjectGlobalId,
                        MLevelGlobalId = mLevel.GlobalId
                    });
                }

                res.ResultType = ResultTypes.Success;
            }
            catch (Exception e)
            {
                res.ResultType = ResultTypes.Error;
                _logger.Error(e, "Save MLevel FAILED. ");
                // The exception text goes to the user as an error notification.
                _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = e.Message });
            }

            return res;
        }

        /// <summary>
        /// Writes Content &gt; MeasuringLevel &gt; MeasuringSeries. XmlSaveStartMLevel leaves
        /// MeasuringLevel and MeasuringSeries open, and XmlSaveEndMLevel closes both, so the two
        /// must be called as a pair and in this order. The sync info follows them directly inside
        /// Content, which is where Load reads it.
        /// </summary>
        private void XmlSave(RiXmlTextWriter xtw, MLevel mLevel)
        {
            xtw.WriteStartElement("Content");
            XmlSaveStartMLevel(xtw, mLevel);
            XmlSaveEndMLevel(xtw, mLevel);
            XmlSaveSyncInfo(xtw, mLevel);
            xtw.WriteEndElement();
        }

        /// <summary>
        /// Closes MeasuringSeries, then MeasuringLevel. It expects XmlSaveStartMLevel to have run
        /// just before on the same writer.
        /// </summary>
        public void XmlSaveEndMLevel(RiXmlTextWriter xtw, MLevel ml)
        {
            xtw.WriteEndElement();
            xtw.WriteEndElement();
        }

        /// <summary>
        /// Always writes Version 1.1, and returns true in every case.
        /// </summary>
        public bool XmlSaveStartMLevel(RiXmlTextWriter xtw, MLevel ml)
        {
            xtw.WriteStartElement("MeasuringLevel");
            xtw.WriteAttributeSchemaString("Name", ml.Name);
            xtw.WriteAttributeSchemaString("Version", MLevelXmlVersion11);
            xtw.WriteElementSchemaString("Description", ml.Description);
            xtw.WriteElementSchemaEnum("Orientation", OrientationXmlStr, (int)ml.Orientation);
            xtw.WriteElementSchemaString("Praefix", ml.Praefix);
            xtw.WriteElementSchemaDouble("NominalBoreDiameter", ml.NominalBoreDiameter);
            xtw.WriteElementSchemaDouble("CalibrationDiameter", ml.CalibrationDiameter);
            xtw.WriteElementSchemaString("RFID", ml.Rfid);
            xtw.WriteElementSchemaString("UserDefined1", ml.UserDefined1);
            xtw.WriteElementSchemaString("UserDefined2", ml.UserDefined2);
            xtw.WriteElementSchemaString("UserDefined3", ml.UserDefined3);

            xtw.WriteStartElement("MeasuringSeries"); // do not write file here, save for next block

            return true;
        }

        /// <summary>
        /// The index in this array stands for the orientation enum's integer value on both write
        /// and read. Reordering the entries would change how stored files are read.
        /// </summary>
        public static string[] OrientationXmlStr = { "VerticalOrHorizontal", "Vertical", "Horizontal" };
    }
}
