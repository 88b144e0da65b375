/*
 * Acts as the macOS application delegate. During launch it builds the menu, registers for Get URL
 * Apple Events, initialises the MacContainer and window controller, then starts the application
 * session and shows the main UI. Most collaborators are resolved from ModernDesktopContainer after
 * that initialisation, so a handler that runs earlier may find _uiPresenter still null. Incoming
 * URLs either publish a browse-dialog event or go to the command-line adapter. Files sent through
 * the macOS Services menu go to the file-operation presenter. A failure while finishing launch
 * ends the app, while a failure in the earlier launch step is only logged.
 */
using Foundation;
using AppKit;
using AudioToolbox;
using CoreGraphics;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.InteropServices;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Mac.UI.Views;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Core.UI.Presenters;
using UserNotifications;

namespace Velnelor.Desktop.MacUI
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, so AppKit can
    /// dispatch selectors to it.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Created in WillFinishLaunching, and stays null if that method throws before reaching the
        /// assignment.
        /// </summary>
        private MacContainer _container = null;
        // Read on each use: the logger factory is only set once the container is initialised.
        private ILogger _logger => VelnelorDesktopLogger.GetALog<AppDelegate>();
        /// <summary>
        /// Resolved and started in DidFinishLaunching.
        /// </summary>
        private IApplicationSession _session;
        /// <summary>
        /// Null until WillFinishLaunching resolves it, and left null if that method throws first.
        /// ApplicationShouldHandleReopen and DidFinishLaunching guard it with ?.
        /// </summary>
        private IUIPresenter _uiPresenter;

        /// <summary>
        /// Binds straight to AppKit's NSUpdateDynamicServices, which makes the system rescan
        /// Services providers.
        /// </summary>
        [DllImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSUpdateDynamicServices")]
        private static extern void NSUpdateDynamicServices();
        
        public AppDelegate()
        {
            // The Regular policy gives the app a Dock icon and a menu bar.
            NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
        }

        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            _logger.LogInformation("Should re-open");
            _uiPresenter?.Show();
            // Returning true lets AppKit carry on with its own reopen handling after the UI is
            // shown.
            return true;
        }

        void TerminateApplication()
        {
            // Called only from the failure path of DidFinishLaunching.
            var terminator = ModernDesktopContainer.ResolveInstance<ITerminator>();
            terminator.Terminate();
        }

        private void RegisterURLEventHandler()
        {
            // The selector text must match the Export on HandleGetUrl exactly, or AppKit cannot
            // deliver the event.
            var selector = new ObjCRuntime.Selector("handleGetURLEvent:withReplyEvent:");

            NSAppleEventManager.SharedAppleEventManager
                .SetEventHandler(this, selector, AEEventClass.Internet, AEEventID.GetUrl);
        }

        public override void WillFinishLaunching(NSNotification notification)
        {
            try
            {
                VelnelorMenuBuilder.Build(NSApplication.SharedApplication);
                // Registering during WillFinishLaunching lets a URL that launched the app reach
                // the handler instead of being dropped.
                RegisterURLEventHandler();
                // Set startup properties
                _container = new MacContainer(this);
                _container.Initialise();
                // The scheme the web view serves local files on; off a Mac the platform guess
                // would give "file", which WebKit keeps for itself.
                UIFacade.LocalFileProtocol = "localfile";
                var wc = new Velnelor.Desktop.Mac.UI.uiWindowController();
                _container.SetWindowsController(wc);
                _container.RegisterWindowController(wc);
                _uiPresenter = ModernDesktopContainer.ResolveInstance<IUIPresenter>();
            }
            catch (Exception e)
            {
                // The error is logged and launch continues, so DidFinishLaunching runs with
                // whatever was set up before the failure.
                _logger.LogError(e, "WillFinishLaunching failed");
            }
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            try
            {
                _logger.LogDebug("DidFinishlaunching called");
                // needed for macOS Services to reliably register
                _session = ModernDesktopContainer.ResolveInstance<IApplicationSession>();
                _session.Start();
                // Makes this object the target of Services messages, so the "uploadFile::"
                // selector reaches UploadFile.
                NSApplication.SharedApplication.ServicesProvider = this;
                // AppKit exists only on a Mac (not under the stand-in).
                if (OperatingSystem.IsMacOS())
                    NSUpdateDynamicServices();
            // Request notification permissions (macOS 10.14+)
            RequestNotificationPermissions();
            _uiPresenter?.Show();
            }
            catch (Exception e)
             {
                 _logger.LogError("Unexpected error: " + e);
                 // Any failure while starting the session or showing the UI ends the app through
                 // ITerminator.
                 TerminateApplication();
             }
         }

         private void RequestNotificationPermissions()
         {
             try
             {
                 var center = UNUserNotificationCenter.Current;
                 center.GetNotificationSettings(settings =>
                 {
                     // The prompt appears only while the status is NotDetermined; once the user
                     // has allowed or denied, nothing is asked.
                     if (settings.AuthorizationStatus == UNAuthorizationStatus.NotDetermined)
                     {
                         // This callback runs asynchronously, outside the surrounding try, so its
                         // errors are not caught there.
                         center.RequestAuthorization(UNAuthorizationOptions.Alert | UNAuthorizationOptions.Sound | UNAuthorizationOptions.Badge, (granted, error) =>
                         {
                             if (error != null)
                             {
                                 _logger.LogError("Notification permission request failed: {Error}", error.LocalizedDescription);
                             }
                             else
                             {
                                 _logger.LogInformation("Notification permission request completed. Granted: {Granted}", granted);
                             }
                         });
                     }
                 });
             }
             catch (Exception e)
             {
                 _logger.LogError(e, "Failed to request notification permissions");
             }
         }

         public override void DidBecomeActive(NSNotification notification)
         {
             _logger.Trace("Application became active");
             
             // The Application has focus
             var uiFacade = ModernDesktopContainer.ResolveInstance<IUIFacade>();
             uiFacade?.ApplicationFocused();
         }

         [Export("handleGetURLEvent:withReplyEvent:")]
         public void HandleGetUrl(NSAppleEventDescriptor evt, NSAppleEventDescriptor replyEvt)
         /* Called when an internet URL is invoked e.g. velnelor://dashboard */
         {
            _logger.Trace("HandleGetUrl called");
            // Apple Event descriptor items are numbered from 1, so the first item is read at index
            // 1.
            if (evt != null && evt.NumberOfItems > 0)
            {
                string url = evt.DescriptorAtIndex(1).StringValue;
                try
                {
                    _logger.LogDebug("Handling URL: " + url);
                    if (url.Contains("UploadFile"))
                    {
                        IMessageHub hub = ModernDesktopContainer.ResolveInstance<IMessageHub>();
                        string[] splitReq = url.Split(new string[] { "UploadFile" }, StringSplitOptions.None);
                        string path = splitReq[1];
                        // When IsDirectory returns true, nothing is published and nothing is
                        // logged.
                        if (!path.IsDirectory())
                        {
                            hub.PublishAsync(new ShowVelnelorBrowseDialogEvent(path));
                        }
                        
                    }
                    else
                    {
                        var adapter = ModernDesktopContainer.ResolveInstance<ICommandLineAdapter>();
                        // Any other URL is handed over as a single command-line argument.
                        adapter.Process(new string[] { url });
                    }
                }
                catch (Exception ex)
                {
                    // url is assigned before the try, so it can still be logged here.
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        _logger.LogError("Error while handling the url '{0}'", url);
                    }
                    else
                    {
                        _logger.LogError("Error while handling an unknown url (no items in descriptor)");
                    }
                    _logger.LogError(ex.ToString());
                }
            }
         }

        [Export("uploadFile::")]
        public void UploadFile(NSPasteboard userData, NSString error)
        {
            _logger.LogDebug("Upload file command recvd from service for {0} items.", userData.PasteboardItems.Length);
            // There is one slot per pasteboard item. An item without a file URL leaves its slot
            // null; for example, a file plus a text item gives [path, null], and both entries are
            // passed on.
            var files = new string[userData.PasteboardItems.Length];
            for (var i = 0; i < userData.PasteboardItems.Length; i++)
            {
                var fileUrl = userData.PasteboardItems[i].GetStringForType("public.file-url");
                if (fileUrl != null)
                {
                    files[i] = new NSUrl(fileUrl).Path;
                }
                _logger.TraceFormat("Upload file command recvd for file {0}.", files[i]);
            }
            // Hard to imagine a situation where userData.PasteboardItems.Length != files.Length but hey
            var fileOperationPresenter = ModernDesktopContainer.ResolveInstance<IFileOperationPresenter>();
            // A true result means the presenter took the upload, so the main UI is shown. A false
            // result shows a notification that links to the dashboard instead.
            var uploadMethodCalled = fileOperationPresenter.OnUploadFile(files);
            if (uploadMethodCalled)
            {
                _uiPresenter.Show();
            }
            else
            {
                WebLinks links = ModernDesktopContainer.ResolveInstance<ILinkStore>().Links;
                var notificationView = ModernDesktopContainer.ResolveInstance<INotificationView>();
                notificationView.DisplayNotification("Unable to upload", "Please choose a single file. Upload multiple files or folders via our website", 
                    new OpenUriAction(links.DashboardLink), NotificationType.Information);
            }

            userData.ClearContents(); // makes subsequent uploads work correctly
            _logger.LogDebug("Upload file command processed.");
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            // The app keeps running after its last window closes, and a later Dock click goes
            // through ApplicationShouldHandleReopen.
            return false;
        }
    }
    
    public class CustomActivationPolicy : NSObject
    {
        public CustomActivationPolicy(){}
    }
}
