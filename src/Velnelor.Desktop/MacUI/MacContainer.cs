/*
 * Adds the Mac implementations of the platform services to the shared ModernDesktopContainer
 * registrations. The app delegate and the UIViewFacade are registered as ready-made instances.
 * Every other service is a singleton type, built when it is first resolved. Because these
 * registrations come after base.ConfigureServices, the Mac type is the one resolved wherever the
 * base also registers the same interface, since the last registration wins.
 */
using AppKit;
using Microsoft.Extensions.DependencyInjection;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Mac.UI;
using Velnelor.Desktop.Mac.UI.OSSpecific;

namespace Velnelor.Desktop.MacUI;

/// <summary>
/// The shared container plus the Mac implementations. The AppDelegate and the window's
/// UIViewFacade are registered as instances; the window controller is made after Initialise (its
/// constructor resolves from the container), so SetWindowsController hands it to the facade.
/// </summary>
public class MacContainer : ModernDesktopContainer
{
    private readonly AppDelegate _appDelegate;
    private readonly UIViewFacade _uiViewFacade;
    private uiWindowController _windowController;

    public MacContainer(AppDelegate appDelegate)
    {
        _appDelegate = appDelegate;
        // The facade is built before any window exists so that it can be registered as an
        // instance. The window controller reaches it later.
        _uiViewFacade = new UIViewFacade(appDelegate);
    }

    protected override void ConfigureServices(ServiceCollection services)
    {
        base.ConfigureServices(services);

        // The delegate is registered under its own type and as NSApplicationDelegate, and both
        // resolve to this same object.
        services.AddSingleton(_appDelegate);
        services.AddSingleton<NSApplicationDelegate>(_appDelegate);
        services.AddSingleton<IUIView>(_uiViewFacade);
        services.AddSingleton<IApplicationSession, MacApplicationSession>();
        services.AddSingleton<ITerminator, Terminator>();
        services.AddSingleton<IAutoStartUpUpdater, AutoStartUpUpdater>();
        services.AddSingleton<IVersionProvider, VersionProvider>();
        services.AddSingleton<IFileSystemWatcher, Velnelor.Desktop.Mac.UI.FileSystemWatcher>();
        services.AddSingleton<IAboutView, AboutViewFacade>();
        services.AddSingleton<INotificationView, NotificationView>();
        services.AddSingleton<IOpenFile, FileOpener>();
        services.AddSingleton<IOpenLink, LinkOpener>();
        services.AddSingleton<IUrlActionRunner, MacUrlActionRunner>();
        services.AddSingleton<ICredentialsStore, KeychainCredentialsStore>();
        services.AddSingleton<IDialogFormFactory, DialogFormFactory>();
        services.AddSingleton<IAutoUpdater, MacAutoUpdater>();
    }

    public void SetWindowsController(uiWindowController windowController)
    {
        _uiViewFacade.SetWindowController(windowController);
    }

    /// <summary>
    /// Only stores the controller here; unlike SetWindowsController, it does not pass it to the
    /// facade.
    /// </summary>
    public void RegisterWindowController(uiWindowController windowController)
    {
        _windowController = windowController;
    }
}
