using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI.MVVM
{
    /// <summary>
    /// Central locator for resolving ViewModels from the dependency injection container
    /// </summary>
    public class ViewModelLocator
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<ViewModelLocator> _logger;

        public ViewModelLocator(IServiceProvider serviceProvider, ILogger<ViewModelLocator> logger)
        {
            // The container is stored and used for every later resolution, so it must outlive this
            // locator.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Get a ViewModel instance from DI container
        /// </summary>
        /// <typeparam name="TViewModel">The ViewModel type</typeparam>
        /// <returns>ViewModel instance</returns>
        public TViewModel GetViewModel<TViewModel>() where TViewModel : ViewModelBase
        {
            try
            {
                var viewModel = _serviceProvider.GetRequiredService<TViewModel>();
                _logger.LogDebug("Resolved ViewModel: {ViewModelType}", typeof(TViewModel).Name);
                return viewModel;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to resolve ViewModel: {ViewModelType}", typeof(TViewModel).Name);
                throw;
            }
        }

        /// <summary>
        /// Try to get a ViewModel instance from DI container without throwing exceptions
        /// </summary>
        /// <typeparam name="TViewModel">The ViewModel type</typeparam>
        /// <returns>ViewModel instance or null if not found</returns>
        public TViewModel? TryGetViewModel<TViewModel>() where TViewModel : ViewModelBase
        {
            try
            {
                var viewModel = _serviceProvider.GetService<TViewModel>();
                if (viewModel != null)
                {
                    _logger.LogDebug("Resolved ViewModel: {ViewModelType}", typeof(TViewModel).Name);
                }
                else
                {
                    _logger.LogWarning("Could not resolve ViewModel: {ViewModelType}", typeof(TViewModel).Name);
                }
                return viewModel;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error resolving ViewModel: {ViewModelType}", typeof(TViewModel).Name);
                return null;
            }
        }

        /// <summary>
        /// Get a ViewModel by type name - useful for XAML binding scenarios
        /// </summary>
        /// <param name="viewModelType">The ViewModel type</param>
        /// <returns>ViewModel instance</returns>
        public ViewModelBase GetViewModel(Type viewModelType)
        {
            // The base-type check runs before resolution, so a wrong type fails with
            // ArgumentException rather than a cast error after a service was built.
            if (!typeof(ViewModelBase).IsAssignableFrom(viewModelType))
            {
                throw new ArgumentException($"Type {viewModelType.Name} must inherit from ViewModelBase", nameof(viewModelType));
            }

            try
            {
                var viewModel = (ViewModelBase)_serviceProvider.GetRequiredService(viewModelType);
                _logger.LogDebug("Resolved ViewModel: {ViewModelType}", viewModelType.Name);
                return viewModel;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to resolve ViewModel: {ViewModelType}", viewModelType.Name);
                throw;
            }
        }

        /// <summary>
        /// Create a scope for scoped dependency injection scenarios
        /// </summary>
        /// <returns>Service scope</returns>
        public IServiceScope CreateScope()
        {
            return _serviceProvider.CreateScope();
        }
    }

    /// <summary>
    /// Static helper for ViewModel resolution in XAML binding scenarios
    /// </summary>
    public static class StaticViewModelLocator
    {
        private static ViewModelLocator? _instance;

        /// <summary>
        /// Calling this again replaces the held locator; resolutions that happen later use the new
        /// one.
        /// </summary>
        public static void Initialize(ViewModelLocator locator)
        {
            _instance = locator ?? throw new ArgumentNullException(nameof(locator));
        }

        public static ViewModelLocator Instance
        {
            get
            {
                // Any access before Initialize fails fast here, including from XAML evaluated at
                // design time or startup.
                if (_instance == null)
                    throw new InvalidOperationException("ViewModelLocator has not been initialized. Call Initialize() during application startup.");
                return _instance;
            }
        }

        public static TViewModel GetViewModel<TViewModel>() where TViewModel : ViewModelBase
        {
            return Instance.GetViewModel<TViewModel>();
        }
    }
}
