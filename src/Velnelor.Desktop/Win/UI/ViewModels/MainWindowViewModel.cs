using System.Windows.Input;
using Velnelor.Desktop.Core;
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Win.UI.Configuration;
using Velnelor.Desktop.Win.UI.MVVM;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI.ViewModels;

/// <summary>
/// ViewModel for the main application window
/// </summary>
public class MainWindowViewModel : ViewModelBase
{
    private readonly IUIFacade _uiFacade;
    private readonly IWebViewEngineFactory _webViewEngineFactory;
    private readonly IFileOperationPresenter _fileOperationPresenter;
    private readonly IWindowsConfiguration _configuration;
    private const string DefaultWindowTitle = "Velnelor Desktop";

    /// <summary>
    /// Initializes a new instance of the MainWindowViewModel class
    /// </summary>
    /// <param name="uiFacade">UI facade for core operations</param>
    /// <param name="webViewEngineFactory">WebView engine factory</param>
    /// <param name="fileOperationPresenter">File operation presenter</param>
    /// <param name="configuration">Application configuration</param>
    /// <param name="logger">Logger instance</param>
    public MainWindowViewModel(
        IUIFacade uiFacade,
        IWebViewEngineFactory webViewEngineFactory,
        IFileOperationPresenter fileOperationPresenter,
        IWindowsConfiguration configuration,
        ILogger<MainWindowViewModel> logger) : base(logger)
    {
        _uiFacade = uiFacade ?? throw new ArgumentNullException(nameof(uiFacade));
        _webViewEngineFactory = webViewEngineFactory ?? throw new ArgumentNullException(nameof(webViewEngineFactory));
        _fileOperationPresenter = fileOperationPresenter ?? throw new ArgumentNullException(nameof(fileOperationPresenter));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

        InitializeCommands();
    }

    #region Properties

    /// <summary>
    /// Gets the current WebView engine instance
    /// </summary>
    public IWebViewEngine? WebViewEngine
    {
        get => GetProperty<IWebViewEngine?>();
        private set => SetProperty(value);
    }

    /// <summary>
    /// Gets whether the WebView is ready for use
    /// </summary>
    public bool IsWebViewReady
    {
        get => GetProperty<bool>();
        private set => SetProperty(value);
    }

    /// <summary>
    /// Gets the current window title
    /// </summary>
    public string WindowTitle
    {
        // If no title has been set, or it has been set to null, the default title is shown.
        get => GetProperty<string>() ?? DefaultWindowTitle;
        set => SetProperty(value);
    }

    /// <summary>
    /// Gets whether drag and drop is allowed
    /// </summary>
    public bool IsDragDropAllowed
    {
        // The property is read as a nullable bool, so drag and drop is allowed until something
        // sets it to false.
        get => GetProperty<bool?>() ?? true;
        set => SetProperty(value);
    }

    /// <summary>
    /// Gets the current engine name for display
    /// </summary>
    public string EngineName => WebViewEngine?.EngineName ?? "None";

    /// <summary>
    /// Gets the current engine version for display
    /// </summary>
    public string EngineVersion => WebViewEngine?.EngineVersion ?? "Unknown";

    #endregion

    #region Commands

    /// <summary>
    /// Command to initialize the WebView engine
    /// </summary>
    public ICommand InitializeWebViewCommand { get; private set; } = null!;

    /// <summary>
    /// Command to reload the current page
    /// </summary>
    public ICommand ReloadPageCommand { get; private set; } = null!;

    /// <summary>
    /// Command to navigate to home page
    /// </summary>
    public ICommand NavigateHomeCommand { get; private set; } = null!;

    /// <summary>
    /// Command to show developer tools
    /// </summary>
    public ICommand ShowDevToolsCommand { get; private set; } = null!;

    /// <summary>
    /// Command to handle window closing
    /// </summary>
    public ICommand WindowClosingCommand { get; private set; } = null!;

    /// <summary>
    /// Command to handle file drops
    /// </summary>
    public ICommand HandleFileDropCommand { get; private set; } = null!;

    #endregion

    #region Private Methods

