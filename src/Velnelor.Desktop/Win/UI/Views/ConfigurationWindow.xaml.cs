namespace Velnelor.Desktop.Win.UI.Views;

using System.Windows;
using System;

using Microsoft.Extensions.Logging;

using Velnelor.Desktop.Win.UI.MVVM;
using Velnelor.Desktop.Win.UI.ViewModels;

/// <summary>
/// Configuration window for application settings
/// </summary>
public partial class ConfigurationWindow : Window
{
    private readonly ILogger<ConfigurationWindow> _logger;
    private readonly ViewModelLocator _viewModelLocator;
    /// <summary>
    /// Assigned in the constructor via InitializeViewModel; if that throws, the window is never
    /// constructed, so it is only null during construction.
    /// </summary>
    private ConfigurationViewModel _viewModel = null!;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationWindow"/> class.
    /// </summary>
    /// <param name="logger">The logger service.</param>
    /// <param name="viewModelLocator">The ViewModel locator service.</param>
    public ConfigurationWindow(
        ILogger<ConfigurationWindow> logger,
        ViewModelLocator viewModelLocator)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));

        // Must run before InitializeViewModel so the XAML tree exists when DataContext is set.
        InitializeComponent();
        InitializeViewModel();

    }
    /// <summary>
    /// Initializes the ViewModel and sets up data binding
    /// </summary>
    private void InitializeViewModel()
    {
        try
        {
            _logger.LogDebug("Initializing Configuration ViewModel");

            // Get ViewModel from locator
            _viewModel = _viewModelLocator.GetViewModel<ConfigurationViewModel>();
            // DataContext is set before Initialize so bindings see the view model as soon as
            // Initialize updates it.
            DataContext = _viewModel;

            // Initialize ViewModel
            _viewModel.Initialize();

            _logger.LogInformation("Configuration ViewModel initialized successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to initialize Configuration ViewModel");
            // Rethrown after logging so construction fails instead of showing a window with no
            // working view model.
            throw;
        }
    }

    /// <summary>
    /// Handles window closing cleanup
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        try
        {
            // Disposal errors are logged, not thrown, so base.OnClosed still runs.
            _viewModel?.Dispose();
            _logger.LogDebug("Configuration window disposed");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disposing Configuration window");
        }

        // Called after cleanup so the base Closed handling sees the view model already released.
        base.OnClosed(e);
    }
}
