/*
 * Stores each VertTunnel as VertTunnel.xml in its own folder, named by its GlobalId, under the
 * vertical data directory. Get reads one item through an in-memory cache and falls back to Load,
 * which parses the file with RiXmlReader and rewrites older files that lack the Lannolix block.
 * Save invalidates the cache, writes the file with RiXmlTextWriter and sends a VertTunnelMessage
 * marked New or Changed. The project listing scans the item folders and loads each one, and
 * RemoveAsync drops the cache entry and deletes the folder. Errors in Load and Save are logged and
 * do not reach the caller.
 */
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using BRADENO.ServiceLayer.DataService.Abstract;
using NLog;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
    public class VertTunnelDataService : BaseDataService, IVertTunnelDataService
    {
        /// <summary>
        /// Keyed by GlobalId; Save and RemoveAsync invalidate the entry so the next Get rereads the
        /// file.
        /// </summary>
        private InMemoryCache<VertTunnel> _cache;

        public const string VertTunnelXmlFilename = "VertTunnel.xml";
        /// <summary>
        /// Only files whose VertTunnel element carries exactly this Version attribute are loaded,
        /// and Save always writes it.
        /// </summary>
        private const string VertTunnelXmlVersion10 = "1.0";

        public VertTunnelDataService(IConfigurationDataService configurationDataService,
            IMessenger messenger, IMemoryCache cache)
        {
            _configurationDataService = configurationDataService;
            _messenger = messenger;
            this._cache = new InMemoryCache<VertTunnel>(cache, "VertTunnel", 30);
        }
        /// <summary>
        /// On a cache miss Load parses the file; a null from Load means the file is missing,
        /// malformed or of another version.
        /// </summary>
        public VertTunnel Get(Guid globalId)
        {
            return _cache.GetOrCreateCache(globalId, () => Load(globalId));
        }

        public IEnumerable<VertTunnel> Get(Guid projectGlobalId, Boolean fullyLoadItems)
        {
            // The flag is overwritten, so every listed item is fully loaded through Get and
            // filtered by its stored ProjectGlobalId.
            fullyLoadItems = true;

            List<VertTunnel> vertTunnels = new List<VertTunnel>();
            // The data directory is created on first use, so a fresh setup lists nothing instead
            // of throwing.
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(_configurationDataService.GetHKVerticalDataDirectory()));
            if (!dir.Exists)
            {
                dir.Create();
            }

            foreach (DirectoryInfo subdir in dir.EnumerateDirectories())
            {
                // Only folders that contain VertTunnel.xml and are named by a GUID count; other
                // folders are skipped, and names that are not GUIDs are logged.
                if (File.Exists(Path.Combine(subdir.FullName, VertTunnelXmlFilename)))
                {
                    if (Guid.TryParse(subdir.Name, out var id))
                    {
                        if (fullyLoadItems)
                        {
                            var vt = Get(id);
                            if (vt != null)
                            {
                                if (vt.ProjectGlobalId == projectGlobalId)  // für den Fall, dass mal mehrere Projekte unterstützt werden! Dann wäre ne zweite Schicht von Foldern ttuuuuulllll!
                                    vertTunnels.Add(vt);
                            }
                            else
                                _logger.Warn($"Load VertTunnel failed for {id}");
                        }
                        else
                        {
                            vertTunnels.Add(new VertTunnel() { GlobalId = id });
                        }
                    }
                    else
                    {
                        _logger.Warn("Parse Guid failed for " + subdir.Name);
                    }
                }
            }

            return vertTunnels;
        }

        public Task<IEnumerable<VertTunnel>> GetAsync(Guid projectGlobalId, Boolean fullyLoadItems)
        {
            // Runs the synchronous listing on a thread-pool task; any exception surfaces through
            // the returned task.
            return Task.Factory.StartNew(() => Get(projectGlobalId, fullyLoadItems));
        }

        public async Task SaveAsync(VertTunnel vertTunnel, Boolean skipNotificationOnSave = false, string dataPath = null)
        {
            // Save catches its own errors, so this task completes normally even when the write
            // fails.
            await Task.Factory.StartNew(() => Save(vertTunnel, skipNotificationOnSave, dataPath));
        }

        public void RemoveAsync(Guid globalId)
        {
            // Runs synchronously; the cache entry is dropped before the folder is deleted, so a
            // later Get finds no file and goes through Load again.
            _cache.Invalidate(globalId);

            DirectoryInfo di = new DirectoryInfo(DirName(globalId));
            if (di.Exists)
            {
                // Deletes the whole item folder recursively; the Deleted message is sent only if
                // the folder existed.
                di.Delete(true);
                _messenger.Send(new VertTunnelMessage(){Message = DataManagerMessages.Deleted, VertTunnelGlobalId = globalId});
            }

        }

        /// <summary>
        /// One folder per item, named by the lower-case hyphenated GUID under the vertical data
        /// directory.
        /// </summary>
        string DirName(Guid globalId)
        {

            return Path.Combine(_configurationDataService.GetHKVerticalDataDirectory(), globalId.ToString("D"));
        }

        /// <summary>
        /// A non-empty dataPath replaces the item folder, so the same file name can be read or
        /// written in another place.
        /// </summary>
        private string GetXmlFilename(Guid globalId, string dataPath = null)
        {
            if (String.IsNullOrEmpty(dataPath))
                dataPath = DirName(globalId);

            return Path.Combine(dataPath, VertTunnelXmlFilename);
        }

        /// <summary>
        /// Liest die Definitionsdaten aus einer *.VertTunnel-Datei
        /// </summary>
        public VertTunnel Load(Guid globalId, Boolean skipNotificationOnSave = false, string dataPath = null)
        {
            bool needResave;

            try
            {
                // Any failure from here on, including XML and value parse errors, is caught below,
                // logged and turned into null.
                CheckGuidAndThrowException(nameof(globalId), globalId);

                var filePath = GetXmlFilename(globalId, dataPath);
                if (File.Exists(filePath) == false)
                {
                    _logger.Warn($"{filePath} not found.");
                    return null;
                }

                VertTunnel vertTunnel = new VertTunnel(globalId, Guid.Empty);

                needResave = false;
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities referenced
                // by the file.
                doc.XmlResolver = null;
                doc.Load(filePath);

                XmlElement xmlElementRoot = doc.DocumentElement;
                if (xmlElementRoot == null)
                    return null;

                RiXmlReader rixrd = new RiXmlReader();

                // Expected shape: any root element, then Content, then VertTunnel with Name and
                // Version attributes; each missing step returns null without a log entry.
                xmlElementRoot = xmlElementRoot["Content"];
                if (xmlElementRoot == null)
                    return null;

                xmlElementRoot = xmlElementRoot["VertTunnel"];
                if (xmlElementRoot == null)
                    return null;

                XmlAttribute xmlATT = xmlElementRoot.Attributes["Name"];
                if (xmlATT == null)
                    return null;

                // dieser Tag hat wenigstens doch einen Namen
                vertTunnel.Name = xmlATT.InnerText;

                xmlATT = xmlElementRoot.Attributes["Version"];
                if (xmlATT == null)
                    return null;

                if (xmlATT.InnerText != VertTunnelXmlVersion10)
                    return null;

                // Einlesen der Daten der Datei
                rixrd.SetXmlElement(xmlElementRoot);

                // Values come from child elements of VertTunnel; the GlobalId stored in the file
                // replaces the one passed in.
                vertTunnel.GlobalId = rixrd.ReadSchemaGuid("GlobalId");
                vertTunnel.ProjectGlobalId = rixrd.ReadSchemaGuid("ProjectGlobalId");
                vertTunnel.Description = rixrd.ReadSchemaString("Description");
                vertTunnel.MLevel1GlobalId = rixrd.ReadSchemaGuid("MLevel1GlobalId");
                vertTunnel.MLevel2GlobalId = rixrd.ReadSchemaGuid("MLevel2GlobalId");

                // Diameter is required: a missing value logs an error and reads as 0.
                vertTunnel.Diameter = rixrd.ReadSchemaDouble("Diameter", false);

                // A missing date reads as default(DateTime); malformed text throws and ends in the
                // catch, so the whole load returns null.
                vertTunnel.LastExportedMSeriesDate = rixrd.ReadSchemaDateTime("LastExportedMSeriesDate");

                //Lannolix
                XmlElement lannolixEl = xmlElementRoot["Lannolix"];
                // Older files without <Lannolix> are accepted with an empty endpoint and then
                // rewritten so the element exists next time.
                if (lannolixEl is null)
                {
                    _logger.Warn($"Error loading {vertTunnel}': Element <Lannolix> not found!");
                    vertTunnel.OpcUaEndpoint = String.Empty;
                    needResave = true;
                }
                else
                {
                    // The reader moves into Lannolix, and the endpoint is optional there with an
                    // empty default.
                    rixrd.SetXmlElement(lannolixEl);
                    vertTunnel.OpcUaEndpoint = rixrd.ReadSchemaString("OpcUaEndpoint", String.Empty,true);
                }

                if (needResave)
                {
                    // Rewrites the file with the now complete structure without notifying
                    // listeners; passing the same dataPath keeps the rewrite in the place it was
                    // read from.
                    Save(vertTunnel, true, dataPath);
                }


                return vertTunnel;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Load VertTunnel failed");
            }

            return null;
        }

        /// <summary>
        /// Writes the Content and VertTunnel block in the shape Load expects; Name and Version must
        /// follow the start element directly, since XmlTextWriter refuses attributes once child
        /// content has begun.
        /// </summary>
        private bool XmlSave(RiXmlTextWriter xtw,
            VertTunnel vertTunnel)
        {
            XmlSaveStartContent(xtw);
            xtw.WriteStartElement("VertTunnel");
            xtw.WriteAttributeSchemaString("Name", vertTunnel.Name);
            xtw.WriteAttributeSchemaString("Version", VertTunnelXmlVersion10);

            //Meta
            xtw.WriteElementSchemaGuid("GlobalId", vertTunnel.GlobalId);
            xtw.WriteElementSchemaGuid("ProjectGlobalId", vertTunnel.ProjectGlobalId);
            xtw.WriteElementSchemaString("Description", vertTunnel.Description);
            xtw.WriteElementSchemaGuid("MLevel1GlobalId", vertTunnel.MLevel1GlobalId);
            xtw.WriteElementSchemaGuid("MLevel2GlobalId", vertTunnel.MLevel2GlobalId);

            xtw.WriteElementSchemaDouble("Diameter", vertTunnel.Diameter);

            xtw.WriteElementSchemaDateTime("LastExportedMSeriesDate", vertTunnel.LastExportedMSeriesDate);

            //Lannolix
            xtw.WriteStartElement("Lannolix");
            xtw.WriteElementSchemaString("OpcUaEndpoint", vertTunnel.OpcUaEndpoint);
            xtw.WriteEndElement();

            // Closes VertTunnel; the Content wrapper is closed by XmlSaveEndContent.
            xtw.WriteEndElement();
            XmlSaveEndContent(xtw);
            return true;
        }

        /// <summary>
        /// The Content start and end helpers must be called as a pair around the item block.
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

        public void Save(VertTunnel vertTunnel, Boolean skipNotificationOnSave = false, string dataPath = null)
        {
            try
            {
                // Invalidated first, so even a failed write leaves no stale copy in the cache.
                _cache.Invalidate(vertTunnel.GlobalId);

                DataManagerMessages dataManagerMessages = DataManagerMessages.Changed;

                // With a dataPath, the existence check below applies to that folder, so New or
                // Changed depends on where the file is written.
                var filename = GetXmlFilename(vertTunnel.GlobalId, dataPath);
                // A new folder means a new item, which is reported as New instead of Changed
                // so list views refresh.
                if (!Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    dataManagerMessages = DataManagerMessages.New;
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                }

                FileInfo fileInfo = new FileInfo(filename);
                // Create truncates any existing file; the using declaration disposes the stream
                // when the method ends, after the Close below.
                using var fileStream = fileInfo.Create();

                RiXmlTextWriter rixtw = new RiXmlTextWriter(new XmlTextWriter(fileStream, Encoding.UTF8));
                // Order matters: declaration and Belrenex root, then Info, then the content, then
                // WriteEnd closes the root before Close flushes and releases the file.
                rixtw.WriteStart();

                rixtw.WriteGeneralInfo(VersionInfo.ProgramName,
                    VersionInfo.ProgramVersion,
                    VersionInfo.ProgramDate);

                XmlSave(rixtw, vertTunnel);
                rixtw.WriteEnd();
				rixtw.Close();

                // Load's own rewrite passes true here, so listeners hear only about saves made by
                // callers.
                if (!skipNotificationOnSave)
                    _messenger.Send(new VertTunnelMessage() { VertTunnelGlobalId = vertTunnel.GlobalId, Message = dataManagerMessages });

            }
            catch (Exception e)
            {
                // Errors are not rethrown, so callers, SaveAsync included, see normal completion;
                // the user gets the exception text as an error notification instead.
                _logger.Error(e, "Save VertTunnel failed.");
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = e.Message });
            }
        }
    }
}
