/*
 * Stores each measuring series as an XML file in a folder per company, project and measuring level
 * under the configured data directory; continuous-mode series also have a CSV file beside it,
 * which the XML names. Loading runs Get or GetAsync, then Load, then XmlLoad, which reads the
 * header fields, the sensor parameters and, for fixed or variable step mode, the measured values.
 * Saving runs Save, then XmlSave, which always writes version 1.3, after the series' sync data is
 * initialized or updated from the company replica and the project knowledge. The project is saved
 * after each series file. Files older than 1.3 whose sync data is not initialized are rewritten
 * during Load. Save sends a Changed message, RemoveAsync a Deleted message, and RemoveFinallyAsync
 * deletes both files.
 */
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Resources;
using Ninject;
using SELDANOR.Drivers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using static BRADENO.BusinessObjects.Sensor;
using DataManagerMessages = BRADENO.BusinessObjects.Messages.DataManagerMessages;
using static BRADENO.BusinessObjects.MSeries;

namespace BRADENO.ServiceLayer.DataService.Concrete;

public class MSeriesDataService:BaseDataService, IMSeriesDataService
{
    /// <summary>
    /// Load and Save report their failures here, and then return null or an error Result instead of
    /// throwing.
    /// </summary>
    private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("MSeriesDataService");
    /// <summary>
    /// Both services supply sync inputs: the company gives SyncReplica and the project gives
    /// SyncKnowledgeInclinoData. The project is saved again after each series save.
    /// </summary>
    private readonly ICompanyDataService _companyDataService;
    private readonly IProjectDataService _projectDataService;

    /// <summary>
    /// Each table maps an enum to XML text by position. The loader turns the text into its index
    /// and casts that to the enum; the writer casts the enum to int and writes the entry at that
    /// index. Reordering or inserting entries changes the meaning of files already on disk.
    /// </summary>
    public static string[] CompassModeXmlStr = ["Offset", "StartingValue"];

    /// <summary>
    /// Unit table for A, B and H sensors, read and written as the text of a sensor's Unit element.
    /// </summary>
    public static string[] UnitABHXmlStr = ["1/10mm/m", "1/100mm/m"];


    /// <summary>
    /// Unit table for L sensors. XmlLoadSensors picks it by sensor type when it reads a Unit
    /// element.
    /// </summary>
    public static string[] UnitLXmlStr = ["um", "1/100mm", "1/10mm"];


    /// <summary>
    /// For example, the text 'Horizontal' loads as index 2 and is cast to Orientierung.
    /// </summary>
    public static string[] OrientationXmlStr = ["VerticalOrHorizontal", "Vertical", "Horizontal"];

    /// <summary>
    /// Has one entry per OrientationXmlStr entry, in the same order; index 0 has no text.
    /// </summary>
    public static string[] OrientationStr = ["", TechnicalTerms.vertikal, TechnicalTerms.horizontal];

    // Message Folge-Strings

    public static string[] MeasuringSequenceXmlStr =
    [
        "01", "01-01", "01-10", "10", "10-10", "10-01", "0101-0101", "0110-0110", "1010-1010", "1001-1001",
        "01-01 01-01", "01-01 10-10", "10-10 10-10", "10-10 01-01"
    ];

    /// <summary>
    /// Holds the same fourteen texts in the same order as MeasuringSequenceXmlStr, so an index is
    /// valid in both tables.
    /// </summary>
    public static string[] MeasuringSequenceStr =
    [
        "01", "01-01", "01-10", "10", "10-10", "10-01", // Stahlmastmessung
        "0101-0101", "0110-0110", "1010-1010", "1001-1001", // Einwandmessung
        "01-01 01-01", "01-01 10-10", "10-10 10-10", "10-10 01-01" // Raumwandmessung
    ];

    /// <summary>
    /// Its index order must match MPUmschlagtyp, because XmlLoad casts the index straight to that
    /// enum.
    /// </summary>
    public static string[] TurnoverMeasurementXmlStr =
    [
        "None", "180DegreeRotation", "ExchangeConnections", "90DegreeLeftRotation", "180DegreeRotationStepByStep"
    ];

    /// <summary>
    /// Index 0 is written as None, and indexes 1 to 4 as their digits.
    /// </summary>
    public static string[] ZustandMessungXmlStr = ["None", "1", "2", "3", "4"];

    public static string[] ZustandStr =
    [
        "",
        TechnicalTerms.vollstaendig,
        TechnicalTerms.abgebrochen,
        TechnicalTerms.leer,
        TechnicalTerms.StatusT4Messung
    ];

    /// <summary>
    /// Its index order must match the EvaluationMethod enum. Index 0, 'none', becomes the enum's
    /// value 0.
    /// </summary>
    public static string[] EvaluationMethodXmlStr =
    [
        "none", "horizABHTXY", "horizABHTDI", "vertET", "vertABET", "horizABHT", "horizHH", "horizHT", "horizH",
        "horizT4Pts",
        "vertABHTDI", "vertABHTE", "horizET", "vertABHT", "vertABDiaphragmWall", "vertAB", "vertAT",
        "vertADiaphragmWall", "vertA", "vertT4Pts", "vertL",
        "horizS", "horizST", "vertABV", "vertLT", "vertABLT", "horizABHTCal4Pts", "vertABHTCal4Pts",
        "horizABHTDICal4Pts", "vertABHTDICal4Pts", "horizABET",
        "horizABHTE", "horizEHT", "horizABHTKal8Pkt", "vertABHTKal8Pkt", "horizABHTDIKal8Pkt", "vertABHTDIKal8Pkt"
    ];
    /// <summary>
    /// XmlSave writes this element only for Continuous. Files without it get Fixed or Variable in
    /// XmlLoad, derived from StepLength.
    /// </summary>
    public static string[] StepLengthModeXmlStr = ["Fixed", "Variable", "Continuous"];

    /// <summary>
    /// Read only when an older file has a MotorMeasurementState element. Its three entries map by
    /// index onto the same ContinuousMeasurementState values as the newer table.
    /// </summary>
    [Obsolete("Ersetzt durch ContinuousMeasurementStateXmlStr - Aus Kompatibilitätsgründen noch enthalten")]
    private static string[] MotorMeasurementStateXmlStr =["NoMeasurement", "Cancelled", "Finished"];
    
    /// <summary>
    /// XmlSave writes this for continuous series, and XmlLoad reads it when MotorMeasurementState
    /// is absent.
    /// </summary>
    private static string[] ContinuousMeasurementStateXmlStr =["Empty", "Cancelled", "Complete"];
    
    /// <summary>
    /// Files of versions 1.0 to 1.2 carry an Identifier element and no sync info; XmlLoad reads no
    /// measured values from 1.0 and 1.1 files.
    /// </summary>
    private const string MSeriesXmlVersion10 = "1.0";
    private const string MSeriesXmlVersion11 = "1.1";
    private const string MSeriesXmlVersion12 = "1.2";
    /// <summary>
    /// The newest version. XmlSave always writes it, and XmlLoad rejects any version text that
    /// sorts above it.
    /// </summary>
    private const string MSeriesXmlVersion13 = "1.3";

