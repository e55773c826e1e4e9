using Avalonia;
using Avalonia.Headless;
using BRADENO.App;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.Tests.AppStart;
using BRADENO.Tests.BusinessData;
using BRADENO.Tests.ServiceLayer;
using Ninject;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]

namespace BRADENO.Tests.AppStart;

/// <summary>
/// The headless Avalonia session of the [AvaloniaFact] tests runs the program's own App. The
/// shared kernel's home is set up first, so the App's start never writes to the real home; after
/// its start, before the first test, its recipients leave the messenger and the test doubles are
/// bound again. It draws with Skia.
/// </summary>
public static class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp()
    {
        _ = KernelSetup.Kernel;
        return AppBuilder.Configure<BRADENO.App.App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .AfterSetup(_ => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                var kernel = BRADENO.BusinessObjects.NinjectKernel.GetStandardKernel();
                foreach (var recipient in AppStartTests.StartRecipients(kernel))
                {
                    CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.UnregisterAll(recipient);
                }
                AppKernel.Load(kernel);
            }));
    }
}

/// <summary>
/// The kernel as the program builds it (007 IocModule on NinjectKernel.GetStandardKernel()), with the
/// dispatcher and message box of ServiceKernel in place of the Avalonia ones.
/// </summary>
public static class AppKernel
{
    private static readonly object Lock = new();
    private static bool _loaded;

    public static IKernel Kernel
    {
        get
        {
            lock (Lock)
            {
                var kernel = ServiceKernel.Kernel;
                if (!_loaded)
                {
                    Load(kernel);
                }
                return kernel;
            }
        }
    }

    /// <summary>
    /// Loads IocModule again (new singletons) and puts the test doubles back, e.g. after a test
    /// ran the App's start, which binds the Avalonia dispatcher and message box.
    /// </summary>
    public static void Load(IKernel kernel)
    {
        lock (Lock)
        {
            kernel.Load(new IocModule());
            kernel.Bind<IDispatcher>().To<TestDispatcher>();
            kernel.Bind<IMessageBox>().ToConstant(ServiceKernel.MessageBox);
            // A main window hooks its overlay into the message box; the window of an earlier test is gone.
            (ServiceKernel.MessageBox.SetOverlayVisible, ServiceKernel.MessageBox.SetOverlayMessage, ServiceKernel.MessageBox.SetOverlayTitle, ServiceKernel.MessageBox.SetOverlayProgressBarValue) = (_ => { }, _ => { }, _ => { }, _ => { });
            _loaded = true;
        }
    }
}