    private void InitializeCommands()
    {
        InitializeWebViewCommand = new AsyncRelayCommand(
            execute: InitializeWebViewEngineAsync,
            canExecute: () => !IsLoading
        );

        ReloadPageCommand = new AsyncRelayCommand(
            execute: ReloadPageAsync,
            canExecute: () => IsWebViewReady && !IsLoading
        );

        NavigateHomeCommand = new AsyncRelayCommand(
            execute: NavigateToHomeAsync,
            canExecute: () => IsWebViewReady && !IsLoading
        );

        ShowDevToolsCommand = new RelayCommand(
            execute: ShowDevTools,
            canExecute: () => IsWebViewReady && _configuration.ShowDevTools
        );

        WindowClosingCommand = new RelayCommand(
            execute: HandleWindowClosing
        );

        // A null drop array disables the command. An empty array passes this check and is then
        // ignored by HandleFileDrop.
        HandleFileDropCommand = new RelayCommand<string[]?>(
            execute: HandleFileDrop,
            canExecute: files => IsDragDropAllowed && files is not null
        );
    }

    /// <summary>
    /// Initializes the WebView engine with configuration
    /// </summary>
    public async Task InitializeWebViewEngineAsync()
    {
        ThrowIfDisposed();

        try
        {
            SetLoading(true, "Initializing WebView engine...");
            ClearError();

            Logger.LogInformation("Initializing WebView engine with preferred type: {PreferredEngine}",
                _configuration.PreferredWebViewEngine);

            // Create WebView engine configuration
            var engineConfig = new WebViewEngineConfiguration
            {
                PreferredEngine = _configuration.PreferredWebViewEngine ?? WebViewEngineType.Auto,
                EnableFallback = false,
                DevToolsEnabled = _configuration.ShowDevTools,
                JavaScriptEnabled = true,
                WebSecurityEnabled = true,
                EnableAcceleratedCompositing = true,
                UserDataFolder = _configuration.WebViewUserDataFolder
            };

            // Load embedded resources
            _uiFacade.LoadEmbeddedResources();

            // Create and configure the WebView engine
            WebViewEngine = await _webViewEngineFactory.CreateEngineAsync(engineConfig);

            Logger.LogInformation("WebView engine initialized: {EngineName} v{EngineVersion}",
                EngineName, EngineVersion);

            // Set up event handlers
            SetupWebViewEventHandlers();

            // Register JavaScript bridge
            await RegisterJavaScriptBridgeAsync();

            // Navigate to initial page
            await WebViewEngine.NavigateToAsync("local://app/loading.html");

            // Commands are refreshed after this flag is set because their CanExecute depends on
            // IsWebViewReady.
            IsWebViewReady = true;
            RefreshCommandStates();

            Logger.LogInformation("WebView initialization completed successfully");
        }
        catch (Exception ex)
        {
            HandleException(ex, "initialize WebView engine");
        }
        finally
        {
            SetLoading(false);
        }
    }

    /// <summary>
    /// Sets up event handlers for the WebView engine
    /// </summary>
    private void SetupWebViewEventHandlers()
    {
        if (WebViewEngine == null) return;

        WebViewEngine.NavigationCompleted += OnNavigationCompleted;
        WebViewEngine.ConsoleMessage += OnConsoleMessage;
        WebViewEngine.ScriptException += OnScriptException;

        Logger.LogDebug("WebView event handlers configured");
    }

    /// <summary>
    /// Registers the JavaScript bridge for frontend communication
    /// </summary>
    private async Task RegisterJavaScriptBridgeAsync()
    {
        // Returns quietly when no engine has been created, so registering never throws for that
        // reason.
        if (WebViewEngine == null) return;

        try
        {
            await WebViewEngine.RegisterJavaScriptObjectAsync("uiFacade", _uiFacade.JavascriptAdapter);
            Logger.LogDebug("JavaScript bridge registered successfully");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to register JavaScript bridge");
        }
    }

    /// <summary>
    /// Reloads the current page
    /// </summary>
    public async Task ReloadPageAsync()
    {
        ThrowIfDisposed();

        if (WebViewEngine == null) return;

        try
        {
            SetLoading(true, "Reloading page...");
            await WebViewEngine.NavigateToAsync("local://app/index.html");
            Logger.LogDebug("Page reloaded");
        }
        catch (Exception ex)
        {
            HandleException(ex, "reload page");
        }
        finally
        {
            SetLoading(false);
        }
    }

