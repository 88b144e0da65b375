/*
 * Uploads a locally edited file as a new version, but only when its content hash differs from the
 * non-blank hash stored for it. The server document and the local file record are both looked up
 * by file path through the metadata store. After the upload it updates both records while holding
 * a one-second Monitor lock on the store object. It then checks whether other users created
 * versions between the last seen version and the new one, publishes success, and may show a
 * dialog. Each failure hook completes the local in-process event and publishes a failure event.
 * UploadLink is shared with compensation and retry so that a reported upload link can be deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Velnelor.Desktop.Client;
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
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
	public class UploadVersionCommandHandler : RetryableHandler<UploadVersionCommand>
	{
		/// <summary>
		/// Target of the out argument of CreateNewDocumentVersion. It is protected, so subclasses
		/// share it, and it is read by OnCompensation and OnBeforeRetry.
		/// </summary>
		protected Uri UploadLink;
		private readonly IMetaDataStore _metaDataStore;
		private readonly IVelnelorApiFacade _apiFacade;
		private readonly ILocalEventStore _localEventStore;
		private readonly IContentHashGenerator _contentHashGenerator;
		private readonly ILogger _log;
		private readonly IFileSystemWrapper _fileSystemWrapper;
		private readonly IModalDialogDisplayer _modalDialogDisplayer;
		private readonly IMessageHub _messageHub;
		private readonly ITrafficCounter _trafficCounter;
		private readonly ICommandProcessor _commandProcessor;
		private readonly IDocumentModule _documentModule;

		public UploadVersionCommandHandler(
			IMetaDataStore metaDataStore,
			IVelnelorApiFacade apiFacade,
			ILocalEventStore localEventStore,
			IVelnelorDesktopLogger logger,
			IConfiguration configuration,
			IContentHashGenerator contentHashGenerator,
			IFileSystemWrapper fileSystemWrapper,
			IModalDialogDisplayer modalDialogDisplayer,
			IMessageHub messageHub,
			ITrafficCounter trafficCounter,
			ICommandProcessor commandProcessor,
			IDocumentModule documentModule)
			: base(logger, configuration)
		{
			_localEventStore = localEventStore;
			_contentHashGenerator = contentHashGenerator;
			_fileSystemWrapper = fileSystemWrapper;
			_modalDialogDisplayer = modalDialogDisplayer;
			_log = logger.GetLog<UploadVersionCommandHandler>();
			_metaDataStore = metaDataStore;
			_apiFacade = apiFacade;
			_messageHub = messageHub;
			_trafficCounter = trafficCounter;
			_commandProcessor = commandProcessor;
			_documentModule = documentModule;
		}

		protected override void OnExecute(UploadVersionCommand command)
		{
			// Document is the server-side record and DesktopFile is the local file record; both
			// are found by the command's file path.
			var documentMetadataTuple = GetDocumentMetadataTuple(command);
			var velnelorDocument = documentMetadataTuple.Document;
			var filesDocument = documentMetadataTuple.DesktopFile;

			//Generate Hash and compare against our record
			var generatedCheckDigit = _contentHashGenerator.GetContentHash(command.FilePath);

			var previousDocumentVersions = new List<Velnelor.Desktop.Common.Model.Version>();
			// An upload happens only if a stored hash exists and differs from the new one. For
			// example, a stored hash of "" or of whitespace takes the else branch, which only
			// logs.
			if (!string.IsNullOrWhiteSpace(filesDocument.ContentHash) && filesDocument.ContentHash != generatedCheckDigit)
			{
				// A document without a CreateVersionLink is handled like a 403.
				// ProcessPermissionException already completes the local event, so the early
				// return skips the final completion.
				if (velnelorDocument.CreateVersionLink == null)
				{
					_log.LogDebug("No CreateVersion link found for document {0} file {1}. Treat as 403", velnelorDocument.SelfLink, filesDocument.FilePath);
					ProcessPermissionException(command, filesDocument);
					return;
				}

				_log.LogDebug("Change found for document {0} file {1} old {2} new {3}",
					velnelorDocument.SelfLink, filesDocument.FilePath, filesDocument.ContentHash, generatedCheckDigit);

				var fileInfo = _fileSystemWrapper.GetFileInfo(filesDocument.FilePath);
				var fileSize = fileInfo.SizeOnDisk;
				var extension = filesDocument.FileNameExtension();

				// On retries the traffic entry and the start event already exist from the first
				// attempt, so they are not added again.
				if (!IsRetry)
				{
					_trafficCounter.AddUploadingTrafficInfoFor(filesDocument, filesDocument.FilePath);
					var uploadStartedEvent = new UploadVersionStartedEvent(filesDocument.FileName, fileSize, filesDocument.FileNameExtension(), filesDocument.SelfLink, filesDocument.FilePath);
					_messageHub.Publish(uploadStartedEvent);
				}

				//Upload changed document to the same Version node as the existing document
				var uploadedVersionDocument = _apiFacade.CreateNewDocumentVersion(velnelorDocument.CreateVersionLink, filesDocument.FilePath,
					velnelorDocument.LastModifiedDate, extension.Remove(0, 1), string.Empty, out UploadLink);

				// This is a one-second wait, after which the store update is abandoned.
				var timeout = new TimeSpan(0, 0, 1);
				var lockWasTaken = false;
				try
				{
					// Locking the store instance serialises this update with any other code that
					// locks the same object. TryEnter sets lockWasTaken even if an exception
					// interrupts it, which the finally block depends on.
					Monitor.TryEnter(_metaDataStore, timeout, ref lockWasTaken);

					if (!lockWasTaken)
					{
						// By this point the new version already exists on the server, so a timeout
						// leaves the local records unchanged while the server has moved on.
						throw new TimeoutException("Could lock the metadata store for updating the new document we uploaded - it is locked by another thread.");
					}

					_metaDataStore.SaveOrUpdate(uploadedVersionDocument);

					// Failures while updating the local file record are only logged, so the upload
					// still goes on to be reported as succeeded.
					try
					{
						// Storing the new hash makes the next comparison match, so the same
						// content is not uploaded again.
						filesDocument.ContentHash = generatedCheckDigit;
						filesDocument.SizeInBytesOnDiskOnDownload = fileInfo.SizeOnDisk;
						filesDocument.DateWrittenToDiskOnDownload = fileInfo.DateUpdatedOnDiskUtc; 
						_metaDataStore.UpdateFileContentsFields(filesDocument, fileInfo);
						_metaDataStore.UpdateDesktopVersion(filesDocument, uploadedVersionDocument);
					}
					catch(Exception e)
					{
						_log.LogError(e, "{Message}", e.Message);
					}
				}
				finally
				{
					// Monitor.Exit on a lock this thread does not hold throws
					// SynchronizationLockException, so it runs only when the lock was taken.
					if (lockWasTaken)
					{
						Monitor.Exit(_metaDataStore);
					}
				}

				//Check if the uploaded version greater than = when the document was last seen +1
				if (uploadedVersionDocument.Version > (velnelorDocument.Version + 1))
				{
					//Notify locally
					try
					{
						previousDocumentVersions = _documentModule
							.GetVersionHistory(uploadedVersionDocument.VersionHistoryLink)
							.Versions
							.Where(v => v.VersionNumber > velnelorDocument.Version
										&& v.VersionNumber < uploadedVersionDocument.Version).ToList();
					}

					catch (Exception ex)
					{
						_log.LogWarning("User won't be notified of version overwrite. Could not retrieve version history because of exception: {0}", ex);
					}
				}

				_trafficCounter.RemoveUploadingUri(filesDocument.SelfLink);
				_messageHub.Publish(new UploadVersionSucceededEvent(filesDocument.FileName, fileSize, extension,
					velnelorDocument.SelfLink, filesDocument.FilePath, velnelorDocument.DocumentWebLink));

				// Notify user of out-of-order upload
				if (previousDocumentVersions.Any() && previousDocumentVersions.Any(vh => vh.UpdatedBy.SelfLink != uploadedVersionDocument.UpdatedBy.SelfLink))
				{
					var otherContributor =
						previousDocumentVersions.First(vh => vh.UpdatedBy.SelfLink != uploadedVersionDocument.UpdatedBy.SelfLink)
							.UpdatedBy.Name;

					// Answering yes opens the uploaded document's web link.
					_modalDialogDisplayer.ShowYesNoDialog(
						new VersionCreatedInBetweenModalDialog(uploadedVersionDocument.Title, otherContributor),
						new OpenUriAction(uploadedVersionDocument.DocumentWebLink));
				}

				// The recent item is built from the document as it was before the upload, not from
				// uploadedVersionDocument.
				_commandProcessor.Send(new AddRecentItemCommand(velnelorDocument.SelfLink, velnelorDocument.Title, velnelorDocument.ContentType, velnelorDocument.Workspace.Title, velnelorDocument.Extension));
			}
			else
			{
				_log.LogInformation("NO upload performed for {0} as check digit matches/empty oldCheck:{1} new:{2}",
					filesDocument.FilePath, filesDocument.ContentHash, generatedCheckDigit);
			}

			// Reached from both the upload and the no-change branches, so the local event is
			// completed either way.
			_localEventStore.MarkInProcessEventAsComplete(velnelorDocument.SelfLink);
		}

		protected override void OnVelnelorPermissionException(UploadVersionCommand command)
		{
			var fileMetadata = GetDocumentMetadata(command.FilePath);
			ProcessPermissionException(command, fileMetadata);
		}

		protected override void OnVelnelorConflictException(UploadVersionCommand command)
		{
			var fileMetadata = GetDocumentMetadata(command.FilePath);
			_localEventStore.MarkInProcessEventAsComplete(command.SelfLink);
			_messageHub.Publish(new UploadFailedBecauseLockedEvent(fileMetadata));
		}

		protected override void OnVelnelorDeletedException(UploadVersionCommand command)
		{
			var fileMetadata = GetDocumentMetadata(command.FilePath);
			_localEventStore.MarkInProcessEventAsComplete(command.SelfLink);
			_messageHub.Publish(new UploadFailedBecauseDeletedEvent(fileMetadata));
		}

		/// <summary>
		/// Runs on general failures. Any exception raised here, such as reading Length of a file
		/// that no longer exists, is logged and not rethrown.
		/// </summary>
		protected override void OnException(UploadVersionCommand command)
		{
			_trafficCounter.RemoveUploadingUri(command.SelfLink);

			try
			{
				var fileMetadata = GetDocumentMetadata(command.FilePath);
				_localEventStore.MarkInProcessEventAsComplete(command.SelfLink);
				if (fileMetadata != null)
				{
					_messageHub.Publish(new UploadFailedForUnknownReasonEvent(fileMetadata));
				}
				else
				{
					// With no metadata record, the failure event is built from the file on disk
					// instead.
					var fileInfo = new FileInfo(command.FilePath);
					_messageHub.Publish(new UploadFailedForUnknownReasonEvent(fileInfo.Name, fileInfo.Length, fileInfo.Extension, command.SelfLink));
				}
			}
			catch (Exception e)
			{
				_log.LogError(e, "{Message}", e.Message);
			}
		}

		/// <summary>
		/// An UnexpectedException leaves the local event pending, while every other failure reason
		/// completes it. Either way the traffic entry is cleared and any reported upload link is
		/// deleted first.
		/// </summary>
		protected override void OnCompensation(UploadVersionCommand command, CommandFailureReason failureReason)
		{
			_trafficCounter.RemoveUploadingUri(command.SelfLink);
			IssueDeleteIfNeeded(command.SelfLink, UploadLink);
			if (failureReason == CommandFailureReason.UnexpectedException)
			{
				_log.LogDebug($"Compensating by marking the document {command.SelfLink} as pending");
				_localEventStore.MarkInProcessEventAsPending(command.SelfLink);
			}
			else
			{
				_log.LogDebug($"Compensating by marking the document {command.SelfLink} as complete");
				_localEventStore.MarkInProcessEventAsComplete(command.SelfLink);
			}
		}

		protected override void OnBeforeRetry(UploadVersionCommand command)
		{
			IssueDeleteIfNeeded(command.SelfLink, UploadLink);
		}

		private void IssueDeleteIfNeeded(Uri selfLink, Uri uploadLink)
		{
			// A null link means no upload link was reported, so no delete command is sent.
			if (uploadLink != null)
			{
				_commandProcessor.Send(new DeleteUploadLinkCommand(selfLink, uploadLink));
			}
		}

		private DesktopFile GetDocumentMetadata(string filePath)
		{
			return _metaDataStore.GetDesktopFileFor(filePath);
		}

		private DocumentMetadataTuple GetDocumentMetadataTuple(UploadVersionCommand command)
		{
			return _metaDataStore.GetTupleFor(command.FilePath);
		}

		/// <summary>
		/// Also reached from OnExecute when CreateVersionLink is missing. The event reports the
		/// server-side size, SizeInBytesInVelnelor, not the size on disk.
		/// </summary>
		private void ProcessPermissionException(UploadVersionCommand command, DesktopFile fileMetadata)
		{
			_localEventStore.MarkInProcessEventAsComplete(command.SelfLink);
			_messageHub.Publish(new UploadFailedBecauseOfPermissionsEvent(fileMetadata.FileName, fileMetadata.SizeInBytesInVelnelor,
				fileMetadata.FileNameExtension(), fileMetadata.SelfLink));
		}
	}
}
