using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Win.UI.ViewModels;

namespace Velnelor.Desktop.Win.UI.Views;

/// <summary>
/// Core's IUIView for the main window (WindowsContainer registers it; App hands it the window
/// before the session starts). Every call runs on the window's thread. Scripts and the switch
/// from loading.html to index.html wait until the web view has loaded its first page
/// (MainWindowViewModel.IsWebViewReady).
/// </summary>
public class UIViewFacade : IUIView
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<UIViewFacade>();
    private readonly List<string> _queuedScripts = [];
    private MainWindow? _window;
    private bool _finishLoadingRequested;

    public void SetMainWindow(MainWindow window)
    {
        _window = window;
        window.ViewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    public void ShowUI()
    {
        OnWindowThread(window =>
        {
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        });
    }

    public void ExecuteJavaScript(string script)
    {
        OnWindowThread(window =>
        {
            if (window.ViewModel.IsWebViewReady)
            {
                _ = window.ViewModel.ExecuteJavaScriptAsync(script);
            }
            else
            {
                _queuedScripts.Add(script);
            }
        });
    }

    /// <summary>
    /// Replaces loading.html with index.html.
    /// </summary>
    public void FinishLoading()
    {
        OnWindowThread(window =>
        {
            if (window.ViewModel.IsWebViewReady)
            {
                _ = window.ViewModel.NavigateToHomeAsync();
            }
            else
            {
                _finishLoadingRequested = true;
            }
        });
    }

    public void ReloadPage()
    {
        OnWindowThread(window => _ = window.ViewModel.ReloadPageAsync());
    }

    /// <summary>
    /// Runs before the application shuts down (Terminator), and at once on the UI thread, so that
    /// the window really closes instead of hiding.
    /// </summary>
    public void Shutdown()
    {
        if (_window == null)
        {
            return;
        }

        _window.Dispatcher.Invoke(() =>
        {
            _queuedScripts.Clear();
            _window.CloseForShutdown();
        });
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var viewModel = _window!.ViewModel;
        if (e.PropertyName != nameof(MainWindowViewModel.IsWebViewReady) || !viewModel.IsWebViewReady)
        {
            return;
        }

        if (_finishLoadingRequested)
        {
            _finishLoadingRequested = false;
            _ = viewModel.NavigateToHomeAsync();
        }

        foreach (var script in _queuedScripts)
        {
            _ = viewModel.ExecuteJavaScriptAsync(script);
        }
        _queuedScripts.Clear();
    }

    private void OnWindowThread(Action<MainWindow> action)
    {
        if (_window == null)
        {
            _log.LogWarning("The main window is not set yet; the call is dropped");
            return;
        }

        _window.Dispatcher.InvokeAsync(() => action(_window));
    }
}
