/*
 * Writes a measurement series or a measuring level to export files, as a tab-separated text table
 * or as XML through RiXmlTextWriter. GetExportDir builds and creates the target folder from the
 * configured export root plus company, project and optionally level GUIDs. Callers pass that
 * folder as exportDir. Each export method catches any exception, logs it, and sends a success or
 * failure UserNotificationMessage through the messenger. The file path is built before any I/O and
 * returned even when the export fails.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using CommunityToolkit.Mvvm.Messaging;
using Ninject;
using NLog;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;

namespace BRADENO.ServiceLayer.Concrete
{
    public class ExportService : IExportService
    {
        private readonly IMessenger _messenger;
        private readonly IConfigurationDataService _configurationDataService;
        private readonly IMSeriesDataService _mSeriesDataService;
        private readonly IMLevelDataService _mLevelDataService;
        private readonly IProjectDataService _projectDataService;
        private readonly Logger _logger = LogManager.GetLogger("ExportService");

        public ExportService(IMessenger messenger, IConfigurationDataService configurationDataService, IMSeriesDataService mSeriesDataService, IMLevelDataService mLevelDataService, IProjectDataService projectDataService)
        {
            _messenger = messenger;
            _configurationDataService = configurationDataService;
            _mSeriesDataService = mSeriesDataService;
            _mLevelDataService = mLevelDataService;
            _projectDataService = projectDataService;
        }
        /// <summary>
        /// A null configured root is treated as empty, so the result is then a relative path. Guids
        /// in "D" form are hyphenated, and CreateDirectory also creates any missing parent folders.
        /// </summary>
        public string GetExportDir(Guid companyGlobalId, Guid projectGuid)
        {
            var dir = _configurationDataService.GetExportDirectory();
            dir = Path.Combine(dir ?? string.Empty, companyGlobalId.ToString("D"), projectGuid.ToString("D"));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// Same as the overload above, with one more folder level for the measuring level.
        /// </summary>
        public string GetExportDir(Guid companyGlobalId, Guid projectGuid, Guid mLevelGuid)
        {
            var dir = _configurationDataService.GetExportDirectory();
            dir = Path.Combine(dir ?? string.Empty, companyGlobalId.ToString("D"), projectGuid.ToString("D"), mLevelGuid.ToString("D"));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// The file is named after the series GlobalId; default Guid formatting matches the "D"
        /// folder names. FileMode.Create overwrites an earlier export of the same series. The
        /// output is four header lines, a blank line, then the value table.
        /// </summary>
        public string ExportTxt(MSeries ms, string exportDir)
        {
            var fileName = string.Empty;
            try
            {
                var path = ms.GlobalId.ToString() + ".txt";
                fileName = exportDir + Path.DirectorySeparatorChar + path;
                // Project and level names are looked up before the file is opened, so a failed
                // lookup leaves no file behind.
                var pName = _projectDataService.Get(ms.CompanyGlobalId, ms.ProjectGlobalId,"").Name;
                var mName = _mLevelDataService.Get(ms.CompanyGlobalId, ms.ProjectGlobalId, ms.MLevelGlobalId, null).Name;
                using (var fs = new FileStream(fileName, FileMode.Create))
                {
                    var w = new StreamWriter(fs);
                    w.WriteLine(TechnicalTerms.Project + ":\t" + pName);
                    w.WriteLine(TechnicalTerms.MLevel + ":\t" + mName);
                    w.WriteLine(TechnicalTerms.MSeriesSingular + ":\t" + ms.Name);
                    w.WriteLine(AppResources.Date + ":\t" + ms.Date.ToShortDateString() + " " + ms.Date.ToShortTimeString());
                    w.WriteLine();
                    ExportMValuesTable(w, ms);
                    // Close flushes the writer. If an exception comes first, the using block
                    // disposes the stream but buffered text may not be written.
                    w.Close();
                }
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Success, Message = string.Format(AppResources.ExportFinished, ms.Name) });
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = string.Format(AppResources.ExportFailed, ms.Name) });
            }
            return fileName;
        }

        /// <summary>
        /// There is one column per sensor and round, grouped by sensor. Example: sensors A and B
        /// with 2 rounds give the header Step text, A1, A2, B1, B2. A second row holds "m" and each
        /// column's export unit. Then each value row follows, starting with its depth.
        /// </summary>
        private void ExportMValuesTable(StreamWriter w, MSeries ms)
        {
            var numberOfRounds = MSeries.DetermineNumberOfMeasuringRounds(ms.MeasuringSequence);
            var s = TechnicalTerms.Step;
            foreach (var sensor in ms.Sensors)
            {
                for (var j = 1; j <= numberOfRounds; j++)
                {
                    // This adds a tab before each column after the first label. Since s starts
                    // non-empty, every column gets one unless the Step text is empty.
                    if (!string.IsNullOrEmpty(s))
                        s += "\t";
                    s += sensor.Sensorclass.Name + j;
                }
            }
            w.WriteLine(s);
            s = "m";
            foreach (var sensor in ms.Sensors)
            {
                for (var j = 1; j <= numberOfRounds; j++)
                {
                    if (!String.IsNullOrEmpty(s))
                        s += "\t";
                    s += sensor.Sensorclass.ExportUnit;
                }
            }
            w.WriteLine(s);
            // A single buffer is reused for every cell; GetValue overwrites it with each cell's
            // value, so no value from the previous cell is written.
            double mValue = default;
            foreach (var mvr in ms.MValues)
            {
                // The depth uses one decimal place, formatted with the current culture.
                s = mvr.Depth.ToString("0.0");
                foreach (var sensor in ms.Sensors)
                {
                    for (var j = 1; j <= numberOfRounds; j++)
                    {
                        if (!String.IsNullOrEmpty(s))
                            s += "\t";
                        mvr.GetValue(j, sensor.Sensortyp, out mValue);
                        // The stored value is turned into a display value using the sensor offset,
                        // then formatted and scaled by the sensor class.
                        mValue = MeasuredValueConverter.SavedValueToDisplayValue(mValue, sensor.Offset);
                        s += sensor.Sensorclass.FormatAndScaleMValue(mValue);
                    }
                }
                w.WriteLine(s);
            }
        }
        
        /// <summary>
        /// The file name is the local time to the second plus the series name, so repeated exports
        /// do not overwrite each other. The series is written inside a Content element between the
        /// writer's start and end sections. It uses an IMSeriesDataService resolved from the
        /// kernel, not the constructor's field.
        /// </summary>
        public string ExportXml(MSeries ms, string exportDir)
        {
            var fileName = string.Empty;
            try
            {
                var path = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " - " + ms.Name + ".xml";
                fileName = exportDir + Path.DirectorySeparatorChar + path;
                var writer = new RiXmlTextWriter(new XmlTextWriter(fileName, Encoding.UTF8));
                writer.WriteStart();
                writer.WriteGeneralInfo(VersionInfo.ProgramName, VersionInfo.ProgramVersion, VersionInfo.ProgramDate);
                var mss = NinjectKernel.GetStandardKernel().Get<IMSeriesDataService>();
                writer.WriteStartElement("Content");
                mss.XmlSave(writer, ms);
                writer.WriteEndElement();
                writer.WriteEnd();
                writer.Close();
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Success, Message = string.Format(AppResources.ExportFinished, ms.Name) });
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = string.Format(AppResources.ExportFailed, ms.Name) });
            }
            return fileName;
        }

        /// <summary>
        /// The level's start and end sections are always written. When includeMSeries is set, each
        /// series stored in the level's data folder is written between them.
        /// </summary>
        public string ExportXml(MLevel ml, string exportDir, bool includeMSeries)
        {
            var fileName = string.Empty;
            try
            {
                var path = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " - " + ml.Name + ".xml";
                fileName = exportDir + Path.DirectorySeparatorChar + path;
                var writer = new RiXmlTextWriter(new XmlTextWriter(fileName, Encoding.UTF8));
                writer.WriteStart();
                writer.WriteGeneralInfo(VersionInfo.ProgramName, VersionInfo.ProgramVersion, VersionInfo.ProgramDate);
                writer.WriteStartElement("Content");
                var mss = NinjectKernel.GetStandardKernel().Get<IMSeriesDataService>();
                var mls = NinjectKernel.GetStandardKernel().Get<IMLevelDataService>();
                mls.XmlSaveStartMLevel(writer, ml);
                if (includeMSeries)
                {
                    MSeries ms = null;
                    // This is the level's data folder: company, project and level GUIDs under the
                    // data directory.
                    var path2 = Path.Combine(_configurationDataService.GetDataDirectory(), ml.CompanyGlobalId.ToString("D"), ml.ProjectGlobalId.ToString("d"), ml.GlobalId.ToString("D"));
                    if (Directory.Exists(path2))
                    {
                        var dinfo = new DirectoryInfo(path2);
                        var finfos = dinfo.GetFiles("*.xml");
                        if (finfos.Length != 0)
                        {
                            for (var i = 0; i < finfos.Length; i++)
                            {
                                // Every other .xml file name must parse as a Guid. A name that
                                // does not parse throws, and the outer catch then reports the
                                // export as failed. Series come out in the order GetFiles returns
                                // them.
                                if (finfos[i].Name != "MeasuringLevel.xml")
                                {
                                    var id = Guid.Parse(Path.GetFileNameWithoutExtension(finfos[i].Name));
                                    ms = mss.Get(ml.CompanyGlobalId, ml.ProjectGlobalId, ml.GlobalId, id, null);
                                    mss.XmlSave(writer, ms);
                                }
                            }
                        }
                    }
                }
                mls.XmlSaveEndMLevel(writer, ml);
                writer.WriteEndElement();
                writer.WriteEnd();
                writer.Close();
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Success, Message = string.Format(AppResources.ExportFinished, ml.Name) });
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _messenger.Send(new UserNotificationMessage() { Type = NotificationType.Error, Message = string.Format(AppResources.ExportFailed, ml.Name) });
            }
            return fileName;
        }
    }
}
