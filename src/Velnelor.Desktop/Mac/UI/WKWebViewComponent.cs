/*
 * Turns file drags over the web view into calls on the page and on the file operation presenter.
 * On entry, the pasteboard is read into file paths, the drag is classified (several files, a
 * directory, an unusable file, a file the presenter refuses, or a valid file), and the page's
 * window.fileDraggedOver hook is told that state. Only a single non-directory file is offered the
 * copy operation, and DraggingUpdated repeats that answer from the path remembered on entry. A
 * drop or an exit clears that path and hides the overlay through window.fileDragLeave; a drop then
 * uploads, and an exit tells the presenter the drag left. The presenter and the notification view
 * are resolved lazily from the container.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.Presenters;
using Microsoft.Extensions.Logging;
using System;
using WebKit;
using System.Collections.Generic;
using System.Linq;

namespace Velnelor.Desktop.Mac.UI;

public class WKWebViewComponent : WKWebView
{
    private static readonly ILogger _log = VelnelorDesktopLogger.GetALog<WKWebViewComponent>();

    private IFileOperationPresenter? _fileOperationController;
    private INotificationView? _notificationView;

    /// <summary>
    /// Resolved from the container on first use. If resolution throws, the error is logged and null
    /// is returned; the field stays null, so the next access tries again.
    /// </summary>
    private IFileOperationPresenter? FileOperationController
    {
        get
        {
            if (_fileOperationController == null)
            {
                try
                {
                    _fileOperationController = ModernDesktopContainer.ResolveInstance<IFileOperationPresenter>();
                }
                catch (Exception ex)
                {
                    _log.LogError($"Failed to resolve IFileOperationPresenter: {ex.Message}");
                }
            }
            return _fileOperationController;
        }
    }

    /// <summary>
    /// Same lazy pattern as FileOperationController: a null or failed resolution leaves the field
    /// unset, so later accesses retry.
    /// </summary>
    private INotificationView? NotificationView
    {
        get
        {
            if (_notificationView == null)
            {
                try
                {
                    _notificationView = ModernDesktopContainer.ResolveInstance<INotificationView>();
                    _log.LogDebug($"INotificationView resolved: {_notificationView != null}");
                }
                catch (Exception ex)
                {
                    _log.LogError($"Failed to resolve INotificationView: {ex.Message}");
                }
            }
            return _notificationView;
        }
    }

    private bool _currentDragIsValid = false;
    /// <summary>
    /// Path of the single droppable file seen in DraggingEntered, or null. DraggingUpdated reads it
    /// to keep or refuse the copy operation, and both drop and exit clear it.
    /// </summary>
    private string? _currentDragFilePath = null;

    public WKWebViewComponent(CGRect cg, WKWebViewConfiguration config) : base(cg, config)
    {
        // Accepts both the file URL type and the legacy filenames type, matching the sources that
        // GetFilePathsFromPasteboard reads.
        RegisterForDraggedTypes(new[] { "public.file-url", "NSFilenamesPboardType" });
    }

    [Export("draggingEntered:")]
    public override NSDragOperation DraggingEntered(INSDraggingInfo sender)
    {
        // Reset first so that a drag rejected below leaves no path from an earlier drag for
        // DraggingUpdated to accept.
        _currentDragIsValid = false;
        _currentDragFilePath = null;

        var pasteboard = sender.DraggingPasteboard;

        var hasFileUrl = pasteboard.CanReadItemWithDataConformingToTypes(new[] { "public.file-url" });
        // The legacy type is only checked when no file URL is readable; either one is enough to go
        // on to path extraction.
        var hasFilenames = !hasFileUrl && Array.IndexOf(pasteboard.Types, "NSFilenamesPboardType") >= 0;

        if (!hasFileUrl && !hasFilenames)
        {
            _log.LogDebug("[DragDrop] DraggingEntered: No files detected in pasteboard");
            return NSDragOperation.None;
        }

        var filePaths = GetFilePathsFromPasteboard(pasteboard);
        _log.LogDebug($"[DragDrop] DraggingEntered: {filePaths.Length} file(s) detected");

        foreach (var path in filePaths)
        {
            _log.LogDebug($"[DragDrop]   - File: {path}");
        }

        var isValidFile = false;
        var isDirectory = false;
        var isMultipleFiles = filePaths.Length > 1;

        // Only exactly one non-empty path can count as a valid file. With two paths isValidFile
        // stays false and the state becomes multiple_files. With zero paths (the types are present
        // but nothing is extracted) the state falls through to invalid_file.
        if (filePaths.Length == 1 && !string.IsNullOrEmpty(filePaths[0]))
        {
            isDirectory = filePaths[0].IsDirectory();
            isValidFile = !isDirectory;
        }

        // The presenter is only asked when the file itself is usable. A null presenter counts as a
        // refusal, which reports the not_logged_in state.
        var canUpload = isValidFile && (FileOperationController?.OnDragEnter(filePaths) ?? false);

        _log.LogDebug($"[DragDrop] DraggingEntered: isValidFile={isValidFile}, isDirectory={isDirectory}, isMultipleFiles={isMultipleFiles}, canUpload={canUpload}");

        string state;
        // Checks run in priority order, so a multi-file drag reports multiple_files even though
        // isValidFile is also false for it.
        if (isMultipleFiles)
        {
            state = "multiple_files";
        }
        else if (isDirectory)
        {
            state = "directory";
        }
        else if (!isValidFile)
        {
            state = "invalid_file";
        }
        else if (!canUpload)
        {
            state = "not_logged_in";
        }
        else
        {
            state = "valid";
        }

        _currentDragIsValid = isValidFile && canUpload;
        if (isValidFile)
        {
            // Stored even when canUpload is false, so DraggingUpdated keeps offering a copy and
            // the refusal surfaces at drop time instead.
            _currentDragFilePath = filePaths[0];
        }

        try
        {
            string script;
            if (isValidFile)
            {
                // Backslashes are doubled before quotes are escaped so the path fits inside a
                // single-quoted JavaScript literal. Reversing the order would double the backslash
                // just added for a quote. For example, a\b'c becomes a\\b\'c.
                var escapedPath = filePaths[0].Replace("\\", "\\\\").Replace("'", "\\'");
                // The typeof guard makes the call a no-op on pages that define no fileDraggedOver
                // hook.
                script = $"if (typeof window.fileDraggedOver === 'function') {{ window.fileDraggedOver('{escapedPath}', '{state}'); }}";
                _log.LogDebug($"[DragDrop] DraggingEntered: calling fileDraggedOver with path: {filePaths[0]}, state: {state}");
            }
            else
            {
                script = $"if (typeof window.fileDraggedOver === 'function') {{ window.fileDraggedOver(null, '{state}'); }}";
                _log.LogDebug($"[DragDrop] DraggingEntered: calling fileDraggedOver with state: {state}");
            }
            // With a null completion handler, script results and errors inside the page are not
            // reported back; the catch only sees exceptions from the call itself.
            EvaluateJavaScript(
                new NSString(script),
                null);
        }
        catch (Exception ex)
        {
            _log.LogDebug($"[DragDrop] Failed to call window.fileDraggedOver: {ex.Message}");
        }

        // Copy is returned for a valid single file even when uploading is refused, which matches
        // the answer DraggingUpdated gives.
        return isValidFile ? NSDragOperation.Copy : NSDragOperation.None;
    }

    [Export("performDragOperation:")]
    public override bool PerformDragOperation(INSDraggingInfo sender)
    {
        _log.LogDebug($"[DragDrop] PerformDragOperation: DROP DETECTED!");

        // Drag state is cleared up front because the drag ends here whatever the outcome.
        _currentDragIsValid = false;
        _currentDragFilePath = null;

        var pasteboard = sender.DraggingPasteboard;
        var files = GetFilePathsFromPasteboard(pasteboard);

        if (files.Length == 0)
        {
            _log.LogDebug("[DragDrop] PerformDragOperation: No files found in pasteboard");
            return false;
        }

        _log.LogDebug($"[DragDrop] PerformDragOperation: Processing {files.Length} file(s):");
        foreach (var file in files)
        {
            _log.LogDebug($"[DragDrop]   - File: {file}");
        }

        try
        {
            // The overlay is hidden before the upload call, so it goes away whether or not the
            // upload succeeds.
            var script = $"if (typeof window.fileDragLeave === 'function') {{ window.fileDragLeave(); }}";
            _log.LogDebug($"[DragDrop] PerformDragOperation: Calling window.fileDragLeave to hide overlay");
            EvaluateJavaScript(new NSString(script), null);
        }
        catch (Exception ex)
        {
            _log.LogDebug($"[DragDrop] Failed to call window.fileDragLeave: {ex.Message}");
        }

        _log.LogDebug($"[DragDrop] PerformDragOperation: Calling OnUploadFile...");
        // All dropped paths are passed, not only the first. A null presenter is treated as a
        // failed upload.
        var success = FileOperationController?.OnUploadFile(files) ?? false;
        _log.LogDebug($"[DragDrop] PerformDragOperation: OnUploadFile returned {success}");

        if (!success)
        {
            try
            {
                // The warning names only the first file, however many were dropped.
                var fileName = System.IO.Path.GetFileName(files[0]);
                var notifView = NotificationView;
                _log.LogDebug($"[DragDrop] PerformDragOperation: NotificationView resolved = {notifView != null}");
                if (notifView != null)
                {
                    notifView.DisplayNotification(
                        "Upload Failed",
                        $"Cannot upload '{fileName}'. Please sign in first.",
                        actionOnClick: null,
                        notificationType: NotificationType.Warning);
                    _log.LogDebug($"[DragDrop] PerformDragOperation: Notification sent");
                }
                else
                {
                    _log.LogDebug($"[DragDrop] PerformDragOperation: NotificationView is null, cannot show notification");
                }
            }
            catch (Exception ex)
            {
                _log.LogDebug($"[DragDrop] PerformDragOperation: Failed to show notification: {ex.Message}\n{ex.StackTrace}");
            }
        }

        // False tells AppKit that the drop was not accepted.
        return success;
    }

    [Export("draggingExited:")]
    public override void DraggingExited(INSDraggingInfo? sender)
    {
        _currentDragIsValid = false;
        _currentDragFilePath = null;

        try
        {
            var script = $"if (typeof window.fileDragLeave === 'function') {{ window.fileDragLeave(); }}";
            _log.LogDebug($"[DragDrop] DraggingExited: Calling window.fileDragLeave");
            EvaluateJavaScript(new NSString(script), null);
        }
        catch (Exception ex)
        {
            _log.LogDebug($"[DragDrop] Failed to call window.fileDragLeave: {ex.Message}");
        }
        // Leaving the view informs both the page overlay and the presenter that the drag has
        // ended.
        FileOperationController?.OnDragLeave();
    }

    [Export("draggingUpdated:")]
    public override NSDragOperation DraggingUpdated(INSDraggingInfo sender)
    {
        // Answers from the state saved in DraggingEntered rather than reading the pasteboard again
        // on every mouse move.
        if (_currentDragFilePath != null)
        {
            return NSDragOperation.Copy;
        }

        return NSDragOperation.None;
    }

    /// <summary>
    /// Tries three sources in turn, each only when the earlier ones produced no path. First comes
    /// the file-url string of each pasteboard item, then the legacy filenames property list, then
    /// NSUrl objects read directly, keeping only file URLs. Any exception yields an empty array,
    /// which callers treat as no files.
    /// </summary>
    private unsafe string[] GetFilePathsFromPasteboard(NSPasteboard pasteboard)
    {
        try
        {
            var types = pasteboard.Types;
            _log.LogDebug($"[DragDrop] Pasteboard types: {string.Join(", ", types ?? Array.Empty<string>())}");

            var paths = new List<string>();

            var items = pasteboard.PasteboardItems;
            if (items != null && items.Length > 0)
            {
                _log.LogDebug($"[DragDrop] Found {items.Length} pasteboard item(s)");

                foreach (var item in items)
                {
                    var urlString = item.GetStringForType("public.file-url");
                    if (!string.IsNullOrEmpty(urlString))
                    {
                        _log.LogDebug($"[DragDrop] Found file-url: {urlString}");
                        // The item holds a URL string; the file system path from NSUrl.Path is
                        // what gets collected.
                        var url = new NSUrl(urlString);
                        if (!string.IsNullOrEmpty(url.Path))
                        {
                            paths.Add(url.Path);
                        }
                    }
                }
            }

            if (paths.Count == 0 &&
                Array.IndexOf(types, "NSFilenamesPboardType") >= 0)
            {
                _log.LogDebug("[DragDrop] Trying legacy NSFilenamesPboardType");
                var filenames = pasteboard.GetPropertyListForType("NSFilenamesPboardType");
                if (filenames is NSArray array)
                {
                    // The nuint index matches the type of NSArray.Count; null or empty entries are
                    // skipped.
                    for (nuint i = 0; i < array.Count; i++)
                    {
                        var filename = array.GetItem<NSString>(i);
                        if (filename != null && !string.IsNullOrEmpty(filename.ToString()))
                        {
                            _log.LogDebug($"[DragDrop] Found legacy path: {filename}");
                            paths.Add(filename.ToString());
                        }
                    }
                }
            }

            if (paths.Count == 0)
            {
                _log.LogDebug("[DragDrop] Trying direct ReadObjectsForClasses");
                // No options are passed, so every readable NSUrl comes back; the IsFileUrl check
                // below drops URLs that are not files.
                var objects = pasteboard.ReadObjectsForClasses(new[] { new ObjCRuntime.Class(typeof(NSUrl)) }, null);
                if (objects != null)
                {
                    foreach (var obj in objects)
                    {
                        if (obj is NSUrl nsUrl && nsUrl.IsFileUrl && !string.IsNullOrEmpty(nsUrl.Path))
                        {
                            _log.LogDebug($"[DragDrop] Found URL path: {nsUrl.Path}");
                            paths.Add(nsUrl.Path);
                        }
                    }
                }
            }

            _log.LogDebug($"[DragDrop] Total files found: {paths.Count}");
            return paths.ToArray();
        }
        catch (Exception ex)
        {
            _log.LogDebug($"[DragDrop] GetFilePathsFromPasteboard error: {ex.Message}");
            return Array.Empty<string>();
        }
    }
}
