using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Win.UI.MVVM;

/// <summary>
/// Base class for all ViewModels implementing INotifyPropertyChanged and common MVVM functionality.
/// </summary>
public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Holds values written through SetProperty, keyed by the calling property's name.
    /// </summary>
    private readonly Dictionary<string, object> _propertyValues = new();
    private bool _isDisposed;

    /// <summary>
    /// Logger instance for this ViewModel.
    /// </summary>
    protected ILogger Logger { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
    /// </summary>
    /// <param name="logger">Logger instance. Required.</param>
    /// <exception cref="ArgumentNullException">Thrown when logger is null.</exception>
    protected ViewModelBase(ILogger logger)
    {
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    #region INotifyPropertyChanged Implementation

    /// <summary>
    /// Event raised when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event for the specified property name.
    /// </summary>
    /// <param name="propertyName">
    /// Name of the property that changed. If not specified, will be automatically
    /// populated with the name of the calling member.
    /// </param>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // WPF treats a null or empty name as a change to all properties.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Sets a property value and raises <see cref="PropertyChanged"/> if the value has changed.
    /// </summary>
    /// <typeparam name="T">Type of the property.</typeparam>
    /// <param name="value">New value for the property.</param>
    /// <param name="propertyName">Name of the property being set (auto-populated).</param>
    /// <returns>True if the value changed, false if it was already set to the specified value.</returns>
    protected bool SetProperty<T>(T value, [CallerMemberName] string? propertyName = null)
    {
        // This is null only when a caller passes null explicitly; nothing is stored and no notice
        // is raised.
        if (propertyName == null)
        {
            return false;
        }

        // Use a generic approach to store and retrieve property values
        var currentValue = GetProperty<T>(propertyName);
        // An unset property reads as default, so setting false or null first stores nothing and
        // raises no notice.
        if (EqualityComparer<T>.Default.Equals(currentValue, value))
        {
            return false;
        }

        _propertyValues[propertyName] = value!;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Gets a property value with the specified type.
    /// </summary>
    /// <typeparam name="T">Type of the property.</typeparam>
    /// <param name="propertyName">Name of the property to get (auto-populated).</param>
    /// <returns>The property value, or the default value for the type if not set.</returns>
    protected T? GetProperty<T>([CallerMemberName] string? propertyName = null)
    {
        if (propertyName == null)
        {
            return default;
        }

        // A missing key, a stored null, or a value stored under a different type all read as
        // default(T).
        if (_propertyValues.TryGetValue(propertyName, out var value) && value is T typedValue)
        {
            return typedValue;
        }

        return default;
    }

    /// <summary>
    /// Gets or sets whether the ViewModel is in a loading state.
    /// </summary>
    public bool IsLoading
    {
        get => GetProperty<bool>();
        protected set => SetProperty(value);
    }

    /// <summary>
    /// Gets or sets the loading message to display.
    /// </summary>
    public string LoadingMessage
    {
        // A stored null also shows "Loading...". The first explicit set of "Loading..." still
        // raises a notice, because the comparison is against the stored null.
        get => GetProperty<string>() ?? "Loading...";
        protected set => SetProperty(value);
    }

    /// <summary>
    /// Sets loading state with optional message.
    /// </summary>
    /// <param name="isLoading">Whether ViewModel is loading.</param>
    /// <param name="message">Loading message (optional).</param>
    protected void SetLoading(bool isLoading, string message = "Loading...")
    {
        // Each setter raises its own notice, so an IsLoading listener still reads the previous
        // LoadingMessage.
        IsLoading = isLoading;
        LoadingMessage = message;
    }

    /// <summary>
    /// Gets or sets whether the ViewModel has an error state.
    /// </summary>
    public bool HasError
    {
        get => GetProperty<bool>();
        protected set => SetProperty(value);
    }

    /// <summary>
    /// Gets or sets the error message to display.
    /// </summary>
    public string? ErrorMessage
    {
        get => GetProperty<string>();
        protected set => SetProperty(value);
    }

    /// <summary>
    /// Sets error state with message.
    /// </summary>
    /// <param name="errorMessage">Error message to display.</param>
    protected void SetError(string errorMessage)
    {
        // HasError is raised before ErrorMessage changes, and the error is logged on every call,
        // even when the message is unchanged.
        HasError = true;
        ErrorMessage = errorMessage;
        Logger.LogError("ViewModel error: {ErrorMessage}", errorMessage);
    }

    /// <summary>
    /// Clears error state.
    /// </summary>
    protected void ClearError()
    {
        HasError = false;
        ErrorMessage = null;
    }

    /// <summary>
    /// Handles exceptions that occur in ViewModel operations.
    /// </summary>
    /// <param name="ex">Exception that occurred.</param>
    /// <param name="operation">Name of the operation that failed.</param>
    protected void HandleException(Exception ex, string operation)
    {
        // Logging happens twice: once in SetError with the message text, and once here with the
        // exception.
        var errorMessage = $"Failed to {operation}: {ex.Message}";
        SetError(errorMessage);
        Logger.LogError(ex, "Exception in ViewModel operation: {Operation}", operation);
    }

    #endregion

    #region Lifecycle Methods

    /// <summary>
    /// Called when the ViewModel is initialized.
    /// Override this to perform initialization logic.
    /// </summary>
    public virtual void Initialize()
    {
        Logger.LogDebug("Initializing ViewModel: {ViewModelType}", GetType().Name);
    }

    /// <summary>
    /// Called when the associated View is loaded.
    /// Override this to perform logic when view is loaded (e.g., start loading data).
    /// </summary>
    public virtual void OnViewLoaded()
    {
        Logger.LogDebug("View loaded for ViewModel: {ViewModelType}", GetType().Name);
    }

    /// <summary>
    /// Called when the associated View is unloaded.
    /// Override this to perform cleanup logic when view is unloaded.
    /// </summary>
    public virtual void OnViewUnloaded()
    {
        Logger.LogDebug("View unloaded for ViewModel: {ViewModelType}", GetType().Name);
    }

    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// Performs cleanup and releases resources.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The cleared values then read as defaults without raising notices. Overrides that
            // skip the base call keep them.
            OnDisposing();
            // The flag is set only after OnDisposing returns, so if cleanup throws, the error is
            // logged and swallowed, the instance is not marked disposed, ThrowIfDisposed still
            // passes, and a later Dispose runs OnDisposing again.
            _isDisposed = true;
            Logger.LogDebug("Disposed ViewModel: {ViewModelType}", GetType().Name);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error disposing ViewModel: {ViewModelType}", GetType().Name);
        }
    }

    /// <summary>
    /// Override this method to perform custom cleanup logic.
    /// </summary>
    protected virtual void OnDisposing()
    {
        // Clear the stored property values
        _propertyValues.Clear();
    }

    /// <summary>
    /// Checks if the ViewModel has been disposed and throws an exception if so.
    /// </summary>
    /// <exception cref="ObjectDisposedException">Thrown if ViewModel has been disposed.</exception>
    protected void ThrowIfDisposed()
    {
        // This class never calls this itself, so SetProperty and the lifecycle methods keep
        // working after Dispose unless derived members check.
        if (_isDisposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }
    }

    #endregion
}
