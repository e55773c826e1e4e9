using Xunit;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Ninject;

namespace BRADENO.Tests.BusinessData;

/// <summary>
/// NinjectKernel is one kernel for the whole process: every test class that uses it joins this
/// collection, so those classes never run in parallel.
/// </summary>
[CollectionDefinition(Name)]
public class KernelCollection
{
    public const string Name = "NinjectKernel";
}

/// <summary>
/// Shared setup of the tests that run through the kernel: on first use it points the home folders
/// at a new temporary folder and binds the data services on NinjectKernel.GetStandardKernel()
/// with the lines of 007 IocModule. Other parts add their own bindings to the same kernel.
/// </summary>
public static class KernelSetup
{
    private static readonly object Lock = new();
    private static bool _bound;

    public static IKernel Kernel
    {
        get
        {
            lock (Lock)
            {
                var kernel = NinjectKernel.GetStandardKernel();
                if (!_bound)
                {
                    NewHome();
                    kernel.Bind<IMessenger>().ToConstant(WeakReferenceMessenger.Default);
                    kernel.Bind<IOptions<MemoryCacheOptions>>().ToMethod(context => Options.Create(new MemoryCacheOptions())).InSingletonScope();
                    kernel.Bind<IMemoryCache>().To<MemoryCache>().InSingletonScope();
                    kernel.Bind<IConfigurationDataService>().To<ConfigurationDataService>().InSingletonScope();
                    kernel.Bind<IVertTunnelDataService>().To<VertTunnelDataService>().InSingletonScope();
                    kernel.Bind<ICompanyDataService>().To<CompanyDataService>().InSingletonScope();
                    kernel.Bind<IProjectDataService>().To<ProjectDataService>().InSingletonScope();
                    kernel.Bind<IMLevelDataService>().To<MLevelDataService>().InSingletonScope();
                    kernel.Bind<IMSeriesDataService>().To<MSeriesDataService>().InSingletonScope();
                    kernel.Bind<IFileSyncService>().To<FileSyncServiceClassic>().InSingletonScope();
                    kernel.Bind<IUsbSyncService>().To<UsbSyncService>().InSingletonScope();
                    _bound = true;
                }
                return kernel;
            }
        }
    }

    /// <summary>
    /// Points HOME and XDG_CONFIG_HOME, and with them ApplicationData and MyDocuments, at a new
    /// empty folder. The services read these paths on each call; the configuration service keeps
    /// its cached folders until the next Get(true). The log, whose folder the App's start sets,
    /// goes there too, not to /BRADENO.log.
    /// </summary>
    public static string NewHome()
    {
        var home = Directory.CreateTempSubdirectory("bradeno-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        NLog.GlobalDiagnosticsContext.Set("logDirectory", home);
        return home;
    }

    /// <summary>A first home before any test, so no test's log or files reach the real home or /.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void HomeBeforeAnyTest() => NewHome();

    /// <summary>
    /// Collects the messages of type T sent on the kernel's messenger for the given recipient.
    /// </summary>
    public static List<T> Listen<T>(object recipient) where T : class
    {
        var received = new List<T>();
        Kernel.Get<IMessenger>().Register<T>(recipient, (_, message) => received.Add(message));
        return received;
    }
}
