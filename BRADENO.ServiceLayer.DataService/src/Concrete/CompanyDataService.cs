/*
 * Stores each company as Company.xml in its own folder, named by the company's GlobalId, under the
 * configured data directory, and loads, lists, saves and removes those files. Single lookups go
 * through a memory cache filled by Load, and Save and removal invalidate the cache entry before
 * touching disk. Load parses a fixed element layout, fills in a missing Lannolix or Sync section
 * with defaults and then rewrites the file, while Save writes that same layout and reports New or
 * Changed through the messenger. Failures are logged and surfaced as null results or user
 * notifications instead of exceptions.
 */
using System.Xml;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.DataService.Abstract;
using Microsoft.Extensions.Caching.Memory;
using DALTEDOR.Sync;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
    public class CompanyDataService : BaseDataService, ICompanyDataService
    {
        /// <summary>
        /// Company cache keyed by GlobalId; entries are filled lazily by Get(Guid) and invalidated
        /// by Save and RemoveAsync.
        /// </summary>
        private InMemoryCache<Company> _cache;

        public const string CompanyXmlFilename = "Company.xml";
        /// <summary>
        /// The only format version Load accepts; any other Version attribute makes Load return
        /// null.
        /// </summary>
        private const string CompanyXmlVersion10 = "1.0";


        public CompanyDataService(IConfigurationDataService configurationDataService, IMessenger messenger,
            IMemoryCache cache)
        {
            _configurationDataService = configurationDataService;
            _messenger = messenger;

            _cache = new InMemoryCache<Company>(cache, "Company", 30);
        }

        public Company Get(Guid globalId)
        {
            // On a cache miss the factory calls Load with its default arguments, so the standard
            // folder is read and any repair save sends no notification.
            return _cache.GetOrCreateCache(globalId, () => { return Load(globalId); });
        }

        /// <summary>
        /// Scans the subfolders of the data directory; a folder counts only if it holds Company.xml
        /// and its name parses as a GUID. With fullyLoadItems false each result is a stub carrying
        /// only GlobalId, and no file is read.
        /// </summary>
        public IEnumerable<Company> Get(bool fullyLoadItems)
        {
            var result = new List<Company>();
            var rootDir = new DirectoryInfo(_configurationDataService.GetDataDirectory());
            foreach (var dir in rootDir.EnumerateDirectories())
            {
                var file = Path.Combine(dir.FullName, CompanyXmlFilename);
                if (File.Exists(file))
                {
                    if (Guid.TryParse(dir.Name, out Guid globalId))
                    {
                        if (fullyLoadItems)
                        {
                            var company = Get(globalId);
                            if (company != null)
                            {
                                result.Add(company);
                            }
                            else
                            {
                                _logger.Warn($"Load Company failed for {globalId}");
                            }
                        }
                        else
                        {
                            result.Add(new Company { GlobalId = globalId });
                        }
                    }
                    else
                    {
                        // For example, a leftover Remove_<guid> folder that still holds
                        // Company.xml ends up here, because the prefix makes Guid.TryParse fail.
                        _logger.Warn($"Parse Guid failed for {dir.Name}");
                    }
                }
            }
            return result;
        }

        public Task<IEnumerable<Company>> GetAsync(bool fullyLoadItems)
        {
            // Runs the synchronous folder scan on a thread-pool task; the scan itself awaits
            // nothing.
            return Task<IEnumerable<Company>>.Factory.StartNew(() => { return Get(fullyLoadItems); });
        }

        public async Task SaveAsync(Company company, bool skipNotificationOnSave = false, string? dataPath = null)
        {
            await Task.Factory.StartNew(() => Save(company, skipNotificationOnSave, dataPath));
        }
        /// <summary>
        /// Invalidates the cache, then renames the company folder to Remove_&lt;guid&gt; before
        /// deleting it recursively, so the folder leaves its GUID-named location in one step even
        /// if the recursive delete later fails.
        /// </summary>
        public void RemoveAsync(Guid globalId)
        {
            _cache.Invalidate(globalId);
            var companyDir = new DirectoryInfo(DirName(globalId));
            if (companyDir.Exists)
            {
                var tempDir = Path.Combine(DataDirectory(), "Remove_" + globalId.ToString("D"));
                try
                {
                    companyDir.MoveTo(tempDir);
                    // The Deleted message goes out as soon as the move succeeds, whether or not
                    // the later delete works.
                    _messenger.Send(new CompanyMessage { Message = DataManagerMessages.Deleted, CompanyGlobalId = globalId });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Remove company failed");
                }
                // This delete runs even when the move failed; if tempDir then does not exist,
                // Directory.Delete throws and the error is only logged.
                try
                {
                    Directory.Delete(tempDir, true);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Finally delete company failed");
                }
            }
        }

        private string DataDirectory()
        {
            return _configurationDataService.GetDataDirectory();
        }

        private string DirName(Guid globalId)
        {
            return Path.Combine(_configurationDataService.GetDataDirectory(), globalId.ToString("D"));
        }

        /// <summary>
        /// A null or empty dataPath falls back to the standard location, e.g. &lt;data
        /// directory&gt;/&lt;guid in "D" format&gt;/Company.xml.
        /// </summary>
        private string GetXmlFilename(Guid globalId, string? dataPath = null)
        {
            if (String.IsNullOrEmpty(dataPath))
            {
                dataPath = DirName(globalId);
            }
            return Path.Combine(dataPath, CompanyXmlFilename);
        }

        /// <summary>
        /// Returns null instead of throwing: on a missing file, a missing Content or Company
        /// element, a missing Name or Version attribute, a version other than 1.0, or any
        /// exception, which is caught and logged below.
        /// </summary>
        public Company? Load(Guid globalId, bool skipNotificationOnSave = false, string? dataPath = null)
        {
            try
            {
                // An empty GUID throws here and lands in the catch below, so the caller just
                // receives null.
                CheckGuidAndThrowException(nameof(globalId), globalId);

                var file = GetXmlFilename(globalId, dataPath);
                if (!File.Exists(file))
                {
                    _logger.Warn($"{file} not found.");
                    return null;
                }

                var newObj = new Company(globalId);

                bool needResave = false;

                var xmlDoc = new XmlDocument();
                xmlDoc.Load(file);
                var rootNode = xmlDoc.DocumentElement;
                if (rootNode == null)
                {
                    return null;
                }

                var xr = new RiXmlReader();

                rootNode = rootNode["Content"];
                if (rootNode == null)
                {
                    return null;
                }

                rootNode = rootNode["Company"];
                if (rootNode == null)
                {
                    return null;
                }
                var attribute = rootNode.Attributes["Name"];
                if (attribute == null)
                {
                    return null;
                }
                newObj.Name = attribute.InnerText;

                attribute = rootNode.Attributes["Version"];
                if (attribute == null)
                {
                    return null;
                }

                if (attribute.InnerText != CompanyXmlVersion10)
                {
                    return null;
                }

                xr.SetXmlElement(rootNode);

                // The GlobalId element from the file replaces the one passed in, so the returned
                // object carries whatever the file says.
                newObj.GlobalId = xr.ReadSchemaGuid("GlobalId", true);
                newObj.Description = xr.ReadSchemaString("Description", String.Empty, false);

                var partNode = rootNode["Lannolix"];
                if (partNode == null)
                {
                    // A missing <Lannolix> block is treated as blank login details and marks the
                    // file for rewriting.
                    _logger.Warn($"Error loading {newObj}': Element <Lannolix> not found!");
                    newObj.LannolixHostAddress = String.Empty;
                    newObj.LannolixPassword = String.Empty;
                    newObj.LannolixUserId = String.Empty;
                    needResave = true;
                }
                else
                {
                    xr.SetXmlElement(partNode);
                    newObj.LannolixHostAddress = xr.ReadSchemaString("HostAddress", String.Empty, true);
                    newObj.LannolixPassword = xr.ReadSchemaString("Password", String.Empty, true);
                    newObj.LannolixUserId = xr.ReadSchemaString("UserId", String.Empty, true);
                }

                partNode = rootNode["Sync"];
                if (partNode == null)
                {
                    _logger.Warn($"Error loading {newObj}: Element <Sync> not found!");
                    // A missing <Sync> gets a brand-new replica GUID and empty knowledge, which
                    // the repair save below then persists.
                    newObj.SyncReplica = Guid.NewGuid();
                    newObj.SyncKnowledgeProjects = new SyncKnowledge();
                    needResave = true;
                }
                else
                {
                    xr.SetXmlElement(partNode);
                    // <Sync>
                    newObj.SyncReplica = xr.ReadSchemaGuid("Replica", true);
                    var childNode = partNode["SyncKnowledgeProjects"];
                    if (childNode == null)
                    {
                        _logger.Warn($"Error loading {newObj}: Element <SyncKnowledgeProjects> not found!");
                        newObj.SyncKnowledgeProjects = new SyncKnowledge();
                        needResave = true;
                    }
                    else
                    {
                        // <SyncKnowledgeProjects> are SyncVersion
                        foreach (XmlElement version in childNode.ChildNodes)
                        {
                            // Only SyncVersion children are read; each one is added to the
                            // knowledge in document order.
                            if (version.Name == "SyncVersion")
                            {
                                xr.SetXmlElement(version);
                                var syncVersion = new SyncVersion();
                                syncVersion.Replica = xr.ReadSchemaGuid("Replica", true);
                                syncVersion.Ticks = xr.ReadSchemaInteger64("Ticks", 0, false);
                                newObj.SyncKnowledgeProjects.Add(syncVersion);
                            }
                        }
                    }
                }

                if (needResave)
                {
                    // The repair save writes to the same folder the file was read from and skips
                    // the change notification; it also invalidates this company's cache entry.
                    Save(newObj, true, dataPath);
                }

                return newObj;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Load company failed");
            }
            return null;
        }

        /// <summary>
        /// The element order written here is the order Load expects: Content, Company with Name and
        /// Version attributes, GlobalId, Description, Lannolix, then Sync.
        /// </summary>
        private bool XmlSave(RiXmlTextWriter xtw, Company company)
        {
            XmlSaveStartContent(xtw);
            xtw.WriteStartElement("Company");
            xtw.WriteAttributeSchemaString("Name", company.Name);
            xtw.WriteAttributeSchemaString("Version", CompanyXmlVersion10);

            xtw.WriteElementSchemaGuid("GlobalId", company.GlobalId);
            xtw.WriteElementSchemaString("Description", company.Description);

            xtw.WriteStartElement("Lannolix");
            xtw.WriteElementSchemaString("HostAddress", company.LannolixHostAddress);
            xtw.WriteElementSchemaString("Password", company.LannolixPassword);
            xtw.WriteElementSchemaString("UserId", company.LannolixUserId);
            xtw.WriteEndElement();

            xtw.WriteStartElement("Sync");
            xtw.WriteElementSchemaGuid("Replica", company.SyncReplica);
            xtw.WriteStartElement("SyncKnowledgeProjects");
            // One SyncVersion element per knowledge entry; an empty collection yields an empty
            // SyncKnowledgeProjects element, which Load reads back as no entries.
            foreach (var kp in company.SyncKnowledgeProjects)
            {
                xtw.WriteStartElement("SyncVersion");
                xtw.WriteElementSchemaGuid("Replica", kp.Replica);
                xtw.WriteElementSchemaInt64("Ticks", kp.Ticks);
                xtw.WriteEndElement();
            }
            // Closes SyncKnowledgeProjects, Sync and Company in that order; Content is closed by
            // XmlSaveEndContent.
            xtw.WriteEndElement();
            xtw.WriteEndElement();
            xtw.WriteEndElement();
            XmlSaveEndContent(xtw);

            // Always returns true; any failure surfaces as an exception caught in Save.
            return true;
        }

        /// <summary>
        /// Opens the Content wrapper that Load looks for; each call must be matched by
        /// XmlSaveEndContent.
        /// </summary>
        public static bool XmlSaveStartContent(RiXmlTextWriter xtw)
        {
            xtw.WriteStartElement("Content");
            return true;
        }

        public static bool XmlSaveEndContent(RiXmlTextWriter xtw)
        {
            xtw.WriteEndElement();
            return true;
        }

        public void Save(Company company, bool skipNotificationOnSave = false, string? dataPath = null)
        {
            try
            {
                // Invalidated first, before any disk step that could throw.
                _cache.Invalidate(company.GlobalId);

                var dms = DataManagerMessages.Changed;
                // Check Directory
                var dirName = String.IsNullOrEmpty(dataPath) ? DirName(company.GlobalId) : dataPath;
                var fileName = GetXmlFilename(company.GlobalId, dataPath);

                // The directory check uses the folder the file is written to, so dataPath when
                // given, else the standard folder.
                if (!Directory.Exists(dirName))
                {
                    // A folder that does not exist yet marks this as a new company: it is
                    // announced as New and gets a fresh sync replica and empty knowledge,
                    // overwriting whatever the caller's object held.
                    dms = DataManagerMessages.New;
                    Directory.CreateDirectory(dirName);
                    company.SyncReplica = Guid.NewGuid();
                    company.SyncKnowledgeProjects = new SyncKnowledge();
                }

                var fileInfo = new FileInfo(fileName);
                // FileInfo.Create overwrites any existing Company.xml; the stream is disposed at
                // method exit, after xtw.Close.
                using var fileStream = fileInfo.Create();
                var xtw = new RiXmlTextWriter(new XmlTextWriter(fileStream, Encoding.UTF8));
                xtw.WriteStart();
                xtw.WriteGeneralInfo(VersionInfo.ProgramName, VersionInfo.ProgramVersion, VersionInfo.ProgramDate);

                XmlSave(xtw, company);

                xtw.WriteEnd();
                xtw.Close();
                // When no exception occurred, subscribers get New or Changed; Load's repair path
                // passes true to stay silent.
                if (!skipNotificationOnSave)
                {
                    _messenger.Send(new CompanyMessage
                    {
                        CompanyGlobalId = company.GlobalId,
                        Message = dms
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors are not rethrown: they are logged and shown to the user as an error
                // notification carrying the exception message.
                _logger.Error(ex, "Save company failed.");
                _messenger.Send(new UserNotificationMessage
                {
                    Type = NotificationType.Error,
                    Message = ex.Message,
                });
            }
        }
    }
}
