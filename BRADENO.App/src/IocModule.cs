/*
 * Registers every service, data service, collection and view model with Ninject so the application
 * can resolve its object graph. Most bindings are singletons, so all resolvers share one instance
 * and its state, such as caches, device connections, observable collections and list screens.
 * Bindings with no scope are transient, and each resolution builds a new object. Among these are
 * per-item view models and the synchronisation collections and managers.
 */
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.Synchronisation.Abstract;
using BRADENO.ServiceLayer.Synchronisation.Concrete;
using BRADENO.ServiceLayer.Concrete;
using Ninject.Modules;
using BRADENO.App.ViewModels;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.DataService.Concrete;
using BRADENO.ServiceLayer.DataService;
using BRADENO.App.ViewModels.Companies;
using BRADENO.App.ViewModels.Projects;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.MSeries;
using SELDANOR.Bluetooth;
using BRADENO.App.ViewModels.Measurement;
using BRADENO.App.ViewModels.VertTunnel;
using BRADENO.App.ViewModels.DoubleMSeries;

namespace BRADENO.App;

    public class IocModule : NinjectModule
    {
        public override void Load()
        {
            // Binds to the shared default messenger instance rather than creating one, so
            // publishers and recipients resolved anywhere reach the same messenger.
            Bind<IMessenger>().ToConstant(WeakReferenceMessenger.Default);
            // Transient, which is fine because Dispatcher holds no fields and forwards everything
            // to Avalonia's static UI-thread dispatcher.
            Bind<IDispatcher>().To<Dispatcher>();
            // MemoryCache's constructor asks for IOptions<MemoryCacheOptions>, so this supplies
            // default options once for the single cache bound below.
            Bind<IOptions<MemoryCacheOptions>>().ToMethod(context => Options.Create(new MemoryCacheOptions())).InSingletonScope();
            // A single cache instance means every data service resolving IMemoryCache reads and
            // writes the same entries.
            Bind<IMemoryCache>().To<MemoryCache>().InSingletonScope();
            Bind<INotificationService>().To<NotificationService>().InSingletonScope();
            Bind<IMessageBox>().To<MessageBox>().InSingletonScope();
            Bind<ISoundHandler>().To<SoundHandler>().InSingletonScope();
            Bind<IConfigurationDataService>().To<ConfigurationDataService>().InSingletonScope();
            Bind<IVertTunnelDataService>().To<VertTunnelDataService>().InSingletonScope();
            Bind<ICompanyDataService>().To<CompanyDataService>().InSingletonScope();
            Bind<IProjectDataService>().To<ProjectDataService>().InSingletonScope();
            Bind<IMLevelDataService>().To<MLevelDataService>().InSingletonScope();
            Bind<IMSeriesDataService>().To<MSeriesDataService>().InSingletonScope();

            // The Bluetooth, device, driver, motor and laser services are singletons, so all
            // consumers share one connection and device state.
            Bind<IBluetoothManager>().To<BluetoothManager>().InSingletonScope();
            Bind<IDeviceManager>().To<DeviceManager>().InSingletonScope();
            Bind<IDriverService>().To<DriverService>().InSingletonScope();
            Bind<IMotorService>().To<MotorService>().InSingletonScope();
            Bind<ILaserCaliberService>().To<LaserCaliberService>().InSingletonScope();
            // Bound to its own concrete type as a singleton, so it can be injected by class and
            // still be shared.
            Bind<ExModeWatch>().To<ExModeWatch>().InSingletonScope();
            Bind<IMeasurementService>().To<MeasurementService>().InSingletonScope();
            Bind<IExportService>().To<ExportService>().InSingletonScope();
            Bind<IHkExportService>().To<HkExportService>().InSingletonScope();
            // IFileSyncService resolves to the FileSyncServiceClassic implementation.
            Bind<IFileSyncService>().To<FileSyncServiceClassic>().InSingletonScope();
            Bind<IUsbSyncService>().To<UsbSyncService>().InSingletonScope();

            // Singleton collections let list and edit view models resolve the same instance, so a
            // change made through one is seen by the others.
            Bind<ObservableCompanyCollection>().To<ObservableCompanyCollection>().InSingletonScope();
            Bind<ObservableProjectCollection>().To<ObservableProjectCollection>().InSingletonScope();
            Bind<ObservableMLevelCollection>().To<ObservableMLevelCollection>().InSingletonScope();
            Bind<ObservableMSeriesCollection>().To<ObservableMSeriesCollection>().InSingletonScope();

            Bind<SettingsViewModel>().To<SettingsViewModel>().InSingletonScope();
            Bind<MainViewModel>().To<MainViewModel>().InSingletonScope();
            Bind<CompanyListViewModel>().To<CompanyListViewModel>().InSingletonScope();
            // No scope means transient, so each CompanyViewModel and EditCompanyViewModel request
            // gets a new object.
            Bind<CompanyViewModel>().To<CompanyViewModel>();
            Bind<EditCompanyViewModel>().To<EditCompanyViewModel>();
            Bind<ProjectListViewModel>().To<ProjectListViewModel>().InSingletonScope();
            // The project, level and series edit view models are singletons, unlike
            // EditCompanyViewModel, so their state persists between uses.
            Bind<EditProjectViewModel>().To<EditProjectViewModel>().InSingletonScope();
            Bind<MLevelListViewModel>().To<MLevelListViewModel>().InSingletonScope();
            Bind<EditMLevelViewModel>().To<EditMLevelViewModel>().InSingletonScope();
            Bind<MSeriesListViewModel>().To<MSeriesListViewModel>().InSingletonScope();
            Bind<EditMSeriesViewModel>().To<EditMSeriesViewModel>().InSingletonScope();
            Bind<MSeriesViewModel>().To<MSeriesViewModel>();
            Bind<MeasurementViewModel>().To<MeasurementViewModel>().InSingletonScope();
            Bind<ReadoutViewModel>().To<ReadoutViewModel>().InSingletonScope();

            // These sync collections and managers are transient, so no sync state is shared
            // between resolutions unless a caller keeps the instance.
            Bind<SyncProjectCollection>().ToSelf();
            Bind<SyncInDeviceMeasuringPointCollection>().ToSelf();
            Bind<SyncInMeasurementCollection>().ToSelf();
            Bind<ISyncProjectDataManager>().To<SyncProjectDataManager>();
            Bind<ISyncInclinometerDataManager>().To<SyncInclinometerDataManager>();
            Bind<ILannolixSyncService>().To<LannolixSyncService>();

            Bind<ObservableVertTunnelCollection>().To<ObservableVertTunnelCollection>().InSingletonScope();
            Bind<VertTunnelListViewModel>().To<VertTunnelListViewModel>().InSingletonScope();

            // Transient like MSeriesViewModel, giving one instance per request, while its list
            // view model and collection below are shared singletons.
            Bind<DoubleMSeriesViewModel>().To<DoubleMSeriesViewModel>();
            Bind<DoubleMSeriesListViewModel>().To<DoubleMSeriesListViewModel>().InSingletonScope();
            Bind<ObservableDoubleMSeriesCollection>().To<ObservableDoubleMSeriesCollection>().InSingletonScope();
        }
    }
