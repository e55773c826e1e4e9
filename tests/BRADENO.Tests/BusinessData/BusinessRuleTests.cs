/*
 * Checks the rules the data services build on. The sensor class table resolves each sensor type,
 * category and XML name to one shared instance. The configuration service answers a file it cannot
 * read, or one naming a motor family it does not know, with defaults that it also writes back to
 * disk.
 */
using Xunit;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;
using Ninject;
using SELDANOR.Drivers;

namespace BRADENO.Tests.BusinessData;

/// <summary>
/// The rules the data jobs rest on.
/// </summary>
[Collection(KernelCollection.Name)]
public class BusinessRuleTests
{
    [Fact]
    public void SensorclassesFindEachClassByTypeCategoryAndXmlName()
    {
        var sensorclasses = Sensor.Sensorclasses;

        // There is one class per enum value, so a new Sensortyp without a class fails here first.
        Assert.Equal(Enum.GetValues<Sensortyp>().Length, sensorclasses.Count);
        foreach (var sensortyp in Enum.GetValues<Sensortyp>())
        {
            var sensorclass = sensorclasses.GetSensorclass(sensortyp);
            Assert.Equal(sensortyp, sensorclass.Sensortyp);
            Assert.Same(sensorclass, sensorclasses.GetSensorclass(sensorclass.Kategorie));
            Assert.Same(sensorclass, sensorclasses.GetSensorclass(sensorclass.NameXml));
        }
        Assert.Equal(Sensortyp.K3, sensorclasses.GetSensorclass(Konstanten.KTKaliber_3).Sensortyp);
        // A sensor built from channel info takes its type from the category, here KTA giving A.
        Assert.Equal(Sensortyp.A, new Sensor(new Kanalinfo { Kategorie = Konstanten.KTA, Messkanal = 4 }).Sensortyp);
        Assert.Null(sensorclasses.GetSensorclass(Konstanten.KTUnbekannterLiniensensor));
        Assert.Null(sensorclasses.GetSensorclass("unknown"));
    }

    [Fact]
    public void UnreadableConfigurationFileIsReplacedByDefaults()
    {
        var service = KernelSetup.Kernel.Get<IConfigurationDataService>();
        var configuration = service.Get(true);
        configuration.ValueWatchEpsilon = 9;
        service.Save(configuration);
        // Cuts the XML off mid-element, so the next Get(true) cannot parse the file and must fall
        // back to the defaults, where ValueWatchEpsilon is 2 rather than the saved 9.
        File.WriteAllText(PathInfo.FilenameConfig(), "<Document><Program");

        var replaced = service.Get(true);

        Assert.Equal(2, replaced.ValueWatchEpsilon);
        // The defaults were saved as well, so a second read from disk gives 2 again.
        Assert.Equal(2, service.Get(true).ValueWatchEpsilon);
        Assert.Contains("<ProgramConfiguration", File.ReadAllText(PathInfo.FilenameConfig()));
    }

    [Fact]
    public void UnknownMotorNameInConfigurationFallsBackToDefaults()
    {
        var service = KernelSetup.Kernel.Get<IConfigurationDataService>();
        var configuration = service.Get(true);
        configuration.MotorType = MotorType.EtheCAT;
        configuration.T4Diameter = 60;
        service.Save(configuration);
        var file = PathInfo.FilenameConfig();
        // Swaps the saved EtheCAT family for a name the reader does not accept; the whole
        // configuration is replaced, so T4Diameter drops from 60 to its default of 54 too.
        File.WriteAllText(file, File.ReadAllText(file).Replace("<Family>EtheCAT</Family>", "<Family>Stepper</Family>"));

        var replaced = service.Get(true);

        Assert.Equal((MotorType.None, 54.0), (replaced.MotorType, replaced.T4Diameter));
        Assert.Contains("<Family>None</Family>", File.ReadAllText(file));
    }
}
