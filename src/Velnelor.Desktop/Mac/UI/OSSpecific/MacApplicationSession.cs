/*
 * Extends the shared application session with Mac start-up steps. After the base start runs, it
 * sets the system login item to match the stored show-UI-on-start-up option, runs osascript once,
 * and then starts update work on a background task. The update steps run in a fixed order inside
 * that task, and Start returns without waiting for them. The login-item updater comes from the
 * container when the object is built; the other collaborators come in through the constructor, and
 * most are passed on to the base class.
 */
using Foundation;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Housekeeping;
using Velnelor.Desktop.Core.IPC;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.EventSubscribers;
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.TimedComponents;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Mac.UI;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.MacUI;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

public class MacApplicationSession : ApplicationSession, IApplicationSession
{
    private readonly Velnelor.Desktop.MacUI.AppDelegate _appDelegate;
    private readonly IAutoUpdater _autoUpdater;
    private readonly IStoreOptions _optionsStore;
    private readonly IVersionProvider _versionProvider;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<MacApplicationSession>();
    /// <summary>
    /// Resolved during field initialisation, so the container must already hold an
    /// IAutoStartUpUpdater registration before this session is constructed.
    /// </summary>
    private readonly IAutoStartUpUpdater _autoStartUpUpdater = ModernDesktopContainer.ResolveInstance<IAutoStartUpUpdater>();

    public MacApplicationSession(ICommandProcessor commandProcessor, IMessageHub hub, ICredentialsManager credentialsManager, ICleanUpOnStart cleanupOnStart, ITimedComponentRunner timedComponents, INetworkMonitor networkMonitor, IApplicationEventSubscriber applicationEventSubscriber, IVelnelorApiPushFacade apiPushFacade, IUserSettingStore userSettingStore, IInterProcessMessenger interProcessMessenger, IUIPresenter uipresenter, IStoreOptions optionsStore, IAnalyticsEventSubscriber analyticsEventSubscriber, INotificationEventSubscriber notificationEventSubscriber, IDocumentEventSubscriber documentEventSubscriber, IStatusEventSubscriber statusEventSubscriber, IDeletedDocumentEventSubscriber deletedDocumentEventSubscriber, IAutoUpdater autoUpdater, IVersionProvider versionProvider, Velnelor.Desktop.MacUI.AppDelegate appDelegate, ISettingsModule settingsModule, ITerminator terminator) : base(commandProcessor, hub, credentialsManager, cleanupOnStart, timedComponents, networkMonitor, applicationEventSubscriber, apiPushFacade, userSettingStore, interProcessMessenger, uipresenter, optionsStore, analyticsEventSubscriber, notificationEventSubscriber, documentEventSubscriber, statusEventSubscriber, deletedDocumentEventSubscriber, autoUpdater, versionProvider,settingsModule,terminator)
    {
        _autoUpdater = autoUpdater;
        _appDelegate = appDelegate;
        _optionsStore = optionsStore;
        _versionProvider = versionProvider;
    }

    public override void Start()
    {
        // The base start runs first, so the login item and update work begin only after it
        // returns.
        base.Start();
        CreateStartupItem();
        PerformUpdate();
    }

    private void CreateStartupItem()
    {
        var process = new System.Diagnostics.Process();
        process.StartInfo.FileName = "osascript";
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.UseShellExecute = false;

        // The stored option works both ways: true adds the login item if it is missing, and false
        // removes an existing one.
        var showUiOnStartup = _optionsStore.OptionSettings.ShowUIOnStartUp;

        _autoStartUpUpdater.UpdateLoginItem(showUiOnStartup);
        // Starts osascript with no script or arguments and blocks until it exits.
        // Harmless where osascript is missing (off a Mac): the start-up goes on.
        try
        {
            process.Start();
            process.WaitForExit();
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            _log.LogWarning("osascript could not be started: {0}", e.Message);
        }

    }

    private void PerformUpdate()
    {
         // The task isn't awaited, so an exception thrown inside it never reaches Start. If
         // Version cannot parse the version string, the constructor throws and the download steps
         // after it do not run.
         Task.Run(() =>
        {
            _autoUpdater.PerformUpdateIfNeeded();
            _autoUpdater.DownloadUpgradeIfAvailable(new Version(_versionProvider.ApplicationFileVersion), true);
            _autoUpdater.DownloadMissingPackage();
        });
    }
}
