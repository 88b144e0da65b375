using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Communication.Proxy;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.Logging;
using Velnelor.Desktop.Win.UI.OSSpecific;
using Velnelor.Desktop.Win.UI.Theming;
using Velnelor.Desktop.Win.UI.Views;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI;

/// <summary>
///     Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    private ILogger<App>? _logger;
    private WindowsContainer? _container;
    /// <summary>
    /// Starts when App is constructed, before OnStartup runs.
    /// </summary>
    private readonly Stopwatch _startupStopwatch = Stopwatch.StartNew();

    /// <summary>
    /// Forms the mutex name, so instances only wait on each other if they share this value.
    /// </summary>
    private const string AppGuid = "7E733E26-0E87-429B-B58D-678D7C84DB61";
    private const string ApplicationName = "Velnelor.Desktop.Win.UI";
    internal const string StartupMutexName = $"Local\\{AppGuid}";

    protected override void OnStartup(StartupEventArgs e)
    {
        using var mutex = new Mutex(false, StartupMutexName);
        // Waits up to two minutes for another process in the same session that holds this mutex;
        // on timeout this instance shuts down without starting. The mutex is released when
        // OnStartup ends, so it only keeps startups from running at the same time. A process that
        // ended while holding it (a failed start, or Terminator.Restart, which holds it until its
        // process ends) leaves it abandoned, which also lets this start go on.
        try
        {
            if (!mutex.WaitOne(TimeSpan.FromMinutes(2), false))
            {
                Shutdown();

                return;
            }
        }
        catch (AbandonedMutexException)
        {
        }

        // Setup unhandled exception logging (dispatcher exceptions: the handler set in App.xaml)
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

        Thread.CurrentThread.SetApartmentState(ApartmentState.STA);

        try
        {
            // Initialize container and logging
            using (_logger?.BeginPerformanceScope("ContainerInitialization"))
            {
                // The container must be built before any ResolveInstance call. Until then _logger
                // is null, so nothing is logged before this point.
                _container = new WindowsContainer();
                _container.Initialise();

                // Now we can safely get the logger
                _logger = ModernDesktopContainer.ResolveInstance<ILogger<App>>();
                _logger.LogApplicationStarting(ApplicationName);

                // Configure .NET to use TLS 1.2 and TLS 1.3
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                _logger.LogDebug("Security protocols configured: TLS 1.2 and TLS 1.3");

                using (_logger.BeginPerformanceScope("ConfigurationSetup"))
                {
                    var configuration = ModernDesktopContainer.ResolveInstance<IConfiguration>();
                    configuration.SetClientIdOverrideIfPresentInRegistry(ApplicationTypes.Desktop,
                        new RegistryReader());
                    configuration.ProxyProvider = new ProxyProvider(new ProxyInfoProvider(configuration.TopLevelDomain));

                    // Set up local file protocol for embedded resource access in WebView2
                    UIFacade.LocalFileProtocol = "getfile";

                    _logger.LogDebug("Configuration and proxy settings initialized");

                    // Initialize theme service early
                    var themeService = ModernDesktopContainer.ResolveInstance<IThemeService>();
                    _logger.LogDebug("Theme service initialized with theme: {Theme}", themeService.CurrentTheme);

                    // Handle command-line arguments such as -ResetProxySetup
                    // If HandleCommandLine returns true, the handler initiated a shutdown
                    // and we must not proceed to start the normal application flow.
                    var commandLineHandler = ModernDesktopContainer.ResolveInstance<ICommandLineHandler>();
                    if (commandLineHandler.HandleCommandLine(e.Args))
                    {
                        _logger.LogInformation("Command line arguments processed, application shutting down");
                        Shutdown();
                        return;
                    }

                    // The main window is made here, on the UI thread, and handed to the IUIView
                    // facade before the session starts; the session shows it through UIPresenter.
                    var mainWindow = ModernDesktopContainer.ResolveInstance<MainWindow>();
                    ModernDesktopContainer.ResolveInstance<UIViewFacade>().SetMainWindow(mainWindow);
                    Activated += (_, _) => ModernDesktopContainer.ResolveInstance<IUIFacade>().ApplicationFocused();

                    // Initialize and start application session
                    using (_logger.BeginPerformanceScope("ApplicationSessionStart"))
                    {
                        var applicationSession = ModernDesktopContainer.ResolveInstance<IApplicationSession>();
                        // Runs only after configuration, proxy and theme setup, and only when the
                        // command line did not request shutdown.
                        applicationSession.Start();

                        // The elapsed time counts from when App was constructed, so it includes
                        // any wait on the mutex as well as the session start.
                        _startupStopwatch.Stop();
                        _logger.LogApplicationStarted(ApplicationName,
                            _startupStopwatch.Elapsed);
                    }
                }
            }
        }
        #pragma warning disable S1161
        // Catching general exceptions is acceptable here to prevent application startup failures
        // and ensure proper logging before exit
        catch (Exception exception)
        #pragma warning restore S1161
        {
            // A failure before the logger is resolved leaves _logger null, and then the process
            // exits with -1 without logging.
            _logger?.LogUnhandledException("OnStartup", exception);

            Environment.Exit(-1);
        }
        finally
        {
            mutex.ReleaseMutex();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        try
        {
            _logger?.LogApplicationStopping(ApplicationName);

            // Dispose is static: it disposes the one container of the process.
            ModernDesktopContainer.Dispose();

            _logger?.LogApplicationStopped(ApplicationName);
        }
        #pragma warning disable S1163, S112
        // Catching general exceptions during shutdown is acceptable to ensure
        // the application can exit cleanly even if cleanup fails
        catch (Exception exception)
        #pragma warning restore S1163, S112
        {
            _logger?.LogHandledException("OnExit", "Error during application shutdown", exception);
        }
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is not always an Exception, so a placeholder is logged instead.
        var exception = e.ExceptionObject as Exception;
        _logger?.LogUnhandledException("AppDomain.CurrentDomain.UnhandledException",
            exception ?? new Exception("Unknown exception object"));

        // Let the application crash after logging
        Environment.Exit(-1);
    }

    private void DispatcherUnhandledExceptionEventHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        _logger?.LogUnhandledException("Dispatcher.UnhandledException", e.Exception);

        // Don't mark as handled - let it crash
        e.Handled = false;
        Environment.Exit(-1);
    }
}
