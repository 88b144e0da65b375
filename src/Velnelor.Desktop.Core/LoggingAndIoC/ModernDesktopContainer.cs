/*
 * Builds one process-wide dependency injection container for the desktop app and gives static
 * access to it. Initialise runs once: ConfigureServices layers the configuration sources, adds
 * configuration, browser, logging, HTTP and application services, and adds command handlers last;
 * the provider is then built and its logger factory goes to LoggingConfigration.Configure.
 * ResolveInstance and GetHandlerFor read from that static provider and throw until Initialise has
 * finished. The static Dispose disposes the command processor, then the provider, and clears every
 * static field so a later Initialise call builds a new container.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Http;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Abstractions.Common;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.AnalyticEvents;
using Velnelor.Desktop.Core.API;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.CommandProcessor.Channels;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandHandlers;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Core.Configuration;
using Velnelor.Desktop.Core.EventSubscribers;
using Velnelor.Desktop.Core.Housekeeping;
using Velnelor.Desktop.Core.IPC;
using Velnelor.Desktop.Core.Jitter;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Core.TimedComponents;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Migrations;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Core.Startup;
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Data.Entities;

namespace Velnelor.Desktop.Core.LoggingAndIoC
{
    /// <summary>
    /// All state lives in static fields, so every instance, including the one from Instance and any
    /// subclass that overrides Initialise or ConfigureServices, shares one provider and one
    /// initialised flag.
    /// </summary>
    public class ModernDesktopContainer : IDisposable
    {
        /// <summary>
        /// Stays null until Initialise builds it, and goes back to null after Dispose.
        /// </summary>
        private static IServiceProvider? _serviceProvider;
        /// <summary>
        /// Set only after the provider is built and logging is configured. If ConfigureServices,
        /// building or LoggingConfigration.Configure throws, it stays false, and a later Initialise
        /// call runs the whole setup again.
        /// </summary>
        private static bool _initialized = false;
        private static ModernDesktopContainer? _instance;

        /// <summary>
        /// Creates the object on first access but does not initialise it, so callers still have to
        /// call Instance.Initialise(). After Dispose clears _instance, the next access creates a
        /// new object.
        /// </summary>
        public static ModernDesktopContainer Instance => _instance ?? (_instance = new ModernDesktopContainer());

        public static T ResolveInstance<T>() where T : class
        {
            // Both checks matter: _serviceProvider can already be set while _initialized is still
            // false when LoggingConfigration.Configure throws partway through Initialise.
            if (!_initialized || _serviceProvider == null)
            {
                throw new Exception($"Please initialize ModernDesktopContainer before resolving type '{typeof(T).Name}'");
            }

            // GetRequiredService throws an InvalidOperationException when T has no registration.
            // Singletons come back as the same object on every call, transients as a new object
            // each time.
            return _serviceProvider.GetRequiredService<T>();
        }

        /// <summary>
        /// Resolves the ICommandHandler&lt;T&gt; from the CommandProcessor namespace for a command
        /// type. RegisterCommandHandlers adds handlers as transients, so each call builds a new
        /// handler with new transient dependencies.
        /// </summary>
        public static Velnelor.Desktop.Core.CommandProcessor.ICommandHandler<T> GetHandlerFor<T>() where T : Velnelor.Desktop.Core.CommandProcessor.Command
        {
            if (!_initialized || _serviceProvider == null)
            {
                throw new Exception("Container not initialized");
            }

            return _serviceProvider.GetRequiredService<Velnelor.Desktop.Core.CommandProcessor.ICommandHandler<T>>();
        }

        /// <summary>
        /// Virtual so a subclass can change the setup. Because state is static, an override that
        /// skips this base method also skips the guard and the flag.
        /// </summary>
        public virtual void Initialise()
        {
            // Makes repeated calls no-ops. After the static Dispose the flag is false again, so
            // the next call builds a new provider.
            if (_initialized)
            {
                return;
            }

            var services = new ServiceCollection();
            // Every registration has to be made before the provider is built. Services added to
            // the collection afterwards are not visible to the provider.
            ConfigureServices(services);
            
            // Building does not construct the registered singletons. Each one is created the first
            // time it or something that depends on it is resolved.
            _serviceProvider = services.BuildServiceProvider();
            // This is the first resolve on the new provider. ILoggerFactory is available because
            // ConfigureServices calls AddLogging.
            var loggerFactory = _serviceProvider.GetRequiredService<ILoggerFactory>();
            // Runs before _initialized is set, so code reached from here cannot use
            // ResolveInstance yet.
            LoggingConfigration.Configure(loggerFactory);
            _initialized = true;
        }

        /// <summary>
        /// Later sources override earlier ones: the environment file overrides appsettings.json,
        /// and VELNELOR_ variables override both. Example: with VELNELOR_ENVIRONMENT=Staging,
        /// appsettings.Staging.json is read; when it is unset, appsettings.Production.json is. Both
        /// files are optional, so missing files are not an error. The prefix is removed and "__"
        /// becomes ":", so VELNELOR_Logging__File__Path sets Logging:File:Path.
        /// </summary>
        protected virtual void ConfigureServices(ServiceCollection services)
        {
            // Modern Configuration System
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("VELNELOR_ENVIRONMENT") ?? "Production"}.json", optional: true)
                .AddEnvironmentVariables("VELNELOR_")
                .Build();

            // Configuration Services
            services.AddSingleton<Microsoft.Extensions.Configuration.IConfiguration>(configuration);
            // The IConfiguration built above is a separate object from the providers this call
            // registers. Both read appsettings.json and VELNELOR_ environment variables, each on
            // its own.
            RegisterConfigurationServices(services);
            
            // Browser Services
            RegisterBrowserServices(services);

            // Modern Logging with Microsoft.Extensions.Logging
            services.AddLogging(builder =>
            {
                // Console, debug and the file sink below each receive every message that passes
                // the minimum level.
                builder.AddConsole();
                builder.AddDebug();
                // The sink gets the layered configuration, the main app log path and the
                // "Logging:File" section name, so a VELNELOR_Logging__File__... variable can
                // change its settings.
                builder.AddVelnelorFileSink(configuration, VelnelorLogPaths.MainAppLogPath, "Logging:File");
                // Sets the default level to Debug, so Trace messages are dropped and Debug and
                // above reach all three providers.
                builder.SetMinimumLevel(LogLevel.Debug);
            });

            // Modern HTTP Client Factory
            services.AddHttpClient("VelnelorApiClient", (HttpClient client) =>
            {
                // Applies only to clients created by the name "VelnelorApiClient" through
                // IHttpClientFactory. A request that runs past 30 seconds throws a
                // TaskCanceledException.
                client.Timeout = TimeSpan.FromSeconds(30);
            }).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler()
            {
                AllowAutoRedirect = false
            });

            // Replace legacy configuration with modern adapter
            services.AddSingleton<ModernToLegacyConfigurationAdapter>();
            // Uses a factory that forwards to the adapter singleton rather than
            // AddSingleton<IConfiguration, ModernToLegacyConfigurationAdapter>. The second form
            // would build another adapter, so code asking for either type would no longer share
            // one instance.
            services.AddSingleton<Velnelor.Desktop.Common.Configuration.IConfiguration>(provider => 
                provider.GetRequiredService<ModernToLegacyConfigurationAdapter>());

            // IPC Communication Layer
            services.AddSingleton<IInterProcessMessenger, InterProcessMessenger>();
            // A singleton, so every consumer writes through one logger object for the life of the
            // provider.
            services.AddSingleton<IVelnelorDesktopLogger, VelnelorDesktopLogger>();

            // Core Services
            services.AddSingleton<IMessageChannelFactory, MessageChannelFactory>();
            // Services added with AddSingleton below are created once per provider. Each lives
            // until the static Dispose disposes the provider.
            services.AddSingleton<IDownloadQueueWatcher, DownloadQueueWatcher>();
            services.AddSingleton<IDownloadQueueStore, DownloadQueueStore>();
            services.AddSingleton<IDataMigration, DataMigration>();
            services.AddSingleton<INetworkMonitor, NetworkMonitor>();
            services.AddSingleton<ISendAnalytics, AnalyticSender>();

            // UI Services
            services.AddSingleton<ILoginResponseProcessor, LoginResponseProcessor>();
            services.AddSingleton<ILoginViewPresenter, LoginViewPresenter>();
            services.AddSingleton<IContextMenuPresenter, ContextMenuPresenter>();
            services.AddSingleton<IConnectionStatusPresenter, ConnectionStatusPresenter>();
            services.AddSingleton<IUIPresenter, UIPresenter>();
            services.AddSingleton<IFileSystemEventObserver, FileSystemEventObserver>();
            services.AddSingleton<IFileSystemEventStore, FileSystemEventStore>();
            services.AddSingleton<ILocalEventsCollector, LocalEventsCollector>();
            services.AddSingleton<ILocalEventStore, LocalEventStore>();
            services.AddSingleton<ILocalEventStoreWatcher, LocalEventStoreWatcher>();
            services.AddSingleton<IStatusIconPresenter, StatusIconPresenter>();
            services.AddSingleton<ITimedComponentRunner, TimedComponentRunner>();
            services.AddSingleton<IUserSettingStore, UserSettingStore>();
            services.AddSingleton<IContentManager, ContentManager>();
            services.AddSingleton<IMetaDataStore, MetaDataStore>();
            // Forwards to the IMetaDataStore singleton, so code holding the reader view and code
            // holding the store use the same object and the same data.
            services.AddSingleton<IMetaDataStoreReader>(x => x.GetRequiredService<IMetaDataStore>());
            services.AddSingleton<IStoreAvatar, AvatarStore>();
            services.AddSingleton<IAnalyticStore, AnalyticStore>();
            services.AddSingleton<IRecentFileStore, RecentFileStore>();
            services.AddSingleton<IOfflineFileStore, OfflineFileStore>();
            services.AddSingleton<IWorkspacesStore, WorkspacesStore>();
            services.AddSingleton<IStoreOptions, OptionsStore>();
            services.AddSingleton<ILinkStore, LinkStore>();

            // Added as a singleton apart from the stores above it, so one LinkCreator is shared by
            // all its consumers.
            services.AddSingleton<ILinkCreator, LinkCreator>();

            // Async Services
            services.AddSingleton<Velnelor.Desktop.Core.Services.ICancellationTokenManager, Velnelor.Desktop.Core.Services.CancellationTokenManager>();
            // The cancellation, cache and file services are singletons, so any state they keep is
            // shared by every consumer in the process.
            services.AddSingleton<Velnelor.Desktop.Core.Services.IAsyncCacheService, Velnelor.Desktop.Core.Services.AsyncCacheService>();
            services.AddSingleton<Velnelor.Desktop.Core.Services.IAsyncFileService, Velnelor.Desktop.Core.Services.AsyncFileService>();
            services.AddSingleton<IAsyncJavascriptAdaptor, AsyncJavascriptAdaptor>();
            services.AddSingleton<IAsyncWorkspacesStore, AsyncWorkspacesStore>();

            // UI Components
            services.AddSingleton<ITrafficPresenter, TrafficPresenter>();
            // A singleton, so every component that injects ITrafficCounter updates and reads the
            // same in-memory counter.
            services.AddSingleton<ITrafficCounter, TrafficCounterInMemory>();
            services.AddSingleton<IDeletedDocumentStore, DeletedDocumentStore>();

            services.AddSingleton<ICredentialsManager, CredentialsManager>();
            services.AddSingleton<IGenerateRandom, RandomGenerator>();
            // The push facade and push connection are singletons, so the whole process shares one
            // push connection object.
            services.AddSingleton<IVelnelorApiPushFacade, VelnelorApiPushFacade>();
            services.AddSingleton<IRecentItemsApiFacade, RecentItemsApiFacade>();
            services.AddSingleton<IVelnelorPushConnection, VelnelorPushConnection>();

            // The event subscribers are singletons, so each subscriber type exists once no matter
            // how many services depend on it.
            services.AddSingleton<IApplicationEventSubscriber, ApplicationEventSubscriber>();
            services.AddSingleton<IAnalyticsEventSubscriber, AnalyticsEventSubscriber>();
            services.AddSingleton<INotificationEventSubscriber, NotificationEventSubscriber>();
            services.AddSingleton<IDocumentEventSubscriber, DocumentEventSubscriber>();
            services.AddSingleton<IStatusEventSubscriber, StatusEventSubscriber>();
            services.AddSingleton<IDeletedDocumentEventSubscriber, DeletedDocumentEventSubscriber>();
            services.AddSingleton<IMessageHub, MessageHub>();
            // The static Dispose disposes this singleton on its own before the rest of the
            // provider is torn down.
            services.AddSingleton<ICommandProcessor, Velnelor.Desktop.Core.CommandProcessor.CommandProcessor>();
            services.AddSingleton<IModalDialogDisplayer, ModalDialogDisplayer>();
            services.AddSingleton<IJavascriptAdaptor, JavascriptAdaptor>();
            services.AddSingleton<IUIFacade, UIFacade>();
            // One jitter configuration is shared. SleepJitteredDelay and JitteredDelayGenerator
            // are transients and get this same instance wherever they depend on it.
            services.AddSingleton<IConfigureJitter, JitterDelayConfig>();

            services.AddSingleton<IWorkspaceBrowseModule, WorkspaceBrowseModule>();
            services.AddSingleton<IAboutPresenter, AboutPresenter>();

            // Services added with AddTransient below are built again on every resolve and every
            // injection. A singleton that takes one of them keeps that single instance for its
            // whole life.
            services.AddTransient<IInterProcessMessageAdaptor, InterProcessMessageAdaptor>();
            services.AddTransient<IVelnelorPinger, VelnelorPinger>();
            services.AddTransient<IFileOperationPresenter, FileOperationPresenter>();
            // Each consumer of the fast or slow timer gets its own timer object, not a shared one.
            services.AddTransient<ITimerFast, TimerFast>();
            services.AddTransient<ITimerSlow, TimerSlow>();
            services.AddTransient<ILocalEventFactory, LocalEventFactory>();
            services.AddTransient<IUserModule, UserModule>();
            services.AddTransient<IOfflineModule, OfflineModule>();
            services.AddTransient<IDocumentModule, DocumentModule>();
            services.AddTransient<IAvatarModule, AvatarModule>();
            services.AddTransient<IRecentsModule, RecentsModule>();
            // The API facades are transient, unlike the HTTP wrappers, the builder factories and
            // IApi further down, which are singletons shared by all facade instances.
            services.AddTransient<IVelnelorApiTokenFacade, VelnelorApiTokenFacade>();
            services.AddTransient<IVelnelorApiFacade, VelnelorApiFacade>();
            services.AddTransient<Velnelor.Desktop.Core.CommandProcessor.IServiceActivator, Velnelor.Desktop.Core.CommandProcessor.ServiceActivator>();
            
            // The HTTP wrapper factories, HttpWrapper and Api are singletons, so every transient
            // facade works through the same objects.
            services.AddSingleton<Client.Http.ISecureRestClientBuilderWrapperFactory, Client.Http.SecureRestClientBuilderWrapperFactory>();
            services.AddSingleton<Client.Http.IWebRequestBuilderWrapperFactory, Client.Http.WebRequestBuilderWrapperFactory>();
            services.AddSingleton<Client.Http.IHttpWrapper, Client.Http.HttpWrapper>();
            services.AddSingleton<Client.IApi, Client.Api>();
            services.AddTransient<IProcessWrapper, ProcessWrapper>();
            // The process, file system and command line wrappers are transient, so each consumer
            // gets a new wrapper.
            services.AddTransient<Common.Abstractions.Common.IProcessInfo, Common.Abstractions.Common.ProcessInfoProvider>();
            services.AddTransient<Common.Abstractions.Common.IFileSystemWrapper, Common.Abstractions.Common.FileSystemWrapper>();
            services.AddTransient<ICommandLineAdapter, CommandLineAdapter>();
            services.AddTransient<ICleanUpOnStart, Cleaner>();
            services.AddTransient<IStartupContentScanner, StartupContentScanner>();
            services.AddTransient<IUpdateManifestRetriever, UpdateManifestRetriever>();
            services.AddTransient<IUpdatePackageDownloader, UpdatePackageDownloader>();
            services.AddTransient<IStoreLocalManifest, LocalManifestStore>();
            services.AddTransient<IContentHashGenerator, ContentHashGenerator>();
            services.AddTransient<IAnalyticProvider, AnalyticProvider>();
            services.AddTransient<IAnalyticEventDecorator, AnalyticEventDecorator>();
            services.AddTransient<IUrlOpener, UrlOpener>();
            services.AddTransient<IUrlActionRunner, UrlActionRunner>();
            services.AddTransient<ILocalEventFilter, LocalEventFilter>();
            services.AddTransient<IUserDataCleaner, UserDataCleaner>();
            services.AddTransient<IOpenDocument, DocumentOpener>();
            services.AddTransient<IOfflineChecker, OfflineChecker>();
            services.AddTransient<IResumeAfterBackoff, ResumeAfterBackoff>();
            // ConfigurationWrapper, ConfigProvider and the common Configuration are transient, so
            // each consumer gets a new object on every resolve.
            services.AddTransient<Common.Abstractions.IConfigurationWrapper, Common.Abstractions.ConfigurationWrapper>();
            services.AddTransient<IEnvironmentProvider, EnvironmentProvider>();
            services.AddTransient<IConfigProvider, ConfigProvider>();
            services.AddTransient<ISettingsModule, SettingsModule>();
            services.AddTransient<IVelnelorPushNotificationProcessor, VelnelorPushNotificationProcessor>();
            services.AddTransient<ISleepJitteredDelay, SleepJitteredDelay>();
            services.AddTransient<IJitteredDelayGenerator, JitteredDelayGenerator>();
            services.AddTransient<IDebugProvider, DebugProvider>();
            services.AddTransient<IMetaDataViewModelReader, MetaDataViewModelReader>();
            services.AddTransient<Common.Configuration.ICommonConfiguration, Common.Configuration.Configuration>();
            
            // Performance Monitoring Services
            services.AddSingleton<Core.Performance.IPerformanceMonitor, Core.Performance.PerformanceMonitor>();
            services.AddSingleton<Core.Memory.IMemoryManager, Core.Memory.MemoryManager>();
            services.AddSingleton<Core.Health.IHealthMonitor, Core.Health.HealthMonitor>();
            // Starts the performance, memory and health monitors; ApplicationSession runs it.
            services.AddHostedService<MonitoringStartupService>();
            // One benchmark suite per provider.
            services.AddSingleton<Core.Benchmarking.IBenchmarkSuite, Core.Benchmarking.VelnelorBenchmarkSuite>();
            
            // Handler registrations come last. With several registrations of one service type,
            // GetRequiredService returns the last one, so a handler added here replaces an earlier
            // one for the same command.
            RegisterCommandHandlers(services);
        }

        /// <summary>
        /// Adds four IConfigurationProvider singletons. Resolving
        /// IEnumerable&lt;IConfigurationProvider&gt; yields them in registration order (JSON file,
        /// environment, registry, in-memory), while resolving a single IConfigurationProvider
        /// yields only the last, the in-memory one.
        /// </summary>
        private void RegisterConfigurationServices(ServiceCollection services)
        {
            // Register configuration providers
            // JSON configuration file
            services.AddSingleton<Velnelor.Desktop.Core.Configuration.IConfigurationProvider>(provider => 
            {
                // The factory runs on first resolve, so the logger comes from the provider's
                // logging setup and the path from the base directory at that moment.
                var logger = provider.GetRequiredService<ILogger<JsonFileConfigurationProvider>>();
                var basePath = AppDomain.CurrentDomain.BaseDirectory;
                // The same appsettings.json in the application base directory that
                // ConfigureServices reads. Here it is opened with watchForChanges true and
                // isReadOnly false.
                var jsonPath = System.IO.Path.Combine(basePath, "appsettings.json");
                return new JsonFileConfigurationProvider(logger, jsonPath, "JsonFile", 100, watchForChanges: true, isReadOnly: false);
            });
            
            // Environment variables
            services.AddSingleton<Velnelor.Desktop.Core.Configuration.IConfigurationProvider>(provider => 
            {
                var logger = provider.GetRequiredService<ILogger<EnvironmentConfigurationProvider>>();
                // Uses the same "VELNELOR_" prefix as AddEnvironmentVariables in
                // ConfigureServices. Passing "__" lets VELNELOR_Logging__Level read as a nested
                // key, if this provider handles the separator the way the Microsoft source does.
                return new EnvironmentConfigurationProvider(logger, "VELNELOR_", "__", "Environment", 200);
            });
            
            // Windows Registry
            services.AddSingleton<Velnelor.Desktop.Core.Configuration.IConfigurationProvider>(provider => 
            {
                var logger = provider.GetRequiredService<ILogger<RegistryConfigurationProvider>>();
                // The key sits under the current-user hive, so each Windows user account reads its
                // own values. The Microsoft.Win32 registry API exists only on Windows.
                var registryPath = @"SOFTWARE\Velnelor\Desktop";
                return new RegistryConfigurationProvider(logger, registryPath, Microsoft.Win32.RegistryHive.CurrentUser, "Registry", 300, watchForChanges: false);
            });
            
            // In-memory configuration
            services.AddSingleton<Velnelor.Desktop.Core.Configuration.IConfigurationProvider>(provider => 
            {
                var logger = provider.GetRequiredService<ILogger<InMemoryConfigurationProvider>>();
                // The second argument is passed as null, and this provider is created without
                // watching for changes.
                return new InMemoryConfigurationProvider(logger, null, "InMemory", 400, watchForChanges: false);
            });
            
            // Configuration management service
            services.AddSingleton<ModernConfigurationService>();
            // Forwards to the concrete singleton, so both the interface and
            // ModernConfigurationService resolve to one instance.
            services.AddSingleton<IModernConfigurationService>(provider => provider.GetRequiredService<ModernConfigurationService>());
            
            // Configuration validation
            services.AddSingleton<IConfigurationValidator, ConfigurationValidator>();
            // Validator and schema are singletons that any number of configuration services can
            // share.
            services.AddSingleton<ISchemaValidator, VelnelorConfigurationSchema>();
            
            // Configuration encryption
            services.AddSingleton<IConfigurationEncryptionService, ConfigurationEncryptionService>();
            
            // Environment-specific configuration
            services.AddSingleton<IEnvironmentConfigurationProvider>(provider => 
            {
                // The factory resolves both a typed logger and the whole factory, and passes the
                // base directory so that provider resolves its files from the same folder as the
                // JSON provider.
                var logger = provider.GetRequiredService<ILogger<EnvironmentSpecificConfigurationProvider>>();
                var loggerFactory = provider.GetRequiredService<ILoggerFactory>();
                var basePath = AppDomain.CurrentDomain.BaseDirectory;
                return new EnvironmentSpecificConfigurationProvider(logger, loggerFactory, basePath);
            });
            
            // Configuration management and hot reload
            services.AddSingleton<IConfigurationManagementService, ConfigurationManagementService>();
            // Management and hot reload services are singletons, so one instance of each serves
            // the whole process.
            services.AddSingleton<IConfigurationHotReloadService, ConfigurationHotReloadService>();
        }

        /// <summary>
        /// Maps each command type to one handler, all transient, so GetHandlerFor returns a new
        /// handler on every call. A command type left out here makes GetHandlerFor throw.
        /// </summary>
        private void RegisterCommandHandlers(ServiceCollection services)
        {
            // Core Login and Authentication
            services.AddTransient<ICommandHandler<DesktopMessageLogin>, DesktopMessageLoginCommandHandler>();

            // Document Operations
            services.AddTransient<ICommandHandler<OpenDocumentCommand>, OpenDocumentCommandHandler>();
            services.AddTransient<ICommandHandler<AddRecentItemCommand>, AddRecentItemCommandHandler>();
            services.AddTransient<ICommandHandler<GetEntryPointCommand>, GetEntryPointCommandHandler>();
            services.AddTransient<ICommandHandler<UploadVersionCommand>, UploadVersionCommandHandler>();
            services.AddTransient<ICommandHandler<MarketingFirstUseCommand>, MarketingFirstUseCommandHandler>();
            services.AddTransient<ICommandHandler<RefreshAllOfflineDocumentsCommand>, RefreshAllOfflineDocumentsCommandHandler>();
            services.AddTransient<ICommandHandler<DeleteUploadLinkCommand>, DeleteUploadLinkCommandHandler>();
            services.AddTransient<ICommandHandler<OfflineDocumentCommand>, OfflineDocumentCommandHandler>();
            services.AddTransient<ICommandHandler<OfflineItemAddedCommand>, OfflineItemAddedCommandHandler>();
            services.AddTransient<ICommandHandler<RefreshOfflineDocumentCommand>, RefreshOfflineDocumentCommandHandler>();
            services.AddTransient<ICommandHandler<GetUserAvatarCommand>, GetUserAvatarCommandHandler>();
            services.AddTransient<ICommandHandler<RefreshRecentListCommand>, RefreshRecentListCommandHandler>();
            services.AddTransient<ICommandHandler<UpdateRecentListCommand>, UpdateRecentListCommandHandler>();
            services.AddTransient<ICommandHandler<DocumentLockCommand>, DocumentLockCommandHandler>();
            services.AddTransient<ICommandHandler<DocumentUnLockCommand>, DocumentUnLockCommandHandler>();
            services.AddTransient<ICommandHandler<DocumentRemoveOfflineCommand>, DocumentRemoveOfflineCommandHandler>();
            services.AddTransient<ICommandHandler<DocumentAddOfflineCommand>, DocumentAddOfflineCommandHandler>();
            services.AddTransient<ICommandHandler<RestoreWindowCommand>, RestoreWindowCommandHandler>();
            services.AddTransient<ICommandHandler<RefreshRecentDocumentCommand>, RefreshRecentDocumentCommandHandler>();
            services.AddTransient<ICommandHandler<DocumentRemoveRecentCommand>, DocumentRemoveRecentCommandHandler>();
            services.AddTransient<ICommandHandler<ManifestDownloadCommand>, ManifestDownloadCommandHandler>();
            services.AddTransient<ICommandHandler<RefreshWebLinksCommand>, RefreshWebLinksCommandHandler>();
            services.AddTransient<ICommandHandler<RefreshWorkspacesCommand>, RefreshWorkspacesCommandHandler>();
            services.AddTransient<ICommandHandler<CreateDocumentCommand>, CreateDocumentCommandHandler>();
            services.AddTransient<ICommandHandler<RegisterDocumentViewedActivityCommand>, RegisterDocumentViewedActivityCommandHandler>();
            services.AddTransient<ICommandHandler<UploadNewVersionCommand>, UploadNewVersionCommandHandler>();
            services.AddTransient<ICommandHandler<ShowVelnelorBrowserCommand>, ShowVelnelorBrowserCommandHandler>();
            services.AddTransient<ICommandHandler<OpenDocumentFromWebCommand>, OpenDocumentFromWebCommandHandler>();
        }

        /// <summary>
        /// Also adds IModernMainWindow as a transient built by a factory: every resolve calls
        /// CreateModernMainWindowAsync(null) and waits on it with GetAwaiter().GetResult(), so each
        /// resolve creates a new window. A failed task rethrows its original exception, not an
        /// AggregateException.
        /// </summary>
        private void RegisterBrowserServices(ServiceCollection services)
        {
            // WebView2 Migration Services
            services.AddSingleton<IWebViewMigrationService, WebViewMigrationService>();
            
            // Application Startup Services
            services.AddSingleton<IApplicationStartupService, ApplicationStartupService>();
            
            // Modern Main Window - Browser service is available via IModernMainWindow
            services.AddTransient<IModernMainWindow>(provider => 
                provider.GetRequiredService<IWebViewMigrationService>().CreateModernMainWindowAsync(null).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Static and public, so any caller can tear down the shared container, including through
        /// the IDisposable of any instance. Running it again after teardown does nothing, because
        /// each step checks for null.
        /// </summary>
        public static void Dispose()
        {
            // Dispose messaging services first to ensure proper cleanup order
            try
            {
                // GetService returns null when there is no provider. If the command processor was
                // never resolved, this call creates it just so it can be disposed.
                _serviceProvider?.GetService<ICommandProcessor>()?.Dispose();
            }
            catch (Exception)
            {
                // Don't let a failure here prevent other disposals
            }

            (_serviceProvider as IDisposable)?.Dispose();
            // Clearing all three fields sends ResolveInstance and GetHandlerFor back to throwing,
            // lets Initialise build a new container, and makes Instance return a new object.
            _serviceProvider = null;
            _initialized = false;
            _instance = null;
        }

        /// <summary>
        /// Disposing any instance, for example through a using block, tears down the shared static
        /// container for every caller, not just this object.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Calls the static Dispose above; the explicit interface method does not call itself.
            Dispose();
        }
    }
}