    /// <summary>
    /// Navigates to the home page
    /// </summary>
    public async Task NavigateToHomeAsync()
    {
        ThrowIfDisposed();

        if (WebViewEngine == null) return;

        try
        {
            SetLoading(true, "Navigating to home...");
            await WebViewEngine.NavigateToAsync("local://app/index.html");
            Logger.LogDebug("Navigated to home page");
        }
        catch (Exception ex)
        {
            HandleException(ex, "navigate to home page");
        }
        finally
        {
            SetLoading(false);
        }
    }

    /// <summary>
    /// Executes JavaScript in the WebView
    /// </summary>
    /// <param name="script">JavaScript code to execute</param>
    public async Task ExecuteJavaScriptAsync(string script)
    {
        ThrowIfDisposed();

        // A null or empty script is skipped without logging anything.
        if (WebViewEngine == null || string.IsNullOrEmpty(script)) return;

        try
        {
            await WebViewEngine.ExecuteScriptAsync<string>(script);
            Logger.LogDebug("JavaScript executed successfully");
        }
        catch (Exception ex)
        {
            // Only the first 100 characters of the script are logged. For example, a 250-character
            // script is logged as characters 0 to 99. Failures are logged here and not passed on
            // as errors.
            Logger.LogError(ex, "Failed to execute JavaScript: {Script}", script[..Math.Min(100, script.Length)]);
        }
    }

    #endregion

    #region Event Handlers

    private void OnNavigationCompleted(object? sender, NavigationEventArgs e)
    {
        Logger.LogInformation("Navigation completed: {Url} (Success: {IsSuccessful})", e.Url, e.IsSuccessful);

        // Each navigation result replaces the shared error state, so a successful navigation
        // clears any earlier error, including a script error.
        if (!e.IsSuccessful)
        {
            SetError($"Navigation failed: {e.ErrorMessage}");
        }
        else
        {
            ClearError();
        }
    }

    private void OnConsoleMessage(object? sender, ConsoleMessageEventArgs e)
    {
        Logger.LogDebug("JavaScript Console: {Level} - {Message} ({Source}:{Line})",
            e.Level, e.Message, e.Source, e.Line);
    }

    private void OnScriptException(object? sender, ScriptExceptionEventArgs e)
    {
        var error = $"JavaScript error: {e.ErrorMessage}";
        Logger.LogError(e.Exception, "JavaScript execution error: {Message}", e.ErrorMessage);
        SetError(error);
    }

    #endregion

    #region Command Handlers

    private void ShowDevTools()
    {
        Logger.LogInformation("Developer tools requested");
    }

    private void HandleWindowClosing()
    {
        Logger.LogInformation("Window closing requested");
        try
        {
            // The engine reference is kept after disposal, so OnDisposing later calls Dispose on
            // the same instance again.
            WebViewEngine?.Dispose();
            IsWebViewReady = false;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error during window closing");
        }
    }

    private void HandleFileDrop(string[]? files)
    {
        // An empty drop is ignored before any logging or upload takes place.
        if (files is null || files.Length == 0) return;

        Logger.LogInformation("File drop detected: {FileCount} files", files.Length);

        try
        {
            _fileOperationPresenter.OnUploadFile(files);
        }
        catch (Exception ex)
        {
            HandleException(ex, "handle file drop");
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Only RelayCommand instances are refreshed, so commands of any other type are skipped here.
    /// </summary>
    private void RefreshCommandStates()
    {
        (InitializeWebViewCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ReloadPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (NavigateHomeCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (ShowDevToolsCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }

    #endregion

    #region ViewModelBase Overrides

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // Initialize WebView engine on startup. The engine's control belongs to the calling thread,
        // so this must be called on the UI thread (MainWindow's constructor does).
        _ = InitializeWebViewEngineAsync();
    }

    /// <inheritdoc />
    protected override void OnDisposing()
    {
        // Disposal errors are logged and not rethrown, so base.OnDisposing always runs.
        try
        {
            WebViewEngine?.Dispose();
            Logger.LogDebug("MainWindowViewModel disposed successfully");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error disposing MainWindowViewModel");
        }

        base.OnDisposing();
    }

    #endregion
}
