/*
 * Relays UI requests from the core to the macOS window controller. ExecuteJavaScript can be called
 * from any thread and only queues the script. The first ShowUI brings the window forward on the
 * main thread and also starts one long-running task that passes the queued scripts to the
 * controller one at a time. SetWindowController has to come before ShowUI and FinishLoading, and
 * Shutdown, also reached through Dispose, cancels the consumer, then completes and drops the
 * queue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Foundation;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Mac.UI;
using Velnelor.Desktop.Common;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.MacUI;

public class UIViewFacade : IUIView, IDisposable
{
    private AppDelegate _appDelegate;
    private ILogger _log = VelnelorDesktopLogger.GetALog<UIViewFacade>();
    private uiWindowController _uiWindowController;
    /// <summary>
    /// Holds at most 1000 pending scripts: once full, Add blocks the caller until the consumer
    /// takes one, and nothing consumes before the first ShowUI, so scripts wait until then.
    /// </summary>
    private BlockingCollection<string> _scripts = new(1000);
    private System.Threading.CancellationTokenSource _taskCancelSource;
    private System.Threading.CancellationToken _cancellationToken;

    public UIViewFacade(AppDelegate appDelegate)
    {
        _appDelegate = appDelegate;
    }

    public void SetWindowController(uiWindowController uiWindowController)
    {
        _uiWindowController = uiWindowController;
    }

    public void ExecuteJavaScript(string script)
    {
        _log.TraceFormat("Queuing: {0}", script);
        // Only enqueues; the script runs later on the consumer task, in the order added.
        _scripts.Add(script, _cancellationToken);
    }

    public void ShowUI()
    {
        _log.LogDebug("ShowUI Called");
        
        if (_uiWindowController == null)
        {
            _log.LogError("ShowUI failed: _uiWindowController is null");
            return;
        }
        
        // AppKit objects must be used on the main thread, so all window work happens inside this
        // block.
        _appDelegate.InvokeOnMainThread(() =>
        {
            try
            {
                _log.LogDebug("ShowUI executing on main thread");
                
                // Restore to regular app so it shows in dock when window opens
                AppKit.NSApplication.SharedApplication.ActivationPolicy = AppKit.NSApplicationActivationPolicy.Regular;
                
                var window = _uiWindowController.Window;
                if (window == null)
                {
                    _log.LogError("ShowUI failed: Window is null");
                    return;
                }
                _log.LogDebug("Window exists, title: {0}", window.Title);
                
                window.MakeKeyAndOrderFront(_appDelegate);
                // MakeKeyAndOrderFront gives the window focus; OrderFrontRegardless brings it to
                // the front even when the app is not active.
                window.OrderFrontRegardless();
                _log.LogDebug("Window shown successfully");
            }
            catch (Exception ex)
            {
                _log.LogError("ShowUI error: {0}", ex);
            }
        });
        // Runs on the first ShowUI call only, so a single consumer task serves the queue.
        if (_taskCancelSource == null)
        {
            BeginExecutionThread();
        }
    }

    public void Shutdown()
    {
        if (_taskCancelSource != null)
        {
            _taskCancelSource.Cancel();
            if (_scripts != null)
            {
                // Completing the queue ends the consumer's enumeration once it is empty, and
                // clearing the reference makes a second Shutdown skip this block.
                _scripts.CompleteAdding();
                _scripts.Dispose();
                _scripts = null;
            }
        }
    }

    public void ReloadPage()
    {
            
    }

    public void FinishLoading()
    {
        // Requires SetWindowController to have been called first.
        _uiWindowController.LoadMainPage();
    }

    private void BeginExecutionThread()
    {
        _log.LogDebug("Starting javascript execution thread");
        _cancellationToken = new System.Threading.CancellationToken();
        _taskCancelSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken);
        // LongRunning asks for a dedicated thread, since the consumer blocks while it waits for
        // scripts for the facade's whole lifetime.
        var task = Task.Factory.StartNew(ExecuteScripts, _cancellationToken, TaskCreationOptions.LongRunning,
            TaskScheduler.Current);
    }

    private void ExecuteScripts()
    {
        // Blocks until a script arrives and yields each one once, in queue order.
        foreach (var script in _scripts.GetConsumingEnumerable(_cancellationToken))
        {
            // After Shutdown cancels the linked source, scripts still taken from the queue are
            // skipped instead of run.
            if (!_cancellationToken.IsCancellationRequested && !_taskCancelSource.IsCancellationRequested)
            {
                try
                {
                    _log.TraceFormat("EXECUTING: {0}", script);
                    // A failing script is logged, and the loop moves on to the next one.
                    _uiWindowController.ExecuteJavaScript(script);
                }
                catch (Exception e)
                {
                    _log.LogError(e, "{Message}", e.Message);
                }
            }
        }
    }

    public void Dispose()
    {
        Shutdown();
    }
}
