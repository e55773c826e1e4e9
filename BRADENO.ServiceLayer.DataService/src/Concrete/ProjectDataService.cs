/*
 * Stores each measuring project as an XML file in a folder named after the company and project
 * Guids under the configured data directory, and loads it back into a Project. Load and Save share
 * the element layout written by XmlSave, and both ask the company service for the replica and
 * project knowledge used to initialize or update sync data. Save creates the folder for new
 * projects, writes the file, saves the company and announces the change through the messenger.
 * RemoveAsync marks a project deleted and saves it, while RemoveFinallyAsync deletes its folder.
 * Load upgrades version 1.0 files by saving them again in the 1.1 layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using DALTEDOR.Sync;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.DataService.Abstract;
using Ninject;
using System.Collections;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
    public class ProjectDataService : BaseDataService, IProjectDataService
    {
        private readonly NLog.Logger _logger = LogManager.GetLogger("ProjectDataService");
        private readonly ICompanyDataService _companyDataService;
        /// <summary>
        /// Load accepts both version strings, but XmlSave always writes 1.1, so any rewrite
        /// upgrades the file.
        /// </summary>
        private const string ProjectXmlVersion10 = "1.0";
        private const string ProjectXmlVersion11 = "1.1";
        public const string ProjectXmlFilename = "MeasuringProject.xml";
        public const string ProjectMetaDataFilename = "MeasuringProject_meta.json";

        public ProjectDataService(IConfigurationDataService configurationDataService, ICompanyDataService companyDataService, IMessenger messenger)
        {
            _configurationDataService = configurationDataService;
            _companyDataService = companyDataService;
            _messenger = messenger;
        }

        #region IProjectDataService Members

        /// <summary>
        /// Delegates to Load, so any failure comes back as null rather than an exception. A
        /// non-empty dataPath replaces the default project folder.
        /// </summary>
        public Project Get(Guid companyGlobalId, Guid projectGlobalId, string dataPath = null)
        {
            return Load(companyGlobalId, projectGlobalId, dataPath);
        }

        public IEnumerable<Project> Get(Guid companyGlobalId, bool fullyLoadItems)
        {
            CheckGuidAndThrowException("companyGlobalId", companyGlobalId);

            var items = new List<Project>();

            // The company folder must exist, because EnumerateDirectories throws
            // DirectoryNotFoundException otherwise and this method has no catch.
            var dir = new DirectoryInfo(Path.Combine(_configurationDataService.GetDataDirectory(), companyGlobalId.ToString("D")));
            // Only subfolders that contain the project XML file are considered. For example, a
            // subfolder named "backup" that holds MeasuringProject.xml gets an error log entry and
            // yields no item, because its name does not parse as a Guid.
            foreach (var projectDir in dir.EnumerateDirectories())
            {
                if (File.Exists(Path.Combine(projectDir.FullName, ProjectXmlFilename)))
                {
                    if (Guid.TryParse(projectDir.Name, out var projectGlobalId))
                    {
                        if (fullyLoadItems)
                        {
                            var item = Load(companyGlobalId, projectGlobalId);
                            if (item != null)
                            {
                                items.Add(item);
                            }
                            else
                            {
                                // A project that fails to load is logged and left out, so the
                                // returned list can be shorter than the number of project folders.
                                _logger.Warn($"Load Project failed for {projectGlobalId}");
                            }
                        }
                        else
                        {
                            // add item partly, without loading all components
                            items.Add(new Project { CompanyGlobalId = companyGlobalId, GlobalId = projectGlobalId});
                        }
                    }
                    else
                    {
                        _logger.Error("Parse Guid failed for " + projectDir.Name);
                    }
                }
            }

            return items;
        }

        public Task<IEnumerable<Project>> GetAsync(Guid companyGlobalId, bool fullyLoadItems)
        {
            // StartNew runs Get on a thread-pool thread. Exceptions thrown by Get, such as a
            // missing company folder, surface through the returned task.
            return Task.Factory.StartNew(() => Get(companyGlobalId, fullyLoadItems));
        }

        /// <summary>
        /// A soft delete: the folder and file stay on disk and are rewritten with the project
        /// marked deleted. RemoveFinallyAsync is what removes the folder.
        /// </summary>
        public void RemoveAsync(Guid companyGlobalId, Guid projectGlobalId)
        {
            var project = this.Get(companyGlobalId, projectGlobalId);
            // A project that is already marked deleted is left alone, so a repeated call sends no
            // second Deleted message.
            if (project != null && !project.Deleted)
            {
                var company = _companyDataService.Get(companyGlobalId);
                // Delete receives the company's replica and project knowledge, the same pair that
                // Init and Update take in Save.
                project.Delete(company.SyncReplica, company.SyncKnowledgeProjects);

                // The m-level service is resolved from the Ninject kernel at call time. Each
                // m-level of the project is removed in turn before the project itself is saved.
                var mLevelDataService = NinjectKernel.GetStandardKernel().Get<IMLevelDataService>();
                var mlevels = mLevelDataService.Get(project.CompanyGlobalId, project.GlobalId, false);
                foreach (var mlevel in mlevels)
                {
                    mLevelDataService.RemoveAsync(mlevel.CompanyGlobalId, mlevel.ProjectGlobalId, mlevel.GlobalId);
                }

                // trigger property changed event
                project.Name = project.Name;

                // save
                this.Save(project, true);
                // Save with skipSyncUpdate set to true does not call Update after Delete. Because
                // notifications are not skipped, Save sends a Changed message first, and this
                // Deleted message follows it.
                _messenger.Send(new ProjectMessage { Message = DataManagerMessages.Deleted, CompanyGlobalId = companyGlobalId, ProjectGlobalId = projectGlobalId });
            }
        }

        public void RemoveFinallyAsync(Guid companyGlobalId, Guid projectGlobalId)
        {
            this._logger.Info($"Deleting Project {projectGlobalId}.");
            // Deletes the project folder and everything in it recursively. A folder that is
            // already gone is ignored without a log entry.
            var dir = new DirectoryInfo(this.DirName(companyGlobalId, projectGlobalId));
            if (dir.Exists)
            {
                dir.Delete(true);
            }
        }

        #endregion

        #region private Members

        private string DataDirectory()
        {
            return _configurationDataService.GetDataDirectory();
        }

        private string DirName(Guid companyGlobalId, Guid projectGlobalId)
        {
            return Path.Combine(DataDirectory(), companyGlobalId.ToString("D"), projectGlobalId.ToString("D"));
        }

        /// <summary>
        /// A null or empty dataPath falls back to DirName. For example, company A and project B
        /// give &lt;data directory&gt;\A\B\MeasuringProject.xml, with both Guids in hyphenated "D"
        /// form.
        /// </summary>
        private string GetXmlFilename(Guid companyGlobalId, Guid projectGlobalId, string dataPath = null)
        {
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = DirName(companyGlobalId, projectGlobalId);
            }

            return Path.Combine(dataPath, ProjectXmlFilename);
        }

        public Project Load(Guid companyGlobalId, Guid projectGlobalId, string dataPath = null)
        {
            // Any exception is logged in the catch below and turns into a null result. This
            // includes a malformed file rejected by XmlDocument.Load and a failure of the company
            // lookup or the Guid checks.
            try
            {
                CheckGuidAndThrowException("companyGlobalId", companyGlobalId);
                CheckGuidAndThrowException("projectGlobalId", projectGlobalId);

                var filename = GetXmlFilename(companyGlobalId, projectGlobalId, dataPath);

                if (!File.Exists(filename))
                {
                    _logger.Warn(filename + " not found.");
                    return null;
                }

                // The company is read before the XML so that its name goes into the Project and
                // its sync knowledge is at hand for the 1.0 upgrade path.
                var company = this._companyDataService.Get(companyGlobalId);
                var tmpProject = new Project(companyGlobalId, company.Name, projectGlobalId);
                var changed = false;
                var doc = new XmlDocument();
                doc.Load(filename);
                // Each missing step of the root, Content, MeasuringProject path, or a missing Name
                // or Version attribute, returns null without any log entry.
                var root = doc.DocumentElement;
                if (root == null)
                {
                    return null;
                }

                var xtr = new RiXmlReader();

                root = root["Content"];
                if (root == null)
                {
                    return null;
                }

                root = root["MeasuringProject"];
                if (root == null)
                {
                    return null;
                }

                var xa = root.Attributes["Name"];
                if (xa == null)
                {
                    return null;
                }

                var name = xa.InnerText;
                tmpProject.Name = name;

                string version = "";
                xa = root.Attributes["Version"];
                if (xa == null)
                {
                    return null;
                }
                version = xa.InnerText;

                xtr.SetXmlElement(root);

                tmpProject.Description = xtr.ReadSchemaString("Description", "", false);

                // Only the exact string "1.0" takes the first branch. "1.1" and any other value,
                // including an unknown one, are read with the 1.1 layout.
                switch (version)
                {
                    case ProjectXmlVersion10:
                        // A 1.0 file carries no sync info of its own. An uninitialized project
                        // therefore gets sync data from the company, the company is saved right
                        // away, and changed forces the rewrite below.
                        if (!tmpProject.SyncDataInitialized())
                        {
                            // init Sync Version 1.0, uses only one knowledge
                            tmpProject.Init(company.SyncReplica, company.SyncKnowledgeProjects);
                            this._companyDataService.Save(company);
                            changed = true;
                        }
                        break;
                    case ProjectXmlVersion11:
                    default:
                        this.XmlLoadSyncInfo(xtr, root, tmpProject);

                        // When the element is missing, the knowledge is reset to empty and changed
                        // is set, so the rewrite stores an empty element. The break skips the
                        // SyncVersion loop.
                        var xmlSyncInclinoDataElement = root["SyncKnowledgeInclinoData"];
                        if (xmlSyncInclinoDataElement == null)
                        {
                            this._logger.Warn($"Error loading {tmpProject}: Element <SyncKnowledgeInclinoData> not found!");
                            tmpProject.SyncKnowledgeInclinoData = new SyncKnowledge();
                            changed = true;
                            break;
                        }

                        // Each SyncVersion child adds one Replica and Ticks pair, and children
                        // with other names are ignored. Ticks defaults to 0 when the element is
                        // absent.
                        foreach (XmlElement lxl in xmlSyncInclinoDataElement.ChildNodes)
                        {
                            if (lxl.Name == "SyncVersion")
                            {
                                xtr.SetXmlElement(lxl);
                                SyncVersion sv = new SyncVersion();
                                sv.Replica = xtr.ReadSchemaGuid("Replica", true);
                                sv.Ticks = xtr.ReadSchemaInteger64("Ticks", 0, false);
                                tmpProject.SyncKnowledgeInclinoData.Add(sv);
                            }
                        }
                        break;
                }

                if (changed)
                {
                    // The rewrite passes true for skipSyncUpdate and skipNotificationOnSave, so
                    // loading neither advances sync versions nor broadcasts a message. It uses the
                    // same dataPath, so the file read is the file overwritten. Example: a 1.0 file
                    // is loaded, sync data is initialized, and the file is saved as 1.1, so the
                    // next Load takes the 1.1 branch.
                    this.Save(tmpProject, true, true, dataPath);
                }

                return tmpProject;
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, "Load project failed");
            }

            return null;
        }

        /// <summary>
        /// For code consistency reasons
        /// </summary>
        public async Task SaveAsync(Project project, bool skipSyncUpdate, bool skipNotificationOnSave = false, string dataPath = null)
        {
            // Runs Save synchronously and discards its Result, so the returned task is already
            // complete when the caller gets it. Failures show only in the log and in the error
            // notification that Save sends.
            this.Save(project, skipSyncUpdate, skipNotificationOnSave, dataPath);
        }

        #region XML Save

        /// <summary>
        /// Writes Content, then MeasuringProject with Name and Version attributes, then
        /// Description, the sync info, and SyncKnowledgeInclinoData with one SyncVersion per entry.
        /// This is exactly the layout Load reads back. It returns true in every case.
        /// </summary>
        private bool XmlSave(RiXmlTextWriter xtw, Project project)
        {
            xtw.WriteStartElement("Content");
            {
                xtw.WriteStartElement("MeasuringProject");
                {
                    xtw.WriteAttributeSchemaString("Name", project.Name);
                    xtw.WriteAttributeSchemaString("Version", ProjectXmlVersion11);

                    xtw.WriteElementSchemaString("Description", project.Description);

                    this.XmlSaveSyncInfo(xtw, project);


                    xtw.WriteStartElement("SyncKnowledgeInclinoData");
                    foreach (SyncVersion sv in project.SyncKnowledgeInclinoData)
                    {
                        xtw.WriteStartElement("SyncVersion");
                        {
                            xtw.WriteElementSchemaGuid("Replica", sv.Replica);
                            xtw.WriteElementSchemaInt64("Ticks", sv.Ticks);
                        }
                        xtw.WriteEndElement();
                    }
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();
            }
            xtw.WriteEndElement(); // Content
            return true;
        }
        #endregion

        /// <summary>
        /// Reports the outcome through the Result and through messenger messages instead of
        /// throwing. On any exception it logs the error, sends a UserNotificationMessage carrying
        /// the exception text and returns an Error result.
        /// </summary>
        public Result Save(Project project, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string dataPath = null)
        {
            var result = new Result();
            try
            {
                CheckGuidAndThrowException("CompanyGlobalId", project.CompanyGlobalId);
                CheckGuidAndThrowException("GlobalId", project.GlobalId);

                var saveMessage = DataManagerMessages.Changed;
                var filename = GetXmlFilename(project.CompanyGlobalId, project.GlobalId, dataPath);

                var company = _companyDataService.Get(project.CompanyGlobalId);

                // check if directory for project exists, else create
                if (!Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    // new 
                    saveMessage = DataManagerMessages.New;
                    // A missing project folder is what marks a project as new. The message becomes
                    // New, sync data is initialized if needed, and the inclino-data knowledge is
                    // replaced by an empty one whatever the object held before.
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));

                    if (!project.SyncDataInitialized())
                    {
                        project.Init(company.SyncReplica, company.SyncKnowledgeProjects);
                    }

                    project.SyncKnowledgeInclinoData = new SyncKnowledge();
                }
                else
                {
                    // existing Project
                    if (!project.SyncDataInitialized())
                    {
                        _logger.Warn($"{project}: Init sync data");
                        project.Init(company.SyncReplica, company.SyncKnowledgeProjects);
                    }

                    // For an existing project, Update runs unless skipSyncUpdate is set. Load and
                    // RemoveAsync both pass true here.
                    if (!skipSyncUpdate)
                    {
                        project.Update(company.SyncReplica, company.SyncKnowledgeProjects);
                    }
                }

                FileInfo myFile = new FileInfo(filename);
                // Create overwrites and truncates any existing file. The using declaration
                // disposes the stream when the try block ends, after Close has been called.
                using var fileStream = myFile.Create();
                var xtw = new RiXmlTextWriter(new XmlTextWriter(fileStream, Encoding.UTF8));

                xtw.WriteStart();
                xtw.WriteGeneralInfo(VersionInfo.ProgramName, VersionInfo.ProgramVersion, VersionInfo.ProgramDate);
                XmlSave(xtw, project);
                xtw.WriteEnd();
                xtw.Close();

                // The company is saved after the file, so its knowledge objects, which were passed
                // to Init or Update above, are written out as well.
                _companyDataService.Save(company);

                // The message is New when the folder was created in this call, and Changed
                // otherwise.
                if (!skipNotificationOnSave)
                    _messenger.Send(new ProjectMessage() { CompanyGlobalId = project.CompanyGlobalId, ProjectGlobalId = project.GlobalId, Message = saveMessage });

                result.ResultType = ResultTypes.Success;
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, "Save project failed.");
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = ex.Message });
                result.ResultType = ResultTypes.Error;
            }

            return result;
        }

        #endregion
    }
}