    /// <summary>
    /// Leaves all four services unassigned; members that use the company, project, configuration or
    /// messenger service need the other constructor.
    /// </summary>
    public MSeriesDataService()
    {
    }

    public MSeriesDataService(IConfigurationDataService configurationDataService,
        ICompanyDataService companyDataService, IProjectDataService projectDataService, IMessenger messenger)
    {
        // _configurationDataService and _messenger are not declared in this class, so they are
        // inherited from BaseDataService and set here.
        _configurationDataService = configurationDataService;
        _companyDataService = companyDataService;
        _projectDataService = projectDataService;
        _messenger = messenger;
    }

    #region Data/Messages operations
    /// <summary>lädt eine MSerie aus einem XmlElement</summary>
    /// <param name="companyGlobalId"></param>
    /// <param name="projectGlobalId"></param>
    /// <param name="mLevelGlobalId"></param>
    /// <param name="mSeriesGlobalId"></param>
    /// <param name="xmlElem1"></param>
    /// <param name="saveXml"></param>
    /// <returns></returns>
    public MSeries? XmlLoad(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId, XmlElement xmlElem1, ref bool saveXml)
    {
        // Starts from the Ids passed in. For versions up to 1.2, the Identifier element then
        // replaces GlobalId.
        var mSeries = new MSeries(companyGlobalId, projectGlobalId, mLevelGlobalId, mSeriesGlobalId);

        var rx = new RiXmlReader();

        // The caller passes the Content element, and the series data sits in its MeasuringSeries
        // child.
        xmlElem1 = xmlElem1["MeasuringSeries"];
        if (xmlElem1 is null)
        {
            _logger.Error($"Error loading MSeries '{mSeries.GlobalId}': Element <MeasuringSeries> not found!");
            return null;
        }

        // Name
        var XmlAttr = xmlElem1.Attributes["Name"];
        if (XmlAttr is null)
        {
            _logger.Error($"Error loading MSeries '{mSeries.GlobalId}': Attribute 'Name' not found!");
            return null;
        }

        // The Name setter can store a value other than the one given (see the comment below). If
        // it stores an empty name, the file's name is put back. Otherwise the adjusted name is
        // kept and saveXml asks the caller to rewrite the file.
        var Mname = XmlAttr.InnerText;
        mSeries.Name = Mname;
        if (Mname != mSeries.Name)
        {
            // dies ist dann der Fall, wenn es schon ein Objekt mit dem gleichen Namen gibt
            if (mSeries.Name == "")
            {
                mSeries.Name = Mname;
            }
            else
            {
                saveXml = true;
            }
        }

        // Version
        string version = "";
        XmlAttr = xmlElem1.Attributes["Version"];
        if (XmlAttr is null)
        {
            _logger.Error($"Error loading MSeries '{mSeries.GlobalId}': Attribute 'Version' not found!");
            return null;
        }

        version = XmlAttr.InnerText;

        // Ordinal string comparison: '1.4' sorts after '1.3' and is rejected, while '1.0' to '1.3'
        // pass. A version text that passes but matches none of the constants takes the default
        // branches of the switches below, as 1.3 does.
        if (string.Compare(version, MSeriesXmlVersion13, StringComparison.Ordinal) > 0)
        {
            _logger.Error($"Error loading MSeries '{mSeries.GlobalId}': Wrong version: {version}, expected {MSeriesXmlVersion13} or older");
            return null;
        }

        // From here on, the reader works on MeasuringSeries until it switches to MeasurementState
        // further down.
        rx.SetXmlElement(xmlElem1);

        // Datum
        mSeries.Date = rx.ReadSchemaDateTime("Date");
        mSeries.EndDate = rx.ReadSchemaDateTime("EndDate");

        // Only files up to 1.2 store the Id in their content. For 1.3, the Guid passed in stays;
        // Load used that Guid to build the file name.
        switch (version)
        {
            case MSeriesXmlVersion10:
            case MSeriesXmlVersion11:
            case MSeriesXmlVersion12:
                mSeries.GlobalId = rx.ReadSchemaGuid("Identifier", true);
                break;
        }

        // Galltyp
        int Iwert = rx.ReadSchemaEnum("Orientation", OrientationXmlStr, false);
        mSeries.Orientation = (Orientierung)Iwert;

        // Auswerteverfahren
        Iwert = rx.ReadSchemaEnum("EvaluationMethod", EvaluationMethodXmlStr, false);
        mSeries.EvaluationMethod = (EvaluationMethod)Iwert;

        // The first false is passed as the default value here and for IsZeroMeasurement.
        mSeries.UseB0 = rx.ReadSchemaBoolean("UseB0", false, false);

        // Messfolge
        Iwert = rx.ReadSchemaEnum("MeasuringSequence", MeasuringSequenceXmlStr, false);
        mSeries.MeasuringSequence = (MPMessfolge)Iwert;

        // Umschlagmessung
        Iwert = rx.ReadSchemaEnum("TurnoverMeasurement", TurnoverMeasurementXmlStr, false);
        mSeries.TurnoverType = (MPUmschlagtyp)Iwert;

        // Schrittweite
        mSeries.StepLength = rx.ReadSchemaDouble("StepLength", false);

        // Schrittweitenmodus
        if (xmlElem1["StepLengthMode"] != null)
        {
            Iwert = rx.ReadSchemaEnum("StepLengthMode", StepLengthModeXmlStr, false);
            mSeries.StepLengthMode = (StepLengthMode)Iwert;
        }
        else
        {
            mSeries.StepLengthMode = mSeries.StepLength > 0 ? StepLengthMode.Fixed : StepLengthMode.Variable;
        }


        // künftiger Messbereich (Stop)
        mSeries.MinDepth  = rx.ReadSchemaDouble("MinDepth", true);
        mSeries.Depth     = rx.ReadSchemaDouble("MaxStepDepth", true);
        mSeries.ContinuousMeasurementVelocity =
            rx.ReadSchemaInteger("ContinuousMeasurementVelocity", 0, true); // in cm/min
        mSeries.NominalBoreDiameter   = rx.ReadSchemaDouble("NominalBoreDiameter", true);
        // Older files name this element MotorMeasurementState. For example, 'Finished' there and
        // 'Complete' in the newer table both give index 2.
        if (rx.HasXmlTag("MotorMeasurementState"))
        {
            Iwert = rx.ReadSchemaEnum("MotorMeasurementState", MotorMeasurementStateXmlStr, true);
        }
        else 
        {
            Iwert = rx.ReadSchemaEnum("ContinuousMeasurementState", ContinuousMeasurementStateXmlStr, true);
        }
        mSeries.ContinuousMeasurementState = (ContinuousMeasurementState)Iwert;

        mSeries.User        = rx.ReadString("User", "", false);
        mSeries.Description = rx.ReadString("Description", "", false);

        // Nullmessung?
        mSeries.IsZeroMeasurement = rx.ReadSchemaBoolean("IsZeroMeasurement", false, true);

        // Zustand der letzten Messung
        var measurementStateElem = xmlElem1["MeasurementState"];

        // XmlSave writes MeasurementState only while StateCurrentMeasurementRound is above 0. When
        // it is absent, the round is set to 0 and the other state fields keep their defaults.
        if (measurementStateElem != null)
        {
            // The element names below repeat those of the parent. Switching the reader makes them
            // read the saved state values instead of the series values.
            rx.SetXmlElement(measurementStateElem);

            mSeries.StateCurrentMeasurementRound = rx.ReadSchemaInteger("Measurement", 0, false);
            Iwert = rx.ReadSchemaEnum("MeasuringSequence", MeasuringSequenceXmlStr, false);
            mSeries.StateMeasuringSequence       = (MPMessfolge)Iwert;
            mSeries.StateStepLength              = rx.ReadSchemaDouble("StepLength", false);
            mSeries.StateDepth                   = rx.ReadSchemaDouble("MaxStepDepth", false);
            mSeries.StateCurrentDepth            = rx.ReadSchemaDouble("Depth", false);
        }
        else
        {
            mSeries.StateCurrentMeasurementRound = 0;
        }

        // Sensoren
        XmlLoadSensors(xmlElem1, mSeries);

        // gemessene Werte
        switch (version)
        {
            case MSeriesXmlVersion10:
            case MSeriesXmlVersion11:
                break;

            default:
                switch (mSeries.StepLengthMode)
                {
                    case StepLengthMode.Fixed:
                    case StepLengthMode.Variable:
                        // The result is null when MeasurementValues is missing or a step lacks its
                        // Depth attribute.
                        mSeries.MValues = XmlLoadMvalues(xmlElem1, mSeries);
                        break;

                    case StepLengthMode.Continuous:
                        mSeries.MValues = new MValues(); // Messwerte werden aus .csv-Datei gelesen
                        break;
                }

                break;
        }

        // Files before 1.3 carry no sync info. If the series has none yet, it is initialized from
        // the company replica and the project knowledge, the project is saved, and saveXml makes
        // Load rewrite the file as 1.3.
        switch (version)
        {
            case MSeriesXmlVersion10:
            case MSeriesXmlVersion11:
            case MSeriesXmlVersion12:
            {
                if (mSeries.SyncDataInitialized() == false)
                {
                    var company = _companyDataService.Get(mSeries.CompanyGlobalId);
                    var project = _projectDataService.Get(mSeries.CompanyGlobalId, mSeries.ProjectGlobalId);

                    mSeries.Init(company.SyncReplica, project.SyncKnowledgeInclinoData);
                    _projectDataService.Save(project, true, false, null);

                    saveXml = true;
                }

                break;
            }
            default:
            {
                // A 1.3 file reads the sync info stored at the end of MeasuringSeries.
                XmlLoadSyncInfo(rx, xmlElem1, mSeries);
                break;
            }
        }
        return mSeries;
    }

