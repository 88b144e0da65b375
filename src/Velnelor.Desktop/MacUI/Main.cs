/*
 * Starts the Cocoa application with AppDelegate as its delegate. Any exception that escapes
 * startup or the event loop is written to a timestamped crash report, and then the process exits
 * with code -1. AboutViewFacade shows the About window on the main thread, creating its controller
 * on first use and reusing it until Dispose.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Mac.UI;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.MacUI
{
    class MainClass : NSApplicationDelegate
    {
        static void Main(string[] args)
        {
            try
            {
                // Init must come before any other AppKit use, including creating the delegate.
                NSApplication.Init ();

                using (var p = new NSAutoreleasePool ()) {
                    NSApplication.SharedApplication.Delegate = new AppDelegate();
                    // Runs the AppKit event loop, which does not normally return; the catch below
                    // sees any exception thrown out of it.
                    NSApplication.Main (args);
                }
            }
            catch (Exception exc)
            {
                // The file name carries the local time to the second and sits under
                // ~/Library/Logs/Velnelor/Velnelor.
                string crashLogPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "Library", "Logs", "Velnelor", "Velnelor",
                    $"crashreport-{DateTime.Now:yyyyMMddHHmmss}.log"
                );
                File.WriteAllText(crashLogPath, exc.ToString());
                Environment.Exit(-1);
            }
        }
    }

    public class AboutViewFacade : IAboutView, IDisposable
    {
        private readonly AppDelegate _appDelegate;
        private AboutViewController _aboutViewController;
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<AboutViewFacade>();

        public AboutViewFacade(AppDelegate appDelegate)
        {
            _appDelegate = appDelegate ?? throw new ArgumentNullException(nameof(appDelegate));
        }

        public void ShowAboutView(string fileVersion, string supportUrl, string licenseContentsHtml, string currentUserName, string topLevelDomain, Core.Push.VelnelorPersistedConnectionStatus status)
        {
            // The work is queued on the main thread because AppKit windows must be touched there,
            // so this method returns before the window appears.
            _appDelegate.BeginInvokeOnMainThread(() => {
                try
                {
                    // State is set only when the controller is created. Later calls bring the same
                    // window forward without passing their arguments to it.
                    if (_aboutViewController == null)
                    {
                        _aboutViewController = new AboutViewController();
                        _aboutViewController.SetState(
                            fileVersion: fileVersion,
                            supportUrl: supportUrl,
                            licenseContentsHtml: licenseContentsHtml,
                            currentUserName: currentUserName,
                            topLevelDomain: topLevelDomain);
                        _aboutViewController.LoadWindow();
                    }
                    _aboutViewController.Window.MakeKeyAndOrderFront(_appDelegate);
                    // OrderFrontRegardless raises the window even when the app is not the active
                    // one.
                    _aboutViewController.Window.OrderFrontRegardless();
                }
                catch (Exception ex)
                {
                    // Caught inside the lambda because it runs later on the main thread, out of
                    // the caller's reach.
                    _log.LogError(ex, "Error showing About view");
                }
            });
        }

        public void Dispose()
        {
            _aboutViewController?.Dispose();
            // Clearing the field makes the next ShowAboutView build a fresh controller.
            _aboutViewController = null;
        }
    }
}
