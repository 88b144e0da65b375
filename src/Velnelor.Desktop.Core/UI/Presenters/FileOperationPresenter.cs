/*
 * Decides whether a file dragged onto the app may be uploaded and, on drop, asks for the browse
 * dialog to be shown for it. Every path goes through CanUploadFile, which needs stored credentials
 * and no open modal dialog. Only a single path that is not a directory is accepted. Drag-leave and
 * drop both publish FileDragLeaveEvent. The dialog request carries the path and, when both are
 * given, a file name and extension to pre-fill.
 */
using System.Diagnostics.CodeAnalysis;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;

namespace Velnelor.Desktop.Core.UI.Presenters;

[ExcludeFromCodeCoverage]
public class FileOperationPresenter : IFileOperationPresenter
{
    private readonly IMessageHub _hub;
    private readonly ICredentialsStore _credentialsStore;
    private readonly IModalDialogDisplayer _modalDialogDisplayer;
    private static readonly ILogger _log = VelnelorDesktopLogger.GetALog<FileOperationPresenter>();

    public FileOperationPresenter(IMessageHub hub,
        ICredentialsStore credentialsStore,
        IModalDialogDisplayer modalDialogDisplayer)
    {
        _hub = hub;
        _credentialsStore = credentialsStore;
        _modalDialogDisplayer = modalDialogDisplayer;
    }

    public bool OnDragEnter(string[] filepath)
    {
        _log.LogDebug($"OnDragEnter called with {filepath?.Length ?? 0} file(s)");

        if (filepath == null || filepath.Length == 0)
        {
            _log.LogDebug("OnDragEnter: No files provided");
            return false;
        }

        // The decision rests on canUpload alone; credentials and modal state are read again after
        // it only for the log line.
        bool canUpload = CanUploadFile();
        bool hasCredentials = _credentialsStore.GetStoredCredentials() != null;
        bool modalOpen = _modalDialogDisplayer.IsOpen;
        _log.LogDebug($"OnDragEnter: CanUploadFile={canUpload}, HasCredentials={hasCredentials}, ModalOpen={modalOpen}");

        if (!canUpload)
        {
            _log.LogDebug($"OnDragEnter: Cannot upload - HasCredentials: {hasCredentials}, ModalOpen: {modalOpen}");
            return false;
        }

        // Two or more paths, or one directory, are rejected. For example, dragging a folder
        // returns false even when signed in.
        if (filepath.Length == 1 && !filepath[0].IsDirectory())
        {
            _log.LogDebug("OnDragEnter: Valid file - " + filepath[0]);
            return true;
        }

        _log.LogDebug($"OnDragEnter: Invalid - Length: {filepath.Length}, IsDirectory: {(filepath.Length > 0 ? filepath[0].IsDirectory().ToString() : "N/A")}");
        return false;
    }

    public bool OnUploadFile(string[] filepath)
    {
        return OnUploadFile(filepath, null, null);
    }

    /// <summary>
    /// Handles file upload with optional transformed metadata for intercepted files.
    /// When fileName and extension are provided, they will be pre-filled in the dialog.
    /// </summary>
    public bool OnUploadFile(string[] filepath, string? fileName, string? extension)
    {
        _log.LogDebug($"OnUploadFile called with {filepath?.Length ?? 0} file(s)");

        // Published before any check, so subscribers hear of the drag ending on every drop,
        // including rejected ones.
        _hub.PublishAsync(new FileDragLeaveEvent());

        if (filepath == null || filepath.Length == 0)
        {
            _log.LogDebug("OnUploadFile: No files provided");
            return false;
        }

        if (filepath.Length != 1)
        {
            _log.LogDebug($"OnUploadFile: Multiple files ({filepath.Length}), rejecting");
            return false;
        }

        if (filepath[0] == null)
        {
            _log.LogDebug("OnUploadFile: File path is null");
            return false;
        }

        if (filepath[0].IsDirectory())
        {
            _log.LogDebug("OnUploadFile: Path is directory: " + filepath[0]);
            return false;
        }

        bool hasCredentials = _credentialsStore.GetStoredCredentials() != null;
        bool modalOpen = _modalDialogDisplayer.IsOpen;
        _log.LogDebug($"OnUploadFile: HasCredentials={hasCredentials}, ModalOpen={modalOpen}");

        // The permission check comes after the path checks, so a bad path is rejected even when
        // the user is signed out.
        if (!CanUploadFile())
        {
            _log.LogDebug("OnUploadFile: Cannot upload - user not logged in or modal open");
            return false;
        }

        _log.LogDebug("OnUploadFile: Publishing ShowVelnelorBrowseDialogEvent for: " + filepath[0]);

        // Include transformed metadata if provided (for intercepted files)
        if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(extension))
        {
            // Both name and extension must be non-empty to use the pre-filled form. If either is
            // missing, the plain path-only event is sent.
            _hub.PublishAsync(new ShowVelnelorBrowseDialogEvent(filepath[0], fileName, extension));
        }
        else
        {
            _hub.PublishAsync(new ShowVelnelorBrowseDialogEvent(filepath[0]));
        }
        // True means the dialog request was published, not that anything was uploaded.
        return true;
    }

    public bool OnDragOver()
    {
        return CanUploadFile();
    }

    public void OnDragLeave()
    {
        _hub.PublishAsync(new FileDragLeaveEvent());
    }

    private bool CanUploadFile()
    {
        // Evaluated afresh on each call, so the answer changes as soon as credentials are stored
        // or cleared, or a modal opens or closes.
        return !_modalDialogDisplayer.IsOpen && _credentialsStore.GetStoredCredentials() != null;
    }
}
