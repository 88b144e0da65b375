/*
 * Uploads a local file as a new server document and then records the result locally. OnExecute
 * registers the upload with the traffic counter and asks the API facade to create the document. On
 * success it stores metadata, saves analytics, sends a recent-item command and writes a local
 * recent record, then notifies the user. A conflict from the server turns the create into an
 * UploadNewVersionCommand for the existing document. The upload link returned by the facade is
 * kept in a field so OnBeforeRetry and OnCompensation, which the retrying base class calls, can
 * delete a half-finished upload.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Client.Helpers;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;
using System;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class CreateDocumentCommandHandler : RetryableHandler<CreateDocumentCommand>
{
    private readonly IVelnelorApiFacade _apiFacade;
    private readonly IAnalyticStore _analyticStore;
    private readonly IUserSettingStore _userSettingStore;
    private readonly INotificationView _notifier;
    private readonly ICommandProcessor _commandProcessor;
    private readonly IMetaDataStore _metaDataStore;
    private readonly ITrafficCounter _trafficCounter;
    private readonly IFileSystemWrapper _fileSystemWrapper;

    private readonly ILogger _logger;

    /// <summary>
    /// Filled through the out parameter of CreateNewDocument and null until then. It is read by the
    /// delete cleanup in the conflict path, before a retry and in compensation.
    /// </summary>
    private Uri _uploadLink;

    public CreateDocumentCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration,
        IVelnelorApiFacade apiFacade,
        IAnalyticStore analyticStore, IUserSettingStore userSettingStore,
        INotificationView notifier, ICommandProcessor commandProcessor,
        IMetaDataStore metaDataStore, ITrafficCounter trafficCounter,
        IFileSystemWrapper fileSystemWrapper) : base(logger, configuration)
        {
            _apiFacade = apiFacade;
            _analyticStore = analyticStore;
            _userSettingStore = userSettingStore;
            _notifier = notifier;
            _commandProcessor = commandProcessor;
            _metaDataStore = metaDataStore;
            _trafficCounter = trafficCounter;
            _fileSystemWrapper = fileSystemWrapper;
            _logger = logger.GetLog<CreateDocumentCommandHandler>();
        }

    protected override void OnExecute(CreateDocumentCommand command)
    {
        _logger.LogDebug("Uploading document {0} to {1}", command.FilePath, command.CreateLink);
        var user = _userSettingStore.Get();
        _analyticStore.SaveEvent(AnalyticEventType.DesktopCreateDocumenStarted, user);
        Document? document;
        try
        {
            // The traffic entry is added only on the first attempt. Failures other than a conflict
            // leave this method without removing it, so a retry keeps the entry from the first
            // attempt.
            if (!IsRetry)
            {
                var info = _fileSystemWrapper.GetFileInfo(command.FilePath);
                // The entry is registered with 0 and the file's size on disk, read before the
                // create call starts.
                _trafficCounter.AddUploadingTrafficInfoFor(command.CreateLink, command.Title, command.FilePath, 0, info.SizeOnDisk);
            }            
            document = _apiFacade.CreateNewDocument(command.CreateLink, command.Title, command.Extension, command.FilePath, out _uploadLink);
            // Removed as soon as the call returns, whether or not a document came back, so a null
            // result also clears the upload entry.
            _trafficCounter.RemoveUploadingUri(command.CreateLink);
        }
        catch (VelnelorConflictException e)
        {
            _trafficCounter.RemoveUploadingUri(command.CreateLink);
            // Deletes the partial upload, if the facade recorded a link for one, before the file
            // is sent again as a version.
            IssueDeleteIfNeeded(null, _uploadLink);
            // Returns early because the upload is handed to a new command, so none of the success
            // or failure reporting below runs for a conflict.
            QueueUploadNewVersionCommand(command, e);
            return;
        }

        
        // A null document without an exception is handled here: the failed event is saved and the
        // user sees the generic failure notification.
        if (document == null)
        {
            _analyticStore.SaveEvent(AnalyticEventType.DesktopCreateDocumentFailed, user);
            _notifier.DisplayNotification("Sorry something went wrong", "Please try again later", new EmptyClickAction(), NotificationType.General);
            _logger.LogError("Error Uploading document {0} to {1}.", command.FilePath, command.CreateLink);            
        }
        else
        {
            _metaDataStore.SaveOrUpdate(document);
            // The analytics payload carries the document's size as JSON built together with its
            // extension.
            _analyticStore.SaveEvent(AnalyticEventType.DocumentCreated, user, document.SelfLink, document.Size.JsonForFileSizeExtension(document.Extension));
            // The null-conditional fallbacks below do not guard the extension on this line, so a
            // null Extension throws here.
            _commandProcessor.Send(new AddRecentItemCommand(document.SelfLink, document.Title, MimeTypes.GetMimeType(command.Extension), document.Workspace?.Title ?? "", command.Extension.TrimEnd('.')));
            // Update local recent file store
            try
            {
                // Resolved from the container at this point rather than injected. Any failure here
                // or in the update below is caught.
                var recentStore = ModernDesktopContainer.ResolveInstance<IRecentFileStore>();
                var recentRecord = new RecentDocument
                {
                    SelfLink = document.SelfLink,
                    Title = document.Title,
                    ContentType = MimeTypes.GetMimeType(command.Extension),
                    WorkspaceTitle = document.Workspace?.Title ?? "",
                    Extension = command.Extension?.TrimEnd('.') ?? "",
                    OpenedAt = DateTime.UtcNow,
                    WebLink = document.DocumentWebLink ?? document.SelfLink
                };
                recentStore.AddOrUpdateRecentFile(recentRecord);
            }
            catch (Exception ex)
            {
                // A failed local recent-store update is only logged, so the upload still counts as
                // successful and the notification below is shown.
                _logger.LogWarning("Failed to update local recent file store", ex);
            }
            // Clicking the notification opens the document's web link.
            _notifier.DisplayNotification("File uploaded", $"{command.Title} is now available on Jalroro Collaboration Portal", new OpenUriAction(document.DocumentWebLink), NotificationType.General);
            _logger.LogDebug("Successfully Uploaded document {0} to {1}.", command.FilePath, command.CreateLink);            
        }
        
    }

    protected override void OnCompensation(CreateDocumentCommand command, CommandFailureReason failureReason)
    {
        // This cleanup runs for every failure reason: the traffic entry is dropped and any
        // recorded upload is deleted.
        _trafficCounter.RemoveUploadingUri(command.CreateLink);
        IssueDeleteIfNeeded(null, _uploadLink);

        // Conflict failures skip the failed event and the error notification. Any other reason
        // reports the same generic failure as a null document does in OnExecute.
        if (failureReason != CommandFailureReason.Conflict)
        {
            
            var user = _userSettingStore.Get();
            _analyticStore.SaveEvent(AnalyticEventType.DesktopCreateDocumentFailed, user);
            _notifier.DisplayNotification("Sorry something went wrong", "Please try again later", new EmptyClickAction(), NotificationType.General);
            _logger.LogError("Error Uploading document {0} to {1}.", command.FilePath, command.CreateLink);
        }
    }

    protected override void OnBeforeRetry(CreateDocumentCommand command)
    {
        // Deletes the upload left by the failed attempt before the next attempt calls
        // CreateNewDocument again.
        IssueDeleteIfNeeded(null, _uploadLink);
    }

    private void QueueUploadNewVersionCommand(CreateDocumentCommand command, VelnelorConflictException velnelorConflictException)
    {
        // The conflict response body is parsed as JSON. Its "self" link names the existing
        // document, and its "create-version" link is where the file is sent as a new version.
        var conflict = velnelorConflictException.ResponseText.FromJson<ConflictDocumentResponse>();
        var documentLink = conflict.Links.WithRel("self").Href;
        var uploadLink = conflict.Links.WithRel("create-version").Href;

        _commandProcessor.Send(new UploadNewVersionCommand(documentLink, uploadLink, command.FilePath, command.Title, command.Extension));
    }

    private void IssueDeleteIfNeeded(Uri selfLink, Uri uploadLink)
    {
        // Callers pass the _uploadLink field, so nothing is deleted until CreateNewDocument has
        // set it.
        if (uploadLink != null)
        {
            _apiFacade.DeleteUpload(_uploadLink);
        }
    }
}
