using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.UI.Presenters;
using Velnelor.Desktop.Win.UI.ViewModels;

namespace Velnelor.Desktop.Win.UI.Views;

/// <summary>
/// The main window, bound to MainWindowViewModel, whose engine control shows the web UI. App makes
/// it on the UI thread and hands it to UIViewFacade (the IUIView) before the session starts.
/// Closing only hides it to the tray; it really closes when the application ends.
/// </summary>
public partial class MainWindow : Window
{
    private readonly FileDropTarget _dropTarget;
    private bool _closeAllowed;

    public MainWindow(MainWindowViewModel viewModel, IFileOperationPresenter fileOperationPresenter, IMessageHub hub)
    {
        ViewModel = viewModel;
        _dropTarget = new FileDropTarget(fileOperationPresenter, hub, viewModel.HandleFileDropCommand);
        InitializeComponent();
        DataContext = viewModel;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        // Starts the web view from this, the UI, thread. The control finishes setting up once the
        // window is first shown, and the first page then loads.
        viewModel.Initialize();
    }

    public MainWindowViewModel ViewModel { get; }

    /// <summary>
    /// Used by UIViewFacade.Shutdown as the application ends.
    /// </summary>
    public void CloseForShutdown()
    {
        _closeAllowed = true;
        Close();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (!_closeAllowed)
        {
            e.Cancel = true;
            Hide();
        }
        else
        {
            ViewModel.WindowClosingCommand.Execute(null);
        }

        base.OnClosing(e);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Once the first page has loaded, the web view's windows exist and can take the drop
        // target.
        if (e.PropertyName == nameof(MainWindowViewModel.IsWebViewReady) && ViewModel.IsWebViewReady)
        {
            _dropTarget.RegisterOn(((HwndHost)ViewModel.WebViewEngine!.WebViewControl).Handle);
        }
    }
}
