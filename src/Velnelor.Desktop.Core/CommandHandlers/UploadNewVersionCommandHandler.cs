/*
 * Uploads a file as a new version of an existing server document, using the paths and links
 * carried directly on the command, then stores the returned document metadata, clears the traffic
 * entry, publishes a success event, queues a recent-item command and shows a notification. The
 * base RetryableHandler calls OnExecute and the failure hooks overridden here. _uploadLink is the
 * shared state between them: the API call fills it through its out argument, and compensation and
 * the pre-retry hook use it to send a DeleteUploadLinkCommand.
 */
using System;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Extensions;
using Velnelor.Desktop.Core.Modules;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI;
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
	public class UploadNewVersionCommandHandler : RetryableHandler<UploadNewVersionCommand>
	{
		private readonly IVelnelorApiFacade _apiFacade;
		private readonly IAnalyticStore _analyticStore;
		private readonly IUserSettingStore _userSettingStore;
		private readonly IMetaDataStore _metaDataStore;
		private readonly INotificationView _notifier;
		private readonly ICommandProcessor _commandProcessor;
		private readonly ILogger _logger;
		private readonly IFileSystemWrapper _fileSystemWrapper;
		private readonly IMessageHub _messengerHub;
		private readonly ITrafficCounter _trafficCounter;
		private readonly IDocumentModule _documentModule;
		private readonly ILocalEventStore _localEventStore;
		/// <summary>
		/// Written through the out argument of CreateNewDocumentVersion. It lives on the handler
		/// instance, so OnCompensation and OnBeforeRetry see whatever link the last attempt
		/// reported.
		/// </summary>
		private Uri _uploadLink;

		public UploadNewVersionCommandHandler(
			IVelnelorDesktopLogger logger,
			IConfiguration configuration,
			IVelnelorApiFacade apiFacade,
			IAnalyticStore analyticStore,
			IMetaDataStore metaDataStore,
			IUserSettingStore userSettingStore,
			INotificationView notifier,
			ICommandProcessor commandProcessor,
			IFileSystemWrapper fileSystemWrapper,
			IMessageHub messengerHub,
			ITrafficCounter trafficCounter,
			IDocumentModule documentModule,
			ILocalEventStore localEventStore)
			: base(logger, configuration)
		{
			_apiFacade = apiFacade;
			_analyticStore = analyticStore;
			_metaDataStore = metaDataStore;
			_userSettingStore = userSettingStore;
			_notifier = notifier;
			_commandProcessor = commandProcessor;
			_fileSystemWrapper = fileSystemWrapper;
			_messengerHub = messengerHub;
			_trafficCounter = trafficCounter;
			// Only the typed log for this class is kept; the raw desktop logger goes to the base
			// constructor.
			_logger = logger.GetLog<UploadNewVersionCommandHandler>();
			_documentModule = documentModule;
			_localEventStore = localEventStore;
		}

		protected override void OnExecute(UploadNewVersionCommand command)
		{
			_logger.LogDebug("Uploading new version of documnet {0} to {1}", command.FilePath, command.CreateVersionLink);
			var fileInfo = _fileSystemWrapper.GetFileInfo(command.FilePath);
			// This one disk size feeds the start event, the success event and the traffic entry's
			// total.
			var fileSize = fileInfo.SizeOnDisk;
			var extension = command.Extension;
			// TrimStart removes every leading dot, so ".docx" becomes "docx". The API call and the
			// recent item get this form, while the events and the mime lookup get the raw
			// extension.
			var extensionWithoutDot = command.Extension.TrimStart('.');

			// IsRetry comes from the base handler. Skipping this block on retries keeps the start
			// event and the traffic entry from being added a second time for the same upload.
			if (!IsRetry)
			{
				var uploadStartedEvent = new UploadVersionStartedEvent(command.Title, fileSize, extension, command.SelfLink, command.FilePath);
				_messengerHub.Publish(uploadStartedEvent);
				// The traffic entry is keyed by SelfLink and starts at 0 of fileSize bytes.
				_trafficCounter.AddUploadingTrafficInfoFor(command.SelfLink, command.Title, command.FilePath, 0, fileInfo.SizeOnDisk);
			}

			// The local DateTime.Now is passed as the version date and an empty string as the last
			// argument. The upload link the API reports is kept in _uploadLink for later cleanup.
			var ampUpdatedDocument = _apiFacade.CreateNewDocumentVersion(command.CreateVersionLink, command.FilePath, DateTime.Now, extensionWithoutDot, string.Empty, out _uploadLink);
			//As we are not set the modified we don't need to call update on FileInfo.
			_metaDataStore.SaveOrUpdate(ampUpdatedDocument);
			_trafficCounter.RemoveUploadingUri(command.SelfLink);
			_messengerHub.Publish(new UploadVersionSucceededEvent(command.Title, fileSize, extension, command.SelfLink, command.FilePath, ampUpdatedDocument.DocumentWebLink));
			// The link and title come from the server's returned document, but the mime type comes
			// from the command's local extension.
			_commandProcessor.Send(new AddRecentItemCommand(ampUpdatedDocument.SelfLink, ampUpdatedDocument.Title, MimeTypes.GetMimeType(command.Extension), ampUpdatedDocument.Workspace.Title, extensionWithoutDot));
			_notifier.DisplayNotification("Upload complete", string.Format("\"{0}\" uploaded to Jalroro Collaboration Portal successfully", command.Title), new EmptyClickAction(), NotificationType.General);

			_logger.LogDebug("Successfully Uploaded new version of documnet {0} to {1}.", command.FilePath, command.CreateVersionLink);
		}


		/// <summary>
		/// Runs when the command fails. It clears the traffic entry and deletes any reported upload
		/// link. Only for failures other than Conflict does it record an analytic event, show a
		/// generic notification and log an error.
		/// </summary>
		protected override void OnCompensation(UploadNewVersionCommand command, CommandFailureReason failureReason)
		{
			_trafficCounter.RemoveUploadingUri(command.SelfLink);
			IssueDeleteIfNeeded(command.SelfLink, _uploadLink);

			if (failureReason != CommandFailureReason.Conflict)
			{
				var user = _userSettingStore.Get();
				_analyticStore.SaveEvent(AnalyticEventType.DocumentUploadedFailedPostUpdated, user);
				_notifier.DisplayNotification("Sorry something went wrong",
					"Please try again later", new EmptyClickAction(), NotificationType.General);
				_logger.LogError("Error Uploading new version of document {0} to {1}.", command.FilePath, command.CreateVersionLink);
			}
		}

		protected override void OnVelnelorConflictException(UploadNewVersionCommand command)
		{
			// The null-conditional means a missing module entry yields null, and then only an
			// error is logged.
			var lockedDocument = _documentModule.GetDocument(command.SelfLink)?.Document;

			if (lockedDocument != null)
			{
				_commandProcessor.Send(new AddRecentItemCommand(lockedDocument.SelfLink, lockedDocument.Title, lockedDocument.ContentType, lockedDocument.Workspace.Title, lockedDocument.Extension));
				// Completing the in-process local event for this SelfLink stops it from staying in
				// progress after the lock refusal.
				_localEventStore.MarkInProcessEventAsComplete(command.SelfLink);
				// The published file carries only SelfLink; no other DesktopFile field is set.
				_messengerHub.Publish(new UploadNewVersionFailedBecauseLockedEvent(new DesktopFile{SelfLink = command.SelfLink}));
				_logger.LogError("Error Uploading new version of document '{0}', because the file is locked by '{1}'.", lockedDocument.FileName, lockedDocument.Lock.Owner.Name);
			}
			else
			{
				_logger.LogError("Cannot get document with SelfLink: {0}", command.SelfLink);
			}
		}

		/// <summary>
		/// A server-side deletion clears the traffic entry, completes the local event and publishes
		/// a deleted event with size 0, since no size is read here.
		/// </summary>
		protected override void OnVelnelorDeletedException(UploadNewVersionCommand command)
		{
			_logger.LogInformation("Document deleted on server during conflict resolution upload: {0}", command.SelfLink);
			_trafficCounter.RemoveUploadingUri(command.SelfLink);
			_localEventStore.MarkInProcessEventAsComplete(command.SelfLink);
			_messengerHub.Publish(new UploadFailedBecauseDeletedEvent(command.Title, 0, command.Extension, command.SelfLink));
		}

		protected override void OnBeforeRetry(UploadNewVersionCommand command)
		{
			// Deletes the link reported by the failed attempt before the next attempt writes a new
			// one into _uploadLink.
			IssueDeleteIfNeeded(command.SelfLink, _uploadLink);
		}

		private void IssueDeleteIfNeeded(Uri selfLink, Uri uploadLink)
		{
			// A null link means no upload link was reported, so no delete command is sent.
			if (uploadLink != null)
			{
				_commandProcessor.Send(new DeleteUploadLinkCommand(selfLink, uploadLink));
			}
		}
	}
}
