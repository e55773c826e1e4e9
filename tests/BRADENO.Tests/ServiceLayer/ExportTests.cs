/*
 * Tests the export services on data saved through ServiceKernel. ExportService writes TXT and XML,
 * which are read back line by line or through IMSeriesDataService.XmlLoad. PdfExportService
 * renders an Avalonia control under the headless platform. HkExportService must fail its OPC UA
 * export and send one error notification per attempt.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Avalonia.Controls;
using Ellipse = Avalonia.Controls.Shapes.Ellipse;
using Rectangle = Avalonia.Controls.Shapes.Rectangle;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.Concrete;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Tests.BusinessData;
using CommunityToolkit.Mvvm.Messaging;
using Ninject;
using SELDANOR.Drivers;
using Xunit;

namespace BRADENO.Tests.ServiceLayer;

/// <summary>
/// ExportService (TXT, XML), PdfExportService and HkExportService.
/// </summary>
[Collection(KernelCollection.Name)]
public class ExportTests
{
    /// <summary>
    /// All tests share the kernel's services, hence the kernel collection.
    /// </summary>
    private readonly IKernel _kernel = ServiceKernel.Kernel;

    [Fact]
    public void ExportService_WritesTxtAndXmlOfASeriesAndOfAMeasuringPoint()
    {
        var mLevel = ServiceKernel.SavedMLevel("B7");
        var series = ServiceKernel.SavedSeries(mLevel, "B7-001");
        var second = ServiceKernel.SavedSeries(mLevel, "B7-002");
        var service = _kernel.Get<IExportService>();

        // The export folder is the configured export directory, followed by the company, project
        // and measuring point ids as folder names.
        var dir = service.GetExportDir(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId);
        Assert.Equal(Path.Combine(_kernel.Get<IConfigurationDataService>().GetExportDirectory(), mLevel.CompanyGlobalId.ToString(), mLevel.ProjectGlobalId.ToString(), mLevel.GlobalId.ToString()), dir);

        var txt = File.ReadAllLines(service.ExportTxt(series, dir));
        Assert.Equal($"{TechnicalTerms.Project}:\tProject", txt[0]);
        Assert.Equal($"{TechnicalTerms.MLevel}:\tB7", txt[1]);
        Assert.Equal($"{TechnicalTerms.MSeriesSingular}:\tB7-001", txt[2]);
        var a = series.Sensors.GetSensor(Sensortyp.A).Sensorclass;
        var b = series.Sensors.GetSensor(Sensortyp.B).Sensorclass;
        Assert.Equal($"{TechnicalTerms.Step}\t{a.Name}1\t{a.Name}2\t{b.Name}1\t{b.Name}2", txt[5]);
        Assert.Equal($"m\t{a.ExportUnit}\t{a.ExportUnit}\t{b.ExportUnit}\t{b.ExportUnit}", txt[6]);
        var row = series.MValues[1];
        row.GetValue(2, Sensortyp.B, out var b2);
        Assert.Equal(string.Join('\t', row.Depth.ToString("0.0"), a.FormatAndScaleMValue(row.MValues[0, (int)Sensortyp.A]),
            a.FormatAndScaleMValue(row.MValues[1, (int)Sensortyp.A]), b.FormatAndScaleMValue(row.MValues[0, (int)Sensortyp.B] + 0.001),
            b.FormatAndScaleMValue(b2 + 0.001)), txt[8]);

        var xml = new XmlDocument();
        xml.Load(service.ExportXml(series, dir));
        var saveXml = false;
        // Only the Content element is handed to XmlLoad.
        var loaded = _kernel.Get<IMSeriesDataService>().XmlLoad(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, series.GlobalId, xml.DocumentElement!["Content"]!, ref saveXml);
        Assert.Equal("B7-001", loaded!.Name);
        // Each row's value array must match the original row by row.
        Assert.Equal(series.MValues.Select(r => r.MValues), loaded.MValues.Select(r => r.MValues));

        xml.Load(service.ExportXml(mLevel, dir));
        var level = xml.DocumentElement!["Content"]!["MeasuringLevel"]!;
        Assert.Equal("B7", level.GetAttribute("Name"));
        // The series names are sorted before comparing, so their order in the file does not
        // matter.
        Assert.Equal(["B7-001", "B7-002"], level.SelectNodes(".//MeasuringSeries[@Name]")!.Cast<XmlElement>().Select(e => e.GetAttribute("Name")).Order());
    }

    [AvaloniaFact]
    public async Task PdfExportService_WritesAPageForAControl()
    {
        var control = new StackPanel
        {
            Background = Brushes.White,
            Children = { new Rectangle { Width = 300, Height = 40, Fill = Brushes.Navy }, new Ellipse { Width = 120, Height = 80, Fill = Brushes.Orange } }
        };
        // A fresh temporary folder per run keeps the file name from clashing.
        var file = Path.Combine(Directory.CreateTempSubdirectory("bradeno-pdf-").FullName, "B7-001.pdf");

        await new PdfExportService().ExportControlToPdfAsync(control, file);

        var bytes = File.ReadAllBytes(file);
        var pdf = Encoding.Latin1.GetString(bytes);
        Assert.StartsWith("%PDF-", pdf);
        // Exactly one page object.
        Assert.Single(Regex.Matches(pdf, @"/Type /Page\b"));
        // The page matches the control's size. Width 300 is the wider child, the rectangle. Height
        // 120 is the two children stacked: 40 + 80.
        Assert.Matches(@"/MediaBox \[0 0 300 120\]", pdf);
    }

    /// <summary>
    /// There is no PLC here: a closed port ends in the connect error, a malformed endpoint in the
    /// syntax error, each as its own notification. (The client writes its certificate files into
    /// the current folder, the test output folder.)
    /// </summary>
    [Fact]
    public void HkExportService_NoPlcOrBadEndpoint_EndsInItsErrorNotification()
    {
        // This object is the registration key for the listener and for the unregistration below.
        var recipient = new object();
        var messages = KernelSetup.Listen<UserNotificationMessage>(recipient);
        var service = _kernel.Get<IHkExportService>();
        try
        {
            // Nothing listens on port 1, so this attempt ends in the connect error. The next
            // endpoint has a non-numeric namespace, so it ends in the syntax error.
            Assert.False(service.ExportToOPCUA(new VertTunnel { OpcUaEndpoint = "opc.tcp://127.0.0.1:1;ns=2" }, new HkExportData()));
            Assert.False(service.ExportToOPCUA(new VertTunnel { OpcUaEndpoint = "opc.tcp://127.0.0.1:4840;ns=x" }, new HkExportData()));
        }
        finally
        {
            // Unregistering in the finally block keeps later tests' notifications out of this
            // list.
            _kernel.Get<IMessenger>().UnregisterAll(recipient);
        }

        Assert.All(messages, m => Assert.Equal(NotificationType.Error, m.Type));
        // The connect message carries the numeric BadNotConnected status code.
        Assert.Equal([string.Format(HKResources.ExportOPCUAConnectFailed, (uint)LibUA.Core.StatusCode.BadNotConnected), HKResources.ExportOPCUAEndpointSyntaxError],
            messages.Select(m => m.Message));
    }
}
