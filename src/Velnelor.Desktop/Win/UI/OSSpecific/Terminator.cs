using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Push;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Quits the program (push connection and command processor first, then the window and the WPF
/// application, on the UI thread) and restarts it by starting a new process before quitting.
/// </summary>
public class Terminator : ITerminator
{
    /// <summary>
    /// Held from Restart until this process ends, kept here so that it is not collected earlier.
    /// </summary>
    private static Mutex? _restartMutex;

    private readonly ICommandProcessor _commandProcessor;
    private readonly IVelnelorPushConnection _velnelorPushConnection;
    private readonly IUIView _uiView;

    public Terminator(ICommandProcessor commandProcessor, IVelnelorPushConnection velnelorPushConnection, IUIView uiView)
    {
        _commandProcessor = commandProcessor;
        _velnelorPushConnection = velnelorPushConnection;
        _uiView = uiView;
    }

    public void Terminate()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            _velnelorPushConnection.Dispose();
            _commandProcessor.Dispose();
            _uiView.Shutdown();
            Application.Current.Shutdown();
        });
    }

    public void Restart()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // The UI thread takes the start-up mutex and keeps it until this process has ended, so
            // the new process waits in App.OnStartup instead of finding this one still running and
            // handing over to it.
            _restartMutex = new Mutex(false, App.StartupMutexName);
            _restartMutex.WaitOne();
            Process.Start(new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false });
        });

        Terminate();
    }
}