    /// <summary>
    /// Synchronous load. Returns null when the file is missing or cannot be parsed, when Content is
    /// missing, or when XmlLoad rejects the data.
    /// </summary>
    public MSeries? Get(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId,
        Guid mSeriesGlobalId,
        string? dataPath = null)
    {
        return Load(companyGlobalId, projectGlobalId, mLevelGlobalId, mSeriesGlobalId, dataPath);
    }
    

    public Task<MSeries?> GetAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId, string? dataPath = null)
    {
        // Runs Load in a task started by Task.Factory.StartNew. The result and the null cases are
        // the same as for the synchronous Get.
        return Task<MSeries?>.Factory.StartNew(() => Load(companyGlobalId, projectGlobalId, mLevelGlobalId, mSeriesGlobalId, dataPath));
    }

    /// <summary>
    /// A non-empty dataPath replaces the default folder. saveXml collects XmlLoad's request to
    /// rewrite the file.
    /// </summary>
    private MSeries? Load(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId, string? dataPath = null)
    {
        bool saveXml = false;
        var xmlDoc = new XmlDocument();

        // Only finding and parsing the file are guarded here; exceptions thrown inside XmlLoad
        // reach the caller.
        try
        {
            var filename = GetXmlFilename(companyGlobalId, projectGlobalId, mLevelGlobalId, mSeriesGlobalId, dataPath);
            if (File.Exists(filename) == false)
            {
                _logger.Warn(filename + " not found.");
                return null;
            }

            xmlDoc.Load(filename);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Load MSeries failed");
            return null;
        }

        var xmlRootElem = xmlDoc.DocumentElement;
        if (xmlRootElem is null)
        {
            return null;
        }
        // Save wraps the series in a Content element below the document root, and this step finds
        // it.
        var xmlElem = xmlRootElem["Content"];
        if (xmlElem is null)
        {
            return null;
        }

        var s = XmlLoad(companyGlobalId, projectGlobalId, mLevelGlobalId, mSeriesGlobalId, xmlElem, ref saveXml);

        // The rewrite passes skipSyncUpdate and skipNotificationOnSave as true, so loading neither
        // updates the sync data again nor sends a Changed message.
        if (saveXml)
        {
            Save(s, true, true, dataPath);
        }
        return s;
    }

    /// <summary>
    /// Checks all four Ids, prepares the sync data, writes the XML, saves the project and, if
    /// asked, sends a message. Any exception, including a failed Id check, ends in an Error result
    /// with UserNotifications.SaveFailed instead of being thrown.
    /// </summary>
    public Result Save(MSeries ms, bool skipSyncUpdate = false, bool skipNotificationOnSave = false, string? dataPath = null)
    {
        Result result = new Result();
        try
        {
            CheckGuidAndThrowException(nameof(ms.CompanyGlobalId), ms.CompanyGlobalId);
            CheckGuidAndThrowException(nameof(ms.ProjectGlobalId), ms.ProjectGlobalId);
            CheckGuidAndThrowException(nameof(ms.MLevelGlobalId), ms.MLevelGlobalId);
            CheckGuidAndThrowException(nameof(ms.GlobalId), ms.GlobalId);

            var company = _companyDataService.Get(ms.CompanyGlobalId);
            var project = _projectDataService.Get(ms.CompanyGlobalId, ms.ProjectGlobalId);

            // A series without sync data is initialized even when skipSyncUpdate is set; the flag
            // only suppresses Update of sync data that already exists.
            if (!ms.SyncDataInitialized())
            {
                ms.Init(company.SyncReplica, project.SyncKnowledgeInclinoData);
            }
            else
            {
                if (!skipSyncUpdate)
                {
                    ms.Update(company.SyncReplica, project.SyncKnowledgeInclinoData);
                }
            }

            // Save always reports Changed; RemoveAsync sends the Deleted message separately.
            var message = DataManagerMessages.Changed;

            var fileinfo = new FileInfo(GetXmlFilename(ms.CompanyGlobalId, ms.ProjectGlobalId, ms.MLevelGlobalId, ms.GlobalId, dataPath));
            // FileInfo.Create truncates any existing file. An exception between here and Close
            // leaves a partly written file.
            using var fileStream = fileinfo.Create();
            // Writes UTF-8: a general-info block with the program name, version and date, then
            // Content holding the MeasuringSeries element from XmlSave.
            var tw = new RiXmlTextWriter(new XmlTextWriter(fileStream, Encoding.UTF8));

            tw.WriteStart();
            tw.WriteGeneralInfo(VersionInfo.ProgramName, VersionInfo.ProgramVersion, VersionInfo.ProgramDate);
            tw.WriteStartElement("Content");
            XmlSave(tw, ms);
            tw.WriteEndElement();
            tw.WriteEnd();
            // Close finishes the XML writer before the using declaration disposes fileStream at
            // the end of the try block.
            tw.Close();

            // The project is saved after the series file, whether Init, Update or neither ran.
            _projectDataService.Save(project, true, false, null);

            if (!skipNotificationOnSave)
            {
                // calling here for convenience
                _messenger.Send(new MSeriesMessage()
                {
                    Message = message,
                    CompanyGlobalId = ms.CompanyGlobalId,
                    ProjectGlobalId = ms.ProjectGlobalId,
                    MLevelGlobalId = ms.MLevelGlobalId,
                    MSeriesGlobalId = ms.GlobalId
                });
            }

            result.ResultType = ResultTypes.Success;
        }
        catch (Exception ex)
        {
            result.ResultType = ResultTypes.Error;
            result.Exception = ex;
            result.ErrorMessage = UserNotifications.SaveFailed;
            _logger.Error(result.Exception, result.ErrorMessage);
        }

        return result;
    }

    /// <summary>
    /// Lists the series of one measuring level from the XML files in its folder. The Id checks run
    /// outside any try block, so their exceptions reach the caller.
    /// </summary>
    public IEnumerable<MSeries> Get(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId,
        bool fullyLoadItems)
    {
        var mSeriesList = new List<MSeries>();

        CheckGuidAndThrowException(nameof(companyGlobalId), companyGlobalId);
        CheckGuidAndThrowException(nameof(projectGlobalId), projectGlobalId);
        CheckGuidAndThrowException(nameof(mLevelGlobalId), mLevelGlobalId);

        // This is the same folder that DirName builds. There is no dataPath here, so the Load call
        // below also reads from the default folder.
        var dirInfo = new DirectoryInfo(Path.Combine(_configurationDataService.GetDataDirectory(), companyGlobalId.ToString("D"), projectGlobalId.ToString("D"), mLevelGlobalId.ToString("D")));
        if (dirInfo.Exists)
        {
            var fileInfos = dirInfo.EnumerateFiles("*.xml");
            foreach (FileInfo fileInfo in fileInfos)
            {
                // MeasuringLevel.xml lives in the same folder but does not hold a series.
                if (fileInfo.Name != "MeasuringLevel.xml")
                {
                    // Cuts the four characters '.xml', so '<guid>.xml' leaves the Guid text. Names
                    // that then fail TryParse are logged and skipped.
                    var guidString = fileInfo.Name.Remove(fileInfo.Name.Count() - 4, 4);
                    if (Guid.TryParse(guidString, out Guid guid))
                    {
                        // With fullyLoadItems false, each entry is a stub holding only the four
                        // Ids and no file is read; Get can load the full series later.
                        if (fullyLoadItems)
                        {
                            // While the list is built, Load may rewrite a file older than 1.3.
                            var mn = Load(companyGlobalId, projectGlobalId, mLevelGlobalId, guid);
                            if (mn is not null)
                            {
                                mSeriesList.Add(mn);
                            }
                            else
                            {
                                // A series that fails to load is left out, so the list can be
                                // shorter than the number of files.
                                _logger.Warn($"Load MSeries failed for {guid}");
                                continue;
                            }
                        }
                        else
                        {
                            mSeriesList.Add(new MSeries
                            {
                                CompanyGlobalId = companyGlobalId,
                                ProjectGlobalId = projectGlobalId,
                                MLevelGlobalId = mLevelGlobalId,
                                GlobalId = guid
                            });
                        }
                    }
                    else
                    {
                        _logger.Warn("Parse Guid failed for " + guidString);
                    }
                }
            }
        }

        return mSeriesList;
    }

    public Task<IEnumerable<MSeries>> GetAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, bool fullyLoadItems)
    {
        // Runs the listing Get in a task started by Task.Factory.StartNew.
        return Task<IEnumerable<MSeries>>.Factory.StartNew(() => Get(companyGlobalId, projectGlobalId, mLevelGlobalId, fullyLoadItems));
    }
    #endregion

    #region private Functions

    /// <summary>
    /// Writes one MeasuringSeries element as version 1.3. When a round is in progress, it also
    /// copies MeasuringSequence, Depth and StepLength into the state fields of mSeries, so the
    /// series object changes as a side effect.
    /// </summary>
    public void XmlSave(RiXmlTextWriter xtw, MSeries mSeries)
    {
        string version = MSeriesXmlVersion13;

        // in Xml-Datei schreiben
        xtw.WriteStartElement("MeasuringSeries");
        xtw.WriteAttributeSchemaString("Name", mSeries.Name);
        xtw.WriteAttributeSchemaString("Version", version);
        // Datum
        xtw.WriteElementSchemaDateTime("Date", mSeries.Date);
        xtw.WriteElementSchemaDateTime("EndDate", mSeries.EndDate); // EndDate als Zusatzinformation

        // Each enum is written as its table entry, e.g. Orientierung value 1 as 'Vertical'.
        xtw.WriteElementSchemaEnum("Orientation", OrientationXmlStr, (int)mSeries.Orientation);
        xtw.WriteElementSchemaEnum("EvaluationMethod", EvaluationMethodXmlStr, (int)mSeries.EvaluationMethod);
        xtw.WriteElementSchemaBoolean("UseB0", mSeries.UseB0);
        xtw.WriteElementSchemaEnum("MeasuringSequence", MeasuringSequenceXmlStr, (int)mSeries.MeasuringSequence);
        xtw.WriteElementSchemaEnum("TurnoverMeasurement", TurnoverMeasurementXmlStr, (int)mSeries.TurnoverType);
        xtw.WriteElementSchemaDouble("StepLength", mSeries.StepLength);
        xtw.WriteElementSchemaDouble("MaxStepDepth", mSeries.Depth);
        switch (mSeries.StepLengthMode)
        {   case StepLengthMode.Fixed:
            case StepLengthMode.Variable:
                break;
            
            case StepLengthMode.Continuous:
            {
                // beim fixen/variablen Messen wird dies nicht gesetzt.
                // wäre eigentlich Fixed/Variable
                // Habe das bewusst erstmal nicht geändert da wir ja checken
                // ob der Wert vorhanden ist. Ansonsten wird das Default 
                // beim fixen und variable gesetzt
                xtw.WriteElementSchemaEnum("StepLengthMode", StepLengthModeXmlStr, (int)mSeries.StepLengthMode);
                xtw.WriteElementSchemaDouble("MinDepth", mSeries.MinDepth);
                xtw.WriteElementInteger("ContinuousMeasurementVelocity", mSeries.ContinuousMeasurementVelocity);
                xtw.WriteElementSchemaDouble("NominalBoreDiameter", mSeries.NominalBoreDiameter);
                xtw.WriteElementSchemaEnum("ContinuousMeasurementState", ContinuousMeasurementStateXmlStr, (int)mSeries.ContinuousMeasurementState);
                break;
            }
        }
        xtw.WriteElementSchemaString("User", mSeries.User);
        xtw.WriteElementSchemaString("Description", mSeries.Description);
        xtw.WriteElementSchemaBoolean("IsZeroMeasurement", mSeries.IsZeroMeasurement);


        // The state block is written only for a round above 0, which matches XmlLoad's reset to 0
        // when the block is absent. StateCurrentDepth is the only state value that is not
        // overwritten from the series first.
        if (mSeries.StateCurrentMeasurementRound > 0)
        {
            mSeries.StateMeasuringSequence = mSeries.MeasuringSequence;
            mSeries.StateDepth = mSeries.Depth;
            mSeries.StateStepLength = mSeries.StepLength;

            xtw.WriteStartElement("MeasurementState");
            xtw.WriteElementSchemaEnum("MeasuringSequence", MeasuringSequenceXmlStr, (int)mSeries.StateMeasuringSequence);
            xtw.WriteElementSchemaDouble("MaxStepDepth", mSeries.StateDepth);
            xtw.WriteElementSchemaDouble("StepLength", mSeries.StateStepLength);
            xtw.WriteElementSchemaDouble("Depth", mSeries.StateCurrentDepth);
            xtw.WriteElementSchemaInteger("Measurement", mSeries.StateCurrentMeasurementRound);
            xtw.WriteEndElement();
        }

        
        // The sensor parameters, the filter count and the magnetic declination go together into
        // SensorParameters.
        XmlSaveSensors(xtw, mSeries.Sensors, mSeries.NumberMeasurementFilter, mSeries.MagneticDeclinationX, mSeries.MagneticDeclinationY, mSeries.MagneticDeclinationZ);
        
        switch (mSeries.StepLengthMode)
        {
            case StepLengthMode.Fixed:
            case StepLengthMode.Variable:
                XmlSaveMValues(xtw, mSeries);
                break;
            
            // A continuous series stores only a reference: a Data attribute holding the CSV name
            // relative to the XML's folder, '<guid>.csv'.
            case StepLengthMode.Continuous:
                xtw.WriteStartElement("MeasurementValues");
                xtw.WriteAttributeSchemaString("Data", GetRelativeCsvFilename(mSeries.GlobalId));
                xtw.WriteEndElement();
                break;
        }

        // Sync info comes last inside MeasuringSeries; XmlLoad reads it only for version 1.3 and
        // later.
        XmlSaveSyncInfo(xtw, mSeries);
        xtw.WriteEndElement();
    }

    private void XmlSaveMValues(RiXmlTextWriter xtw, MSeries mSeries)
    {
        xtw.WriteStartElement("MeasurementValues");

        // The number of rounds comes from the measuring sequence, so each row gets the same number
        // of Value elements per sensor.
        var messungenAnz = DetermineNumberOfMeasuringRounds(mSeries.MeasuringSequence);

        foreach (MValueRow mValueRow in mSeries.MValues)
        {
            XmlSaveMValueRow(xtw, mSeries.Sensors, messungenAnz, mValueRow);
        }

        xtw.WriteEndElement();
    }


    /// <summary>
    /// Unlike XmlSaveSensor, this writes every sensor, including type V; XmlLoadMValueRow skips V
    /// values when reading back.
    /// </summary>
    private void XmlSaveMValueRow(RiXmlTextWriter xtw, Sensors sensors, int measurementCount, MValueRow mValueRow)
    {
        xtw.WriteStartElement("MeasurementStep");
        xtw.WriteAttributeSchemaDouble("Depth", mValueRow.Depth);

        double value = 0;

        // foreach ... erstellt die Corbis-Struktur
        foreach (Sensor sensor in sensors)
        {
            xtw.WriteStartElement("Sensor");
            xtw.WriteAttributeSchemaString("Name", sensor.NameXmlStr());
            for (int j = 0; j < measurementCount; j++)
            {
                xtw.WriteStartElement("Value");
                xtw.WriteAttributeSchemaInteger("No", j + 1);
                // Round numbers start at 1 and match the No attribute; with 2 rounds, each sensor
                // gets Value No 1 and No 2.
                mValueRow.GetValue(j + 1, sensor.Sensortyp, out value);
                xtw.WriteSchemaDouble(value);
                xtw.WriteEndElement();
            }

            xtw.WriteEndElement();
        }

        xtw.WriteEndElement();
    }

    private void XmlSaveSensors(RiXmlTextWriter xtw, Sensors sensors, int numberMeasurementFilter, double magneticDeclinationX, double magneticDeclinationY, double magneticDeclinationZ)
    {
        xtw.WriteStartElement("SensorParameters");

        foreach (Sensor sensor in sensors)
        {
            XmlSaveSensor(xtw, sensor);
        }

        // A count of zero or less is not written, and XmlLoadSensors then leaves
        // NumberMeasurementFilter as it was.
        if (numberMeasurementFilter > 0)
        {
            xtw.WriteElementSchemaInteger("NumberMeasurementFilter", numberMeasurementFilter);
        }

        // All three components are written together when any one of them is nonzero;
        // XmlLoadSensors reads all three attributes from the element.
        if (magneticDeclinationX != 0 || magneticDeclinationY != 0 || magneticDeclinationZ != 0)
        {
            xtw.WriteStartElement("MagneticDeclination");
            xtw.WriteAttributeSchemaDouble("X", magneticDeclinationX);
            xtw.WriteAttributeSchemaDouble("Y", magneticDeclinationY);
            xtw.WriteAttributeSchemaDouble("Z", magneticDeclinationZ);
            xtw.WriteEndElement();
        }

        xtw.WriteEndElement();
    }

    /// <summary>Sensorparameter in Xml-Datei schreiben</summary>
    /// <param name="xtw"></param>
    /// <param name="sensor"></param>
    private void XmlSaveSensor(RiXmlTextWriter xtw, Sensor sensor)
    {
        // Der Drehsensor wird nicht gespeichert
        if (sensor.Sensortyp != Sensortyp.V)
        {
            // Each type writes only the child elements it uses. XmlLoadSensors accepts any of them
            // for any type, so the set written here decides what a reload restores.
            xtw.WriteStartElement("Sensor");
            // XmlLoadSensors builds the Sensor back from this name, and the name also decides its
            // type.
            xtw.WriteAttributeSchemaString("Name", sensor.Sensorclass.NameXml);
            switch (sensor.Sensortyp)
            {
                // alle Sensortypen mit normalem Offset
                case Sensortyp.T:
                case Sensortyp.I:
                case Sensortyp.K1:
                case Sensortyp.K2:
                case Sensortyp.K3:
                case Sensortyp.K4:
                case Sensortyp.K5:
                case Sensortyp.K6:
                case Sensortyp.K7:
                case Sensortyp.K8:
                case Sensortyp.KI:

                    xtw.WriteStartElement("Offset");
                    xtw.WriteSchemaDouble(sensor.Offset);
                    xtw.WriteEndElement();
                    break;

                // alle Sensortypen mit Offset und Factor
                case Sensortyp.X:
                case Sensortyp.Y:
                case Sensortyp.T1:
                case Sensortyp.T2:
                case Sensortyp.T3:
                case Sensortyp.T4:
                case Sensortyp.KII:

                    xtw.WriteStartElement("Offset");
                    xtw.WriteSchemaDouble(sensor.Offset);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("Factor");
                    xtw.WriteSchemaDouble(sensor.Factor);
                    xtw.WriteEndElement();
                    break;

                // Sensoren B3 - B5, B3S - B5S, X1-X5, Y1-Y5
                case Sensortyp.A:
                case Sensortyp.B:
                case Sensortyp.BII:
                case Sensortyp.EI:
                case Sensortyp.H:
                case Sensortyp.HII:

                    xtw.WriteStartElement("Offset");
                    xtw.WriteSchemaDouble(sensor.Offset);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("Factor");
                    xtw.WriteSchemaDouble(sensor.Factor);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("EvaluationOffset");
                    xtw.WriteSchemaDouble(sensor.EvaluationOffset);
                    xtw.WriteEndElement();

                    // aber speziell die Neigungssensoren ...
                    if (sensor.Sensortyp == Sensortyp.A || sensor.Sensortyp == Sensortyp.B ||
                        sensor.Sensortyp == Sensortyp.H)
                    {
                        // The unit is written as the UnitABHXmlStr entry at the enum's index; on
                        // load, the same table is chosen for A, B and H.
                        xtw.WriteStartElement("Unit");
                        xtw.WriteSchemaEnum(UnitABHXmlStr, (int)sensor.UnitABH);
                        xtw.WriteEndElement();

                        // aber speziell die MBI-Neigungssensoren ...
                        if (sensor.Sensortyp == Sensortyp.A || sensor.Sensortyp == Sensortyp.B)
                        {
                            // Only A and B sensors store these four zero-measurement values.
                            xtw.WriteStartElement("ZeroMeasurementStart1");
                            xtw.WriteSchemaDouble(sensor.ZeroMeasurementStart1);
                            xtw.WriteEndElement();
                            xtw.WriteStartElement("ZeroMeasurementStart2");
                            xtw.WriteSchemaDouble(sensor.ZeroMeasurementStart2);
                            xtw.WriteEndElement();
                            xtw.WriteStartElement("ZeroMeasurementEnd1");
                            xtw.WriteSchemaDouble(sensor.ZeroMeasurementEnd1);
                            xtw.WriteEndElement();
                            xtw.WriteStartElement("ZeroMeasurementEnd2");
                            xtw.WriteSchemaDouble(sensor.ZeroMeasurementEnd2);
                            xtw.WriteEndElement();
                        }
                    }

                    break;

                case Sensortyp.S:

                    xtw.WriteStartElement("Offset");
                    xtw.WriteSchemaDouble(sensor.Offset);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("Factor");
                    xtw.WriteSchemaDouble(sensor.Factor);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("ControlMeasurement1");
                    xtw.WriteSchemaDouble(sensor.ControlMeasurement1);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("ControlMeasurement2");
                    xtw.WriteSchemaDouble(sensor.ControlMeasurement2);
                    xtw.WriteEndElement();
                    break;

                case Sensortyp.L:

                    xtw.WriteStartElement("RealValueE1V");
                    xtw.WriteSchemaDouble(sensor.RealValueE1V);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("RealValueE2V");
                    xtw.WriteSchemaDouble(sensor.RealValueE2V);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("RealValueE1N");
                    xtw.WriteSchemaDouble(sensor.RealValueE1N);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("RealValueE2N");
                    xtw.WriteSchemaDouble(sensor.RealValueE2N);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("RealValue");
                    xtw.WriteSchemaDouble(sensor.RealValue);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("Unit");
                    // The unit is written as the UnitLXmlStr entry at the enum's index;
                    // XmlLoadSensors uses this table only for type L.
                    xtw.WriteSchemaEnum(UnitLXmlStr, (int)sensor.UnitL);
                    xtw.WriteEndElement();
                    break;

                case Sensortyp.D:
                case Sensortyp.V:
                    if (sensor.Sensortyp == Sensortyp.D)
                    {
                        // A D sensor also writes its compass mode and offset before StartingValue.
                        xtw.WriteStartElement("CompassMode");
                        xtw.WriteSchemaEnum(CompassModeXmlStr, (int)sensor.CompassMode);
                        xtw.WriteEndElement();
                        xtw.WriteStartElement("Offset");
                        xtw.WriteSchemaDouble(sensor.Offset);
                        xtw.WriteEndElement();
                    }

                    xtw.WriteStartElement("StartingValue");
                    xtw.WriteSchemaDouble(sensor.StartingValue);
                    xtw.WriteEndElement();
                    break;

                case Sensortyp.E:
                    // An E sensor writes three values and no Offset.
                    xtw.WriteStartElement("ZeroValueCal");
                    xtw.WriteSchemaDouble(sensor.ZeroValueCal);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("ZeroValue");
                    xtw.WriteSchemaDouble(sensor.ZeroValue);
                    xtw.WriteEndElement();
                    xtw.WriteStartElement("TempGradient");
                    xtw.WriteSchemaDouble(sensor.TempGradient);
                    xtw.WriteEndElement();
                    break;
            }

            xtw.WriteEndElement();
        }
    }

    private string DataDirectory()
    {
        return _configurationDataService.GetDataDirectory();
    }

    /// <summary>
    /// Builds &lt;data directory&gt;/&lt;company&gt;/&lt;project&gt;/&lt;level&gt;, each Guid in
    /// 'D' format: 32 hex digits with hyphens and no braces.
    /// </summary>
    private string DirName(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId)
    {
        return Path.Combine(DataDirectory(), companyGlobalId.ToString("D"), projectGlobalId.ToString("D"), mLevelGlobalId.ToString("D"));
    }

    public string GetXmlFilename(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId,
        string? dataPath = null)
    {
        // A null or empty dataPath falls back to the default folder. Any other value is used as
        // the folder itself, without the Guid subfolders.
        if (string.IsNullOrEmpty(dataPath))
            dataPath = DirName(companyGlobalId, projectGlobalId, mLevelGlobalId);
        return Path.Combine(dataPath, mSeriesGlobalId.ToString("D") + ".xml");
    }

    /// <summary>
    /// XmlSave stores this relative name; GetCsvFilename joins it with a folder.
    /// </summary>
    private string GetRelativeCsvFilename(Guid mSeriesGlobalId)
    {
        return mSeriesGlobalId.ToString("D") + ".csv";
    }

    public string GetCsvFilename(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId,
        string? dataPath = null)
    {
        if (string.IsNullOrEmpty(dataPath))
            dataPath = DirName(companyGlobalId, projectGlobalId, mLevelGlobalId);
        return Path.Combine(dataPath, GetRelativeCsvFilename(mSeriesGlobalId));
    }

    /// <summary>lädt die gemessenen Werte aus einem XmlElement in eine MSerie</summary>
    private MValues XmlLoadMvalues(XmlElement XmlElem1, MSeries mSeries)
    {
        var retValue = new MValues();

        retValue.Clear();

        // Returns null when MeasurementValues is missing. Below, a step without Depth also returns
        // null and drops the rows read so far.
        XmlElem1 = XmlElem1["MeasurementValues"];
        if (XmlElem1 is null) return null;


        // Messwerte in MSerie einfügen
        if (XmlElem1.HasChildNodes)
        {
            foreach (XmlElement xn in XmlElem1.ChildNodes)
            {
                if (xn.Name == "MeasurementStep")
                {
                    var XmlAttr = xn.Attributes["Depth"];
                    if (XmlAttr == null) return null;

                    double tiefe = RiXmlReader.XmlReadSchemaDouble(
                        XmlAttr.InnerText);
                    // A row is appended for each step and then looked up by exact depth. If the
                    // file repeats a depth, the lookup finds the first row: the later values go
                    // there and the extra row stays blank.
                    CreateEmptyMValueRow(retValue, tiefe);
                    var mValueRow = Row(retValue, tiefe);

                    if (mValueRow != null)
                    {
                        XmlLoadMValueRow(xn, mValueRow);
                    }
                }
            }
        }
        else
        {
            // keine Messwerte im XmlElement
            CreateEmptyMValueRows(mSeries, retValue);
        }

        return retValue;
    }

    /// <summary>lädt die gemessenen Werte einer Tiefe aus einem XmlElement in eine Zeile einer MSerie</summary>
    private void XmlLoadMValueRow(XmlElement XmlElem1, MValueRow mValueRow)
    {
        var rx = new RiXmlReader();

        foreach (XmlElement childNode in XmlElem1.ChildNodes)
        {
            if (childNode.Name == "Sensor")
            {
                // Der Sensor-Typ muss angegeben sein. Dies ist deshalb der Fall, da das Messprogramm
                // auch mit evtl. anderen Sensoren bzw. konfigurierten Sensoren zurechtkommen soll.
                var XmlAttr = childNode.Attributes["Name"];
                // A Sensor without Name, or further down a Value without No, ends reading this
                // row; values already read stay set.
                if (XmlAttr == null) return;

                var sensorname = XmlAttr.InnerText;

                // The type comes from the sensor class registered for the name. V readings are
                // skipped, which matches XmlSaveSensor dropping V sensors.
                var sensortyp = Sensor.Sensorclasses.GetSensorclass(sensorname).Sensortyp;
                if (sensortyp != Sensortyp.V)
                {
                    // alle Messwerte lesen
                    foreach (XmlElement xn in childNode.ChildNodes)
                    {
                        if (xn.Name == "Value")
                        {
                            XmlAttr = xn.Attributes["No"];
                            if (XmlAttr == null) return;

                            // No is the round number starting at 1, e.g. No 2 fills the second
                            // round for this sensor type.
                            int messungsnr = RiXmlReader.XmlReadSchemaInteger(XmlAttr.InnerText);
                            double wert = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                            mValueRow.SetValue(messungsnr, sensortyp, wert);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// return MValueRow (in mvalues) with specific depth, null is none was found
    /// </summary>
    public MValueRow? Row(MValues mValues, double depth)
    {
        // Linear search with exact double equality, so 1.0 and 0.9999999 count as different
        // depths; the first match is returned.
        for (int i = 0; i < mValues.Count; i++)
        {
            if (mValues[i].Depth == depth)
                return mValues[i];
        }

        return null;
    }

    /// <summary>erzeugt eine neue leere Zeile für gemessene Werte</summary>
    public void CreateEmptyMValueRow(MValues mValues, double tiefe)
    {
        // Appends without checking whether a row with the same depth already exists.
        mValues.Add(new MValueRow(tiefe));
    }

    /// <summary>erzeugt alle leeren Zeilen für gemessene Werte</summary>
    public void CreateEmptyMValueRows(MSeries mSeries, MValues mValues)
    {
        mValues.Clear();
        // Example: StepLength 0.5 and Depth 2 give rows 0.5, 1.0, 1.5 and 2.0. The tiefe > 0 test
        // stops the loop at once for StepLength 0 or less, and a Depth below StepLength also gives
        // no rows.
        for (var tiefe = mSeries.StepLength; tiefe <= mSeries.Depth && tiefe > 0; tiefe += mSeries.StepLength)
        {
            mValues.Add(new MValueRow(tiefe));
        }
    }
    
    /// <summary>lädt die Sensorparameter in eine MSerie</summary>
    private void XmlLoadSensors(XmlElement xmlElement, MSeries mSeries)
    {
        // Sensors is replaced with a new instance even when SensorParameters is missing.
        mSeries.Sensors = new Sensors();

        xmlElement = xmlElement["SensorParameters"];
        if (xmlElement is null) return;

        mSeries.Sensors.Clear();

        foreach (XmlElement childNode in xmlElement.ChildNodes)
        {
            if (childNode.Name == "Sensor")
            {
                var XmlAttr = childNode.Attributes["Name"];
                if (XmlAttr == null)
                {
                    // A Sensor without Name stops the whole load: later sensors, the filter count
                    // and the declination are not read, and SortSensors is skipped.
                    _logger.Error("Load Measurement/Sensors failed: attribute 'Name' not found");
                    return;
                }

                // Each known child element sets its property whatever the sensor type; unknown
                // element names are ignored.
                var sensor = new Sensor(XmlAttr.InnerText);
                if (childNode.HasChildNodes)
                {
                    foreach (XmlElement xn in childNode.ChildNodes)
                    {
                        // alle Sensortypen mit normalem Offset
                        if (xn.Name == "Offset")
                        {
                            sensor.Offset = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "Factor")
                        {
                            sensor.Factor = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "EvaluationOffset")
                        {
                            sensor.EvaluationOffset = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "StartingValue")
                        {
                            sensor.StartingValue = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "ControlMeasurement1")
                        {
                            sensor.ControlMeasurement1 = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "ControlMeasurement2")
                        {
                            sensor.ControlMeasurement2 = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "ZeroMeasurementStart1")
                        {
                            sensor.ZeroMeasurementStart1 = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "ZeroMeasurementStart2")
                        {
                            sensor.ZeroMeasurementStart2 = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "ZeroMeasurementEnd1")
                        {
                            sensor.ZeroMeasurementEnd1 = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "ZeroMeasurementEnd2")
                        {
                            sensor.ZeroMeasurementEnd2 = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "Unit")
                        {
                            // Unit is read only for A, B, H and L sensors; for other types it is
                            // ignored.
                            if (sensor.Sensortyp == Sensortyp.A || sensor.Sensortyp == Sensortyp.B ||
                                sensor.Sensortyp == Sensortyp.H)
                            {
                                sensor.UnitABH =
                                    (SensorUnitABH)RiXmlReader.XmlReadSchemaEnum(xn.InnerText, UnitABHXmlStr);
                            }
                            else if (sensor.Sensortyp == Sensortyp.L)
                            {
                                sensor.UnitL = (SensorUnitL)RiXmlReader.XmlReadSchemaEnum(xn.InnerText, UnitLXmlStr);
                            }
                        }
                        else if (xn.Name == "ControlMeasurement1")
                        {
                            sensor.ControlMeasurement1 = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "ControlMeasurement2")
                        {
                            sensor.ControlMeasurement2 = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }

                        else if (xn.Name == "RealValueE1V")
                        {
                            sensor.RealValueE1V = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "RealValueE2V")
                        {
                            sensor.RealValueE2V = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "RealValueE1N")
                        {
                            sensor.RealValueE1N = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "RealValueE2N")
                        {
                            sensor.RealValueE2N = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "RealValue")
                        {
                            sensor.RealValue = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }

                        else if (xn.Name == "ZeroValueCal")
                        {
                            sensor.ZeroValueCal = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "ZeroValue")
                        {
                            sensor.ZeroValue = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "TempGradient")
                        {
                            sensor.TempGradient = RiXmlReader.XmlReadSchemaDouble(xn.InnerText);
                        }
                        else if (xn.Name == "CompassMode")
                        {
                            sensor.CompassMode =
                                (SensorCompassMode)RiXmlReader.XmlReadSchemaEnum(xn.InnerText, CompassModeXmlStr);
                        }
                    }
                }

                // A Sensor element with no children is still added, holding the values its
                // constructor set.
                mSeries.Sensors.Add(sensor);
            } // if sensor

            // NumberMeasurementFilter and MagneticDeclination sit beside the Sensor elements
            // inside SensorParameters.
            if (childNode.Name == "NumberMeasurementFilter")
            {
                mSeries.NumberMeasurementFilter = RiXmlReader.XmlReadSchemaInteger(childNode.InnerText);
            }

            if (childNode.Name == "MagneticDeclination")
            {
                // Reads all three attributes, which XmlSaveSensors always writes together.
                var XmlAttrX = childNode.Attributes["X"];
                var XmlAttrY = childNode.Attributes["Y"];
                var XmlAttrZ = childNode.Attributes["Z"];
                mSeries.MagneticDeclinationX = RiXmlReader.XmlReadSchemaDouble(XmlAttrX.InnerText);
                mSeries.MagneticDeclinationY = RiXmlReader.XmlReadSchemaDouble(XmlAttrY.InnerText);
                mSeries.MagneticDeclinationZ = RiXmlReader.XmlReadSchemaDouble(XmlAttrZ.InnerText);
            } // if MagneticDeclination

        } // for childNode
        
        // After sorting, the order of sensors in the file does not matter to callers.
        mSeries.Sensors.SortSensors();
    } // XmlLoadSensors

    /// <summary>
    /// Marks the series as deleted through sync and saves it with skipSyncUpdate set, so that Save
    /// does not run Update over Delete. The files are kept. Get returns null for a missing file,
    /// and nothing is done then.
    /// </summary>
    public void RemoveAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId)
    {
        // Get reads from the default folder and may itself rewrite a file older than 1.3 before
        // the delete mark is set.
        var series = Get(companyGlobalId, projectGlobalId, mLevelGlobalId,
            mSeriesGlobalId);

        // A series already marked Deleted is left alone, so repeating the call sends no further
        // message.
        if (series is not null && !series.Deleted)
        {
            var company = _companyDataService.Get(companyGlobalId);
            var project = _projectDataService.Get(companyGlobalId, projectGlobalId);

            // Delete records the deletion in the sync data, using the company replica and the
            // project knowledge.
            series.Delete(company.SyncReplica, project.SyncKnowledgeInclinoData);

            series.Name = series.Name;
            // Only skipSyncUpdate is set, so Save still sends its Changed message before the
            // Deleted message below.
            this.Save(series,true);

            _messenger.Send(new MSeriesMessage()
            {
                Message = DataManagerMessages.Deleted,
                CompanyGlobalId = companyGlobalId,
                ProjectGlobalId = projectGlobalId,
                MLevelGlobalId = mLevelGlobalId,
                MSeriesGlobalId = mSeriesGlobalId
            });
        }
    }

    /// <summary>
    /// Removes the CSV and then the XML from the default folder. It changes no sync data and sends
    /// no message; a missing file is skipped, and exceptions from File.Delete reach the caller.
    /// </summary>
    public void RemoveFinallyAsync(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId)
    {
        _logger.Info($"Deleting MSeries {mSeriesGlobalId}.");

        var csvFilename = GetCsvFilename(companyGlobalId, projectGlobalId, mLevelGlobalId, mSeriesGlobalId);
        if (File.Exists(csvFilename))
        {
            File.Delete(csvFilename);
        }

        var xmlFilename = GetXmlFilename(companyGlobalId, projectGlobalId, mLevelGlobalId, mSeriesGlobalId);
        if (File.Exists(xmlFilename))
        {
            File.Delete(xmlFilename);
        }
    }

    public Task<Result> SaveAsync(MSeries mSeries, bool skipSyncUpdate = false,
        bool skipNotificationOnSave = false, string? dataPath  = null)
    {
        // Runs Save in a task started by Task.Factory.StartNew. Failures come back in the Result,
        // as from Save.
        return Task<Result>.Factory.StartNew(() => Save(mSeries, skipSyncUpdate, skipNotificationOnSave, dataPath));
    }

    #endregion
} // class MSeriesDataService
