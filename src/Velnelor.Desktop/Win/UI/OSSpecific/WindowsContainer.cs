using Microsoft.Extensions.DependencyInjection;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Win.UI.Browser;
using Velnelor.Desktop.Win.UI.Configuration;
using Velnelor.Desktop.Win.UI.MVVM;
using Velnelor.Desktop.Win.UI.Theming;
using Velnelor.Desktop.Win.UI.ViewModels;
using Velnelor.Desktop.Win.UI.Views;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Core's container plus the Windows implementations of what Core's services need, and the
/// Windows program's own services, view models and windows. Building it shows nothing: windows
/// are made only when resolved (App makes the main window on the UI thread).
/// </summary>
public class WindowsContainer : ModernDesktopContainer
{
    protected override void ConfigureServices(ServiceCollection services)
    {
        base.ConfigureServices(services);

        // Windows implementations of Core's platform interfaces
        services.AddSingleton<IApplicationSession, ApplicationSession>();
        services.AddSingleton<UIViewFacade>();
        services.AddSingleton<IUIView>(provider => provider.GetRequiredService<UIViewFacade>());
        services.AddSingleton<INotificationView, NotificationView>();
        services.AddSingleton<IDialogFormFactory, DialogFormFactory>();
        services.AddSingleton<ITerminator, Terminator>();
        services.AddSingleton<IVersionProvider, VersionProvider>();
        services.AddTransient<IOpenLink, LinkOpener>();
        services.AddTransient<IOpenFile, FileOpener>();
        services.AddTransient<IFileSystemWatcher, FileSystemWatcher>();
        services.AddSingleton<IEncryptionManager, EncryptionManager>();
        services.AddSingleton<ICredentialsStore, CredentialsStore>();
        services.AddSingleton<IAutoUpdater, WindowsAutoUpdater>();
        services.AddSingleton<IWebViewEngineFactory, WebView2EngineFactory>();
        services.AddSingleton<ISchemeHandler, WebView2SchemeHandlerFactory>();
        services.AddSingleton<IRegistryReader, RegistryReader>();

        // The Windows program's own services
        services.AddSingleton<IThemeService, ThemeService>();
        services.AddSingleton<ICommandLineHandler, CommandLineHandler>();
        // Settings of the configuration window; they live as long as the process and are not saved.
        services.AddSingleton<IWindowsConfiguration, WindowsConfiguration>();
        services.AddSingleton<ViewModelLocator>();
        services.AddTransient<MainWindowViewModel>();
        services.AddTransient<ConfigurationViewModel>();
        services.AddTransient<MainWindow>();
        services.AddTransient<ConfigurationWindow>();
    }
}
