/*
 * Ends or restarts the app on the AppKit main thread. Terminate disposes the push connection and
 * then the command processor before asking NSApplication to quit. Restart first queues the launch
 * of a helper inside the app bundle, passing it the bundle path and the current process id. It
 * then calls Terminate, so both blocks are queued on the main thread in that order.
 */
using AppKit;
using Foundation;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Push;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

public class Terminator : ITerminator
{
    private readonly NSApplicationDelegate _appDelegate;
    private readonly ICommandProcessor _commandProcessor;
    private readonly IVelnelorPushConnection _velnelorPushConnection;

    public Terminator(NSApplicationDelegate appDelegate,ICommandProcessor commandProcessor,IVelnelorPushConnection velnelorPushConnection)
    {
        _appDelegate = appDelegate;
        _commandProcessor = commandProcessor;
        _velnelorPushConnection = velnelorPushConnection;

    }

    public void Terminate()
    {
        _appDelegate.InvokeOnMainThread(() =>
        {
            _velnelorPushConnection.Dispose();
            _commandProcessor.Dispose();
            NSApplication.SharedApplication.Terminate(_appDelegate);
        });
    }

    public void Restart()
    {
        _appDelegate.InvokeOnMainThread(() =>
        {
            var pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            string exePath = GetCurrentAppDirectory();
            // With exePath /Applications/Velnelor.app this gives
            // /Applications/Velnelor.app/Contents/Resources/hrelaunch.
            var relaunchArgPath = $"{exePath}/Contents/Resources/hrelaunch";
            var startInfo = new System.Diagnostics.ProcessStartInfo(relaunchArgPath) { UseShellExecute = false };
            startInfo.ArgumentList.Add(exePath);
            startInfo.ArgumentList.Add(pid.ToString());
            System.Diagnostics.Process.Start(startInfo);
        });

        Terminate();
    }
    
    private static string GetCurrentAssemblyDirectory() {
        string codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
        return System.IO.Path.GetDirectoryName(codeBase);
    }  

    /// <summary>
    /// Cuts the assembly path after the last "Velnelor.app"; if that text is absent, n is -1 and the
    /// result is the first 9 characters of the path.
    /// </summary>
    private static string GetCurrentAppDirectory()
    {
            string substringToSearchFor = "Velnelor.app";
            string AssemblyDirectory = System.Reflection.Assembly.GetExecutingAssembly().Location;
            int n;
            // LastIndexOf means the last match wins. For
            // /Applications/Velnelor.app/Contents/MonoBundle/App.dll, n is 14 and the result is
            // the 26-character /Applications/Velnelor.app, the bundle root.
            n = AssemblyDirectory.LastIndexOf(substringToSearchFor);

            string appPath = AssemblyDirectory.Substring(0, n + substringToSearchFor.Length);

            return appPath;

    }

}
