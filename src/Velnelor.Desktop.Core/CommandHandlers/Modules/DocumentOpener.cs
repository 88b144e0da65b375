/*
 * Opens a document's local file through IOpenFile after matching the file's read-only state to the
 * requested mode and the document's permissions. The four-argument OpenDocument looks up the
 * latest DesktopFile, works out whether the mode changed since the last open, saves the new mode
 * and calls the six-argument overload. That overload sends an edit request with no
 * CreateVersionLink through a confirmation dialog. Otherwise, or when the dialog's action runs,
 * PerformOpen either copies content on a mode switch or adjusts the read-only flag, then opens the
 * file, fills in a missing content hash and publishes a failure or notification event.
 */
using System.Threading;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Abstractions;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers.Modules;

public class DocumentOpener(IOpenFile fileOpener, IContentManager contentManager,
    IMessageHub messageHub,
    IMetaDataStore metaDataStore,
    IModalDialogDisplayer dialogDisplayer,
    ILocalEventStore localEventStore,
    IFileSystemWrapper fileSystemWrapper,
    ICommandProcessor commandProcessor,
    ICommonConfiguration configuration) : IOpenDocument
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<DocumentOpener>();

    /// <summary>
    /// Used when the mode-change flags are already known; it only chooses between the confirmation
    /// dialog and a direct PerformOpen.
    /// </summary>
    public void OpenDocument(DesktopFile desktopFile, Document document, bool documentAlreadyOnDisk, bool hasChangedToEdit,
        bool hasChangedToReadOnly, bool openingForEdit)
    {
        _log.LogInformation("Opening document:{1} file: {0} readOnly:{2}", desktopFile.FilePath, desktopFile.SelfLink,
            desktopFile.LastModeOfOpenWasReadOnly);

        if (EditingWithoutPermission(document, openingForEdit))
        {
            ConfirmAndOpenReadOnly(desktopFile, document, documentAlreadyOnDisk, hasChangedToEdit);
            return;
        }

        PerformOpen(desktopFile, document, documentAlreadyOnDisk, hasChangedToEdit, hasChangedToReadOnly, openingForEdit);
    }

    public void OpenDocument(DesktopFile desktopFile, Document document,
                ILocalEventStore localEventStore, bool openingReadOnly)
    {
        // The store's DesktopFile for this document and mode takes priority; the argument is used
        // only when the store returns null.
        var latestDesktopFile = metaDataStore.GetLatestDesktopFileFor(document.SelfLink, openingReadOnly)
                                ?? desktopFile;

        var documentAlreadyOnDisk = contentManager.HasFilePathAndDocumentOnDisk(latestDesktopFile.FilePath);
        // Example: if the file was last opened read-only and is now opened for edit,
        // hasChangedToEdit is true and hasChangedToReadOnly is false. Opening in the same mode as
        // last time leaves both false.
        var hasChangedToReadOnly = openingReadOnly && !latestDesktopFile.LastModeOfOpenWasReadOnly;
        var hasChangedToEdit = !openingReadOnly && latestDesktopFile.LastModeOfOpenWasReadOnly;
        // The new mode is recorded only after both flags are computed from the old value; moving
        // these lines earlier would make both flags always false.
        latestDesktopFile.LastModeOfOpenWasReadOnly = openingReadOnly;
        metaDataStore.UpdateLastOpenedAsReadOnly(latestDesktopFile, openingReadOnly);

        OpenDocument(latestDesktopFile, document, documentAlreadyOnDisk, hasChangedToEdit,
            hasChangedToReadOnly, !openingReadOnly);
    }

    private static bool EditingWithoutPermission(Document document, bool openingForEdit)
    {
        // Permission is judged solely by CreateVersionLink, and a read-only open never counts as
        // editing without permission.
        return openingForEdit && document.CreateVersionLink is null;
    }

    private static bool RequireModeSwitch(bool documentAlreadyOnDisk, bool hasChangedToEdit, bool hasChangedToReadOnly)
    {
        // A content copy is needed only when a local file already exists and the mode differs from
        // the last open; otherwise PerformOpen just adjusts the read-only flag.
        return documentAlreadyOnDisk && (hasChangedToEdit || hasChangedToReadOnly);
    }
    
    private void ConfirmAndOpenReadOnly(DesktopFile desktopFile, Document document, bool documentAlreadyOnDisk, bool hasChangedToEdit)
    {
        IModalDialogTwoOptions dialog;
        // Both branches are reached only when CreateVersionLink is null; the dialog variant
        // depends solely on whether the document has a Lock.
        if (document.Lock is not null)
        {
            dialog = new OpenAsEditableDocumentLockedDialog(document);
        } else
            dialog = new OpenAsEditableDocumentReadOnlyDialog(document);
               
        dialogDisplayer.ShowYesNoDialog(
            dialog,
            new GenericAction(() =>
            {
                _log.LogInformation("Editing for {2} Document:{1} file: {0}", desktopFile.FilePath, desktopFile.SelfLink, 
                    document.IsLocked() ? "Locked" : "ReadOnly");
                // Passes true for both hasChangedToReadOnly and wantedToOpenToEdit. An existing
                // local file therefore goes through SwitchMode and is flagged read-only, and
                // PublishNotificationEvent reports the read-only outcome when the document is not
                // writable.
                PerformOpen(desktopFile, document, documentAlreadyOnDisk, hasChangedToEdit, true, true);
            })
        );
    }

    private void PerformOpen(DesktopFile desktopFile, Document document, bool documentAlreadyOnDisk, bool hasChangedToEdit,
        bool hasChangedToReadOnly, bool wantedToOpenToEdit)
    {
        if (RequireModeSwitch(documentAlreadyOnDisk, hasChangedToEdit, hasChangedToReadOnly))
        {
            SwitchMode(desktopFile, document, hasChangedToReadOnly);
        } else
        {
            UpdateReadOnlyFlag(document, desktopFile.FilePath, wantedToOpenToEdit);
        }

        // A zero or negative PreOpenDelayMs skips the wait; a positive value blocks the calling
        // thread for that many milliseconds before the file is opened.
        if (configuration.PreOpenDelayMs > 0)
        {
            _log.LogInformation("Thread sleeping... {0}ms", configuration.PreOpenDelayMs);
            Thread.Sleep(configuration.PreOpenDelayMs);
        }

        _log.LogDebug("Opening a document at {0}", desktopFile.FilePath);
        
        var opened = fileOpener.OpenFile(desktopFile.FilePath);
                    
        _log.LogDebug("Now opened at {0}", desktopFile.FilePath);

        // This runs before the success check, so a missing hash is filled in even when opening
        // failed; an existing hash is never overwritten.
        UpdateContentHash(desktopFile);

        // A failed open publishes only the failure event: no viewed activity is registered and no
        // notification event is sent.
        if (!opened)
        {
            messageHub.Publish(new FailedToOpenDocumentEvent(desktopFile.FileName,
                desktopFile.FileNameExtension(), desktopFile.SelfLink));
            return;
        }

        commandProcessor.Send(new RegisterDocumentViewedActivityCommand(document.ViewedLink));
        PublishNotificationEvent(desktopFile, documentAlreadyOnDisk, hasChangedToReadOnly, hasChangedToEdit,
            document, wantedToOpenToEdit);
    }

    private void UpdateContentHash(DesktopFile desktopFile)
    {
        if (string.IsNullOrEmpty(desktopFile.ContentHash))
        {
            _log.LogDebug("Before setting hash to {0}", desktopFile.ContentHash);
            contentManager.SetContentHash(desktopFile);
            _log.LogDebug("ContentHash set to {0}", desktopFile.ContentHash);
        }
    }

    private void SwitchMode(DesktopFile desktopFile, Document document, bool hasChangedToReadOnly)
    {
        _log.LogDebug("Copying content for {0} from {1}", desktopFile.SelfLink, desktopFile.FilePath);

        var newFilePath = contentManager.GetNewUniqueFilePathFor(desktopFile.FileName);

        contentManager.CopyContentFor(desktopFile, newFilePath, localEventStore, document);
        // The flag is set on desktopFile.FilePath as it stands after CopyContentFor, the same path
        // PerformOpen opens next. newFilePath is only passed to the copy and logged. true marks
        // the file read-only and false makes it writable.
        fileSystemWrapper.UpdateReadOnlyFlag(desktopFile.FilePath, hasChangedToReadOnly);

        _log.LogDebug("Copied content to {0}", newFilePath);
    }

    private void UpdateReadOnlyFlag(Document huddelDocument, string filePath, bool wantedToOpenToEdit)
    {
        var isReadOnly = fileSystemWrapper.IsFileReadonly(filePath);
        var openedForEditWithoutPermission = EditingWithoutPermission(huddelDocument, wantedToOpenToEdit);


        // A read-only file opened for edit is made writable, returning before the permission
        // check. A writable file is made read-only when opened read-only, or for edit without a
        // CreateVersionLink. Any other case leaves the flag unchanged.
        if (isReadOnly && wantedToOpenToEdit)
        {
            fileSystemWrapper.UpdateReadOnlyFlag(filePath, false);
            return;
        }

        if (!isReadOnly && !wantedToOpenToEdit || openedForEditWithoutPermission)
            fileSystemWrapper.UpdateReadOnlyFlag(filePath, true);
    }

    private void PublishNotificationEvent(DesktopFile file, bool documentAlreadyOnDisk, bool changedToReadOnly, 
        bool changedToEdit, Document document, bool wantedToOpenToEdit)
    {
        // Edit was wanted but the document is not writable, so a read-only event replaces the
        // opened event; a lock takes precedence over missing permission.
        if (wantedToOpenToEdit && !document.IsFileWritable())
        {
            if (document.Lock is not null)
            {
                var lockedByUserName = document.Lock.Owner.Name!;
                _log.LogDebug("Opened for edit, but opened ReadOnly as locked by:{0}", lockedByUserName);
                messageHub.Publish(
                    new DocumentDownloadReadOnlyNotEditAsLockedEvent(document.FileName, document.SelfLink,
                        document.DocumentWebLink,
                        document.Size, file.FileNameExtension(), lockedByUserName));
                return;
            }

            _log.LogDebug("Opened for edit, but opened ReadOnly as no create version link");
            messageHub.Publish(
                new DocumentDownloadAsReadOnlyNotEditPermissionsEvent(document.FileName, document.SelfLink,
                    document.DocumentWebLink,
                    document.Size, file.FileNameExtension()));
            return;
        }

        // The second argument is true for a read-only open; the mode-change flags are passed
        // through as the caller computed them.
        messageHub.Publish(
            new DocumentDownloadOpenedEvent(document.FileName, !wantedToOpenToEdit, document.Size,
            file.FileNameExtension(), documentAlreadyOnDisk, changedToReadOnly, changedToEdit,
            document.DocumentWebLink, document.SelfLink));
    }
}

public class DocumentTuple
{
    public DesktopFile DesktopFile { get; set; }
    public Document Document { get; set; }
}
