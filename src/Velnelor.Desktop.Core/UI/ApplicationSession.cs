using Microsoft.Extensions.Hosting;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.EventSubscribers;
using Velnelor.Desktop.Core.Housekeeping;
using Velnelor.Desktop.Core.IPC;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.Settings;
using Velnelor.Desktop.Core.TimedComponents;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Velnelor.Desktop.Core.UI
{
    /// <summary>
    /// Application start coordinator that is responsible for the starting and stopping of the application functionality.
    /// </summary>
    public class ApplicationSession : IApplicationSession
    {
        private readonly IAutoUpdater _autoUpdater;
        private readonly IVelnelorApiPushFacade _apiPushConnectionFacade;
        private readonly ICleanUpOnStart _cleanupOnStart;
        private readonly ICommandProcessor _commandProcessor;
        private readonly ICredentialsManager _credentialsManager;
        private readonly IApplicationEventSubscriber _applicationEventSubscriber;
        private readonly IMessageHub _hub;
        private readonly IInterProcessMessenger _interProcessMessenger;
        private readonly ILogger _log;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IStoreOptions _optionsStore;
        private readonly ITimedComponentRunner _timedComponents;
        private readonly IUIPresenter _uipresenter;
        private readonly IUserSettingStore _userSettingStore;
        private readonly IVersionProvider _versionProvider;
        private readonly ISettingsModule _settingsModule;
        private readonly ITerminator _terminator;

        private static IAnalyticsEventSubscriber _analyticEventSubscriber;
        private static INotificationEventSubscriber _notificationEventSubscriber;
        private static IDocumentEventSubscriber _documentEventSubscriber;
        private static IStatusEventSubscriber _statusEventSubscriberManager;
        private static IDeletedDocumentEventSubscriber _deletedDocumentEventSubscriber;


        public ApplicationSession(ICommandProcessor commandProcessor,
            IMessageHub hub,
            ICredentialsManager credentialsManager,
            ICleanUpOnStart cleanupOnStart,
            ITimedComponentRunner timedComponents,
            INetworkMonitor networkMonitor,
            IApplicationEventSubscriber applicationEventSubscriber,
            IVelnelorApiPushFacade apiPushFacade,
            IUserSettingStore userSettingStore,
            IInterProcessMessenger interProcessMessenger,
            IUIPresenter uipresenter,
            IStoreOptions optionsStore,
            IAnalyticsEventSubscriber analyticEventSubscriber,
            INotificationEventSubscriber notificationEventSubscriber,
            IDocumentEventSubscriber documentEventSubscriber,
            IStatusEventSubscriber statusEventSubscriber,
            IDeletedDocumentEventSubscriber deletedDocumentEventSubscriber,
            IAutoUpdater autoUpdater,
            IVersionProvider versionProvider,
            ISettingsModule settingsModule,
            ITerminator terminator)
        {
            _versionProvider = versionProvider;
            _settingsModule = settingsModule;
            _terminator = terminator;
            _commandProcessor = commandProcessor;
            _hub = hub;
            _credentialsManager = credentialsManager;
            _cleanupOnStart = cleanupOnStart;
            _timedComponents = timedComponents;
            _networkMonitor = networkMonitor;
            _applicationEventSubscriber = applicationEventSubscriber;
            _userSettingStore = userSettingStore;
            _interProcessMessenger = interProcessMessenger;
            _uipresenter = uipresenter;
            _optionsStore = optionsStore;
            _apiPushConnectionFacade = apiPushFacade;
            _log = VelnelorDesktopLogger.GetALog<ApplicationSession>();
            _analyticEventSubscriber = analyticEventSubscriber;
            _notificationEventSubscriber = notificationEventSubscriber;
            _documentEventSubscriber = documentEventSubscriber;
            _statusEventSubscriberManager = statusEventSubscriber;
            _deletedDocumentEventSubscriber = deletedDocumentEventSubscriber;
            _autoUpdater = autoUpdater;

            _hub.Subscribe<ApplicationExitingEvent>((e) =>
            {
                this.Stop();
            });
        }

       
        /// <summary>
        /// Starts the application. Responsibilities:
        /// - start command processing queues
        /// - create a manifest
        /// </summary>
        public virtual void Start()
        {
            _log.LogApplicationVersion(_versionProvider);

#if !DEBUG
            Task.Run(() => _autoUpdater.PerformUpdateIfNeeded());
#endif

            Task.Run(() => _cleanupOnStart.PerformStartupCleanup());
            // The program has no host, so the session starts and stops the hosted services.
            foreach (var service in ModernDesktopContainer.ResolveInstance<IEnumerable<IHostedService>>())
                Task.Run(() => service.StartAsync(CancellationToken.None));

            ShowMainView();
            _commandProcessor.StartCommandQueues();
            _applicationEventSubscriber.SubscribeToEvents();
            _interProcessMessenger.Listen();

            try
            {
                var isStoredCredentials = _credentialsManager.GetStoredCredentials() != null;

                var applicationState = isStoredCredentials ? ApplicationState.LoggedIn : ApplicationState.NotLoggedIn;

                _commandProcessor.Send(new ManifestDownloadCommand());
                _commandProcessor.Send(new RefreshWebLinksCommand());

                _timedComponents.Start();

                _hub.Publish(new ApplicationStartedEvent(this, applicationState));

                HandleUserSignIn(isStoredCredentials);
            }
            catch (VelnelorExceptionBase apiException)
            {
                _log.LogException(apiException, logAsInfo: false);
            }

            _log.LogDebug("Publishing ApplicationReadyEvent");
            _hub.Publish(new ApplicationReadyEvent(this));
            _log.LogDebug("ApplicationReadyEvent published");
        }

      
        /// <summary>
        /// Stops the application. Responsibilities:
        /// - Disposes of the command processor
        /// - Disposes of the API push facade
        /// </summary>
        public virtual void Stop()
        {
            try
            {
                _log.LogDebug("Stopping CmdProc");
                _settingsModule.UpdateLastVersionSeen();
                _apiPushConnectionFacade.Disconnect();
                _timedComponents.Dispose();
                _commandProcessor.Dispose();
                _interProcessMessenger.Dispose();
                foreach (var service in ModernDesktopContainer.ResolveInstance<IEnumerable<IHostedService>>())
                    service.StopAsync(CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "{Message}", ex.Message);
            }
            finally
            {
                _terminator.Terminate();
            }
        }

        private void HandleUserSignIn(bool userSignedIn)
        {
            if (userSignedIn && _networkMonitor.IsNetworkAvailable)
            {
                _commandProcessor.SendEntryCommand(false, false);
                _userSettingStore.SetHasSeenLoginScreen();
            }
        }

        private void ShowMainView()
        {
            _log.LogDebug($"AutoStart: {CommandLineSettings.AutoStart}");
            if (CommandLineSettings.AutoStart)
            {

                if (_optionsStore.OptionSettings.ShowUIOnStartUp)
                {
                    _uipresenter.Show();

                    _optionsStore.OptionSettings.StartupCount++;

                    if (_optionsStore.OptionSettings.StartupCount == 2)
                    {
                        new Task(() =>
                        {
                            System.Threading.Thread.Sleep(TimingSettings.ModalDialogWaitTimeMs);
                            _hub.Publish(new UIShowOnStartupMessageEvent());
                        }).Start();
                    }
                }

                return;
            }

            _uipresenter.Show();
        }
    }
}
