using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using BRADENO.App.ViewModels;
using BRADENO.App.ViewModels.Companies;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.Projects;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.App.Views;
using BRADENO.App.Views.Companies;
using BRADENO.BusinessObjects;
using BRADENO.Resources;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;
using BRADENO.Tests.BusinessData;
using CommunityToolkit.Mvvm.Messaging;
using Ninject;
using Xunit;

namespace BRADENO.Tests.AppStart;

[Collection(KernelCollection.Name)]
public class AppStartTests
{
    /// <summary>
    /// Start on an empty home through App.Initialize and App.OnFrameworkInitializationCompleted:
    /// the main view model shows the empty company list, the main window built on it shows the
    /// company list view, and the configuration file and the folders exist.
    /// </summary>
    [AvaloniaFact]
    public void StartOnAnEmptyHomeOpensTheEmptyCompanyList()
    {
        var home = KernelSetup.NewHome();
        var app = (BRADENO.App.App)Application.Current!;
        var kernel = NinjectKernel.GetStandardKernel();
        MainWindow? window = null;
        // The start registers the main view model, the collections and the window on the shared
        // messenger; those of the session's own start and of this one are unregistered at the end.
        var recipients = StartRecipients(kernel);
        try
        {
            app.Initialize();
            app.OnFrameworkInitializationCompleted();

            var mainViewModel = kernel.Get<MainViewModel>();
            var companyList = Assert.IsType<CompanyListViewModel>(mainViewModel.CurrentPage);
            Assert.Empty(companyList.GlobalCompanyCollection);
            Assert.Equal(AppResources.Companies, mainViewModel.CurrentHeader);
            Assert.False(mainViewModel.GoBackVisibility);

            window = new MainWindow { DataContext = mainViewModel };
            window.Show();
            Assert.Single(window.GetVisualDescendants().OfType<CompanyListView>());

            Assert.True(File.Exists(PathInfo.FilenameConfig()));
            Assert.StartsWith(home, PathInfo.FilenameConfig());
            var configuration = kernel.Get<IConfigurationDataService>();
            foreach (var directory in new[] { configuration.GetDataDirectory(), configuration.GetExportDirectory(), configuration.GetLogDirectory(), configuration.GetHKVerticalDataDirectory() })
            {
                Assert.StartsWith(home, directory);
                Assert.True(Directory.Exists(directory), directory);
            }
        }
        finally
        {
            window?.Close();
            recipients.AddRange(StartRecipients(kernel));
            recipients.Add(window);
            foreach (var recipient in recipients.OfType<object>())
            {
                WeakReferenceMessenger.Default.UnregisterAll(recipient);
            }
            AppKernel.Load(kernel);
        }
    }

    internal static List<object?> StartRecipients(IKernel kernel) =>
    [
        kernel.Get<MainViewModel>(), kernel.Get<ObservableCompanyCollection>(), kernel.Get<ObservableProjectCollection>(),
        kernel.Get<ObservableMLevelCollection>(), kernel.Get<ObservableVertTunnelCollection>()
    ];
}
