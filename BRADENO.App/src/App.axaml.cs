/*
 * Sets up the Avalonia application. Initialize builds a Ninject kernel and then loads the XAML,
 * and OnFrameworkInitializationCompleted uses that kernel to read the configuration, point NLog at
 * the log directory and apply the configured culture to the resource classes. It then shows the
 * main view model in a desktop window or a single view and navigates to the company list.
 * Initialize must run first, because it is the only place the kernel is set. SetupAccountData is a
 * separate static path that asks NinjectKernel.GetStandardKernel for a kernel and opens a new
 * company in the edit view.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;

using TORSATRA.Resources;

using GALRALIX.Resources;

using BRADENO.App.ViewModels;
using BRADENO.App.ViewModels.Companies;
using BRADENO.App.Views;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;

using Ninject;

using NLog;

using SINCResources;

using VMG14Resources;

namespace BRADENO.App;

public class App : Avalonia.Application
{
    private readonly Logger _logger = LogManager.GetLogger("App");

    /// <summary>
    /// Stays null until Initialize runs.
    /// </summary>
    private IKernel _kernel;

    /// <summary>
    /// Access to the launcher.
    /// </summary>
    public static IMyLauncher? MyLauncher { get; private set; }

    /// <summary>
    /// Overwrites any launcher stored by an earlier call.
    /// </summary>
    public static void InitMyLauncher(IMyLauncher myLauncher)
    {
        MyLauncher = myLauncher;
    }
    public override void Initialize()
    {
        _kernel = NinjectKernel.GetStandardKernel();
        _kernel.Load(new IocModule());

        // Services resolved from the kernel that ask for Avalonia.Application receive this same
        // instance.
        _kernel.Bind<Avalonia.Application>().ToConstant(this);

        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (_kernel != null)
        {
            var configurationDataService = _kernel.Get<IConfigurationDataService>();
            var configuration = configurationDataService.Get(true);

            var logDirectory = configurationDataService.GetLogDirectory();
            // Stored before the first _logger call below, so those startup lines can already use
            // the log directory.
            NLog.GlobalDiagnosticsContext.Set("logDirectory", logDirectory);

            _logger.Info("----------------------------------------------------------------------------------------");
            _logger.Info($"{VersionInfo.ProgramName} {VersionInfo.ProgramVersion} {VersionInfo.Bitness} from {VersionInfo.ProgramDate:d}");
            _logger.Info("----------------------------------------------------------------------------------------");

            var culture = configuration.SetCurrentCultureFromLanguageName();

            BRADENO.Resources.AppResources.Culture = culture;
            BRADENO.Resources.TechnicalTerms.Culture = culture;
            BRADENO.Resources.UserNotifications.Culture = culture;

            TORSATRAResources.Culture = culture;
            DSResources.Culture = culture;
            SINCResources.Resources.Culture = culture;

            // The HK and NMA09 resources get the culture only on Windows, and the VMG14 resources
            // only in a 32-bit process there.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                BRADENO.Resources.HKResources.Culture = culture;
                NMA09.Resources.Culture = culture;

                if (!Environment.Is64BitProcess)
                {
                    VMG14Resources.Resources.Culture = culture;
                }
            }
        }

        // If the kernel is missing, the method returns before any window, view or navigation is
        // set up.
        if (_kernel == null)
        {
            _logger.Fatal("Kernel is null!");

            return;
        }

        var mainViewModel = _kernel.Get<MainViewModel>();

        mainViewModel.Init();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow
            {
                DataContext = mainViewModel
            };
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleViewPlatform)
        {
            singleViewPlatform.MainView = new MainView
            {
                DataContext = mainViewModel
            };
        }

        // Runs after MainWindow or MainView has been assigned, and before the first navigation.
        base.OnFrameworkInitializationCompleted();

        var companyListViewModel = _kernel.Get<CompanyListViewModel>();

        mainViewModel.NavigateTo(companyListViewModel);
    }

    /// <summary>
    /// Sets up a new company from encrypted access data.
    /// </summary>
    public static void SetupAccountData(string encryptedAccessData)
    {
        var standardKernel = NinjectKernel.GetStandardKernel();
        var mainViewModel = standardKernel.Get<MainViewModel>();

        // Each call gets a new Guid, so repeated calls never reuse a company id.
        var business = new Company(Guid.NewGuid());

        var companyViewModel = standardKernel.Get<CompanyViewModel>();

        companyViewModel.BusinessObject = business;

        var editCompanyViewModel = standardKernel.Get<EditCompanyViewModel>();

        editCompanyViewModel.CompanyViewModel = companyViewModel;
        editCompanyViewModel.EncryptedAccessData = encryptedAccessData;

        // The command runs with a null parameter and depends on CompanyViewModel and
        // EncryptedAccessData, which are set on the lines above it.
        editCompanyViewModel.CommandReadEncryptedAccessData.Execute(null);

        mainViewModel.NavigateTo(editCompanyViewModel);
    }
}
