using System.Windows.Input;
using Velnelor.Desktop.Core.Browser;
using Velnelor.Desktop.Win.UI.Browser;
using Velnelor.Desktop.Win.UI.Configuration;
using Velnelor.Desktop.Win.UI.MVVM;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI.ViewModels;

/// <summary>
/// ViewModel for managing application configuration
/// </summary>
public class ConfigurationViewModel : ViewModelBase
{
    private readonly IWindowsConfiguration _configuration;
    private readonly IWebViewEngineFactory _engineFactory;

    /// <summary>
    /// Initializes a new instance of the ConfigurationViewModel class
    /// </summary>
    /// <param name="configuration">Windows configuration</param>
    /// <param name="engineFactory">WebView engine factory</param>
    /// <param name="logger">Logger instance</param>
    public ConfigurationViewModel(
        IWindowsConfiguration configuration,
        IWebViewEngineFactory engineFactory,
        ILogger<ConfigurationViewModel> logger) : base(logger)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _engineFactory = engineFactory ?? throw new ArgumentNullException(nameof(engineFactory));

        // Commands are created before the settings are loaded, because each property setter calls
        // MarkDirty, which raises CanExecuteChanged on the save command. If the order were
        // swapped, that command would not exist yet during loading.
        InitializeCommands();
        LoadConfiguration();
    }

    #region Properties

    /// <summary>
    /// Gets the available WebView engine types
    /// </summary>
    public IEnumerable<WebViewEngineType> AvailableEngines => Enum.GetValues<WebViewEngineType>();

    /// <summary>
    /// Gets the runtime available engines
    /// </summary>
    public WebViewEngineType[] RuntimeAvailableEngines => _engineFactory.GetAvailableEngines();

    /// <summary>
    /// Gets or sets the selected WebView engine
    /// </summary>
    public WebViewEngineType SelectedEngine
    {
        get => GetProperty<WebViewEngineType>();
        set
        {
            if (SetProperty(value))
            {
                MarkDirty();
                OnPropertyChanged(nameof(IsEngineAvailable));
                OnPropertyChanged(nameof(EngineStatusMessage));
            }
        }
    }

    /// <summary>
    /// Gets or sets whether to enable WebView2 on supported systems
    /// </summary>
    public bool EnableWebView2
    {
        get => GetProperty<bool>();
        set
        {
            if (SetProperty(value))
            {
                MarkDirty();
            }
        }
    }

    /// <summary>
    /// Gets or sets whether developer tools should be enabled
    /// </summary>
    public bool ShowDevTools
    {
        get => GetProperty<bool>();
        set
        {
            if (SetProperty(value))
            {
                MarkDirty();
            }
        }
    }

    /// <summary>
    /// Gets or sets the user data folder path
    /// </summary>
    public string? UserDataFolder
    {
        get => GetProperty<string?>();
        set
        {
            if (SetProperty(value))
            {
                MarkDirty();
            }
        }
    }

    /// <summary>
    /// Gets or sets whether the configuration has unsaved changes
    /// </summary>
    public bool IsDirty
    {
        get => GetProperty<bool>();
        private set => SetProperty(value);
    }

    /// <summary>
    /// Gets whether the selected engine is available on this system
    /// </summary>
    public bool IsEngineAvailable => _engineFactory.IsEngineAvailable(SelectedEngine);

    /// <summary>
    /// Gets the engine status message
    /// </summary>
    public string EngineStatusMessage
    {
        get
        {
            // Auto reports the first engine the factory returns, so the order of the factory's
            // list decides which engine this message names.
            if (SelectedEngine == WebViewEngineType.Auto)
            {
                var available = RuntimeAvailableEngines;
                return available.Length > 0
                    ? $"Auto-selection will use: {available.First()}"
                    : "No compatible WebView engines found";
            }

            return IsEngineAvailable ? "Available" : "Not Available";
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Command to save the configuration
    /// </summary>
    public ICommand SaveConfigurationCommand { get; private set; } = null!;

    /// <summary>
    /// Command to reset configuration to defaults
    /// </summary>
    public ICommand ResetConfigurationCommand { get; private set; } = null!;

    /// <summary>
    /// Command to test engine availability
    /// </summary>
    public ICommand TestEngineAvailabilityCommand { get; private set; } = null!;

    /// <summary>
    /// Command to browse for user data folder
    /// </summary>
    public ICommand BrowseUserDataFolderCommand { get; private set; } = null!;

    #endregion

    #region Private Methods

    private void InitializeCommands()
    {
        SaveConfigurationCommand = new RelayCommand(
            execute: SaveConfiguration,
            canExecute: () => IsDirty
        );

        ResetConfigurationCommand = new RelayCommand(
            execute: ResetConfiguration
        );

        TestEngineAvailabilityCommand = new AsyncRelayCommand(
            execute: TestEngineAvailabilityAsync
        );

        BrowseUserDataFolderCommand = new RelayCommand(
            execute: BrowseUserDataFolder
        );
    }

    private void LoadConfiguration()
    {
        try
        {
            // When no engine preference has been stored, this falls back to Auto, the same value a
            // reset produces.
            SelectedEngine = _configuration.PreferredWebViewEngine ?? WebViewEngineType.Auto;
            EnableWebView2 = _configuration.EnableWebView2;
            ShowDevTools = _configuration.ShowDevTools;
            UserDataFolder = _configuration.WebViewUserDataFolder;

            // Each setter above marks the model dirty as it is assigned. Clearing the flag only
            // after every field is set leaves a freshly loaded configuration with nothing to save.
            IsDirty = false;
            // The status text depends on SelectedEngine, and the SelectedEngine setter raises it
            // on change. It is raised once more here after loading.
            OnPropertyChanged(nameof(EngineStatusMessage));

            Logger.LogDebug("Configuration loaded successfully");
        }
        catch (Exception ex)
        {
            HandleException(ex, "load configuration");
        }
    }

    private void SaveConfiguration()
    {
        try
        {
            // Each value is copied straight onto the configuration object. Whether it is persisted
            // from there depends on that object's own setters.
            _configuration.PreferredWebViewEngine = SelectedEngine;
            _configuration.EnableWebView2 = EnableWebView2;
            _configuration.ShowDevTools = ShowDevTools;
            _configuration.WebViewUserDataFolder = UserDataFolder;

            // The dirty flag is cleared only after every assignment succeeds. If any one throws,
            // the flag stays set and Save stays enabled.
            IsDirty = false;
            Logger.LogInformation("Configuration saved successfully");

            // Refresh command states
            RefreshCommandStates();
        }
        catch (Exception ex)
        {
            HandleException(ex, "save configuration");
        }
    }

    private void ResetConfiguration()
    {
        try
        {
            // Resetting goes through the setters, so it marks the model dirty and needs an
            // explicit Save. The stored settings do not change until then.
            SelectedEngine = WebViewEngineType.Auto;
            EnableWebView2 = true;
            ShowDevTools = false;
            UserDataFolder = null;

            Logger.LogInformation("Configuration reset to defaults");
        }
        catch (Exception ex)
        {
            HandleException(ex, "reset configuration");
        }
    }

    private async Task TestEngineAvailabilityAsync()
    {
        try
        {
            SetLoading(true, "Testing engine availability...");

            // The factory's availability can change after this test, so the dependent properties
            // below are raised again whether the test passed or not.
            var results = await WebViewEngineFactoryTest.TestEnginesAsync(_engineFactory, Logger);

            var message = results.ToString();
            Logger.LogInformation("Engine availability test results: {Results}", message);

            OnPropertyChanged(nameof(RuntimeAvailableEngines));
            OnPropertyChanged(nameof(IsEngineAvailable));
            OnPropertyChanged(nameof(EngineStatusMessage));

            if (!results.AllTestsPassed)
            {
                SetError("Some engine availability tests failed. Check logs for details.");
            }
            else
            {
                ClearError();
            }
        }
        catch (Exception ex)
        {
            HandleException(ex, "test engine availability");
        }
        finally
        {
            SetLoading(false);
        }
    }

    private void BrowseUserDataFolder()
    {
        try
        {
            Logger.LogInformation("User data folder browser requested");
        }
        catch (Exception ex)
        {
            HandleException(ex, "browse user data folder");
        }
    }

    /// <summary>
    /// Every edited setting comes through here, so the Save command's CanExecute, which reads
    /// IsDirty, stays in step with the edits.
    /// </summary>
    private void MarkDirty()
    {
        IsDirty = true;
        RefreshCommandStates();
    }

    /// <summary>
    /// Only RelayCommand instances are refreshed. Any other ICommand type is skipped without error.
    /// </summary>
    private void RefreshCommandStates()
    {
        (SaveConfigurationCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }

    #endregion

    #region ViewModelBase Overrides

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // Refresh engine availability in background
        _ = Task.Run(() =>
        {
            try
            {
                OnPropertyChanged(nameof(RuntimeAvailableEngines));
                OnPropertyChanged(nameof(IsEngineAvailable));
                OnPropertyChanged(nameof(EngineStatusMessage));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error during configuration initialization");
            }
        });
    }

    #endregion
}
