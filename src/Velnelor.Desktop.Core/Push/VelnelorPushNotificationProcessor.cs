/*
 * Turns push notifications into local actions. Each JSON message is parsed and dropped unless its
 * messageType exactly names a PushPublishMessageType member; it is then dispatched by type to
 * commands sent through the command processor or events published on the message hub. A document
 * whose URI is already counted as in traffic is not refreshed, and a document kept offline is
 * refreshed in preference to its recent-list entry. A deleted document is removed from whichever
 * lists hold it, while removals from the offline list update the offline store directly and
 * announce the change. A reconnect refreshes all offline documents.
 */
using System.Linq;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.Push.Models;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI.Traffic;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Push
{
    public class VelnelorPushNotificationProcessor : IVelnelorPushNotificationProcessor
    {
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<VelnelorPushNotificationProcessor>();
        private readonly ICommandProcessor _commandProcessor;
        private readonly IMessageHub _messageHub;
        private readonly IOfflineFileStore _offlineFileStore;
        private readonly IRecentFileStore _recentFileStore;
        /// <summary>
        /// Names of every PushPublishMessageType member, read once so validation is an exact,
        /// case-sensitive string comparison.
        /// </summary>
        private readonly string[] _validResponseNames;
        private readonly ITrafficCounter _trafficCounter;

        public VelnelorPushNotificationProcessor(ICommandProcessor commandProcessor, IMessageHub messageHub, IOfflineFileStore offlineFileStore, 
                                               IRecentFileStore recentFileStore, ITrafficCounter trafficCounter)
        {
            _commandProcessor = commandProcessor;
            _messageHub = messageHub;
            _offlineFileStore = offlineFileStore;
            _recentFileStore = recentFileStore;
            _validResponseNames = Enum.GetNames(typeof (PushPublishMessageType));
            _trafficCounter = trafficCounter;
        }

        public void Process(string pushNotification, IEnumerable<PushSubscriptionMessageItem> currentContentSubscriptions, string userGetPartialSelfLink)
        {
            _log.LogDebug("Processing:" + pushNotification);
            // A null result is logged and dropped by IsValidMessage.
            var pushMessage = pushNotification.FromJson<PushPublishMessage>();
            if (!IsValidMessage(pushNotification, pushMessage))
                return;

            // Cannot fail here, because IsValidMessage has already matched the text to a member
            // name.
            var msgType = (PushPublishMessageType)Enum.Parse(typeof (PushPublishMessageType), pushMessage.messageType);
            switch (msgType)
            {
                case PushPublishMessageType.documentContentUploaded:
                    ProcessDocumentContentUploaded(pushMessage.objectId);
                    break;
                case PushPublishMessageType.offlineItemCreated:
                    ProcessOfflineItemCreated(pushMessage.objectId);
                    break;
                case PushPublishMessageType.offlineItemDeleted:
                    ProcessOfflineItemDeleted(pushMessage.objectId);
                    break;
                case PushPublishMessageType.documentMetaDataChanged:
                    // A null change type makes Enum.Parse throw ArgumentNullException and an
                    // unknown name throws ArgumentException; both escape from Process.
                    var changeType = (DocumentMetaDataChangeType) Enum.Parse(typeof (DocumentMetaDataChangeType), pushMessage.documentMetaDataChangeType); 
                    // Deletion is handled apart from the other metadata changes because it removes
                    // the document from lists instead of refreshing it.
                    if (changeType == DocumentMetaDataChangeType.objectDeleted)
                        ProcessDocumentDeleted(pushMessage.objectId);
                    else
                        ProcessDocumentMetaDataChanged(pushMessage.objectId, changeType);
                    break;
                case PushPublishMessageType.recentItemsChanged:
                    ProcessRecentItemsChanged();
                    break;
                // Reached only by a valid member name that has no case above.
                default:
                    _log.LogInformation("Ignoring push message as unrecognised message type:" + msgType.ToString());
                    break;
            }

        }

        private void ProcessRecentItemsChanged()
        {
            _log.LogDebug("push message recentItemsChanged recvd");
            _commandProcessor.Send(new UpdateRecentListCommand());
        }

        /// <summary>
        /// Only the six listed change types lead to any action; every other value is logged and
        /// ignored.
        /// </summary>
        private void ProcessDocumentMetaDataChanged(Uri objectId, DocumentMetaDataChangeType changeType)
        {
            switch (changeType)
            {
                case DocumentMetaDataChangeType.documentRenamed:
                case DocumentMetaDataChangeType.documentVersionNoteChanged: 
                case DocumentMetaDataChangeType.documentCheckedOut:
                case DocumentMetaDataChangeType.documentUndoCheckOut:
                case DocumentMetaDataChangeType.documentMoved:
                case DocumentMetaDataChangeType.documentVersionDeleted:
                    // This check runs before the lock events, so a document in traffic gets no
                    // lock-status event either.
                    if (_trafficCounter.IsUriInTraffic(objectId))
                    {
                        _log.LogDebug("Skipping refresh document {0} as it is already in traffic queue", objectId.AbsoluteUri);
                        return;
                    }
                    if (changeType == DocumentMetaDataChangeType.documentCheckedOut)
                    {
                        _log.LogDebug("Document {0} locked by another user (push notification)", objectId.AbsoluteUri);
                        // true marks the document as checked out by someone else; the undo case
                        // below publishes false.
                        _messageHub.Publish(new DocumentLockStatusChangedEvent(objectId, true));
                    }
                    else if (changeType == DocumentMetaDataChangeType.documentUndoCheckOut)
                    {
                        _log.LogDebug("Document {0} unlocked by another user (push notification)", objectId.AbsoluteUri);
                        _messageHub.Publish(new DocumentLockStatusChangedEvent(objectId, false));
                    }

                    // The offline copy takes precedence. When the document is offline, only the
                    // offline refresh is sent and the recent entry is not touched.
                    if (_offlineFileStore.Get(objectId) != null)
                    {
                        _commandProcessor.Send(new RefreshOfflineDocumentCommand(objectId));
                        return;
                    }
                    var recentDocument = _recentFileStore.Get(objectId);
                    if (recentDocument != null)
                    {
                        // Unlike the content-upload path, this refresh passes the recent entry's
                        // delete link along with its opened time.
                        _commandProcessor.Send(new RefreshRecentDocumentCommand(objectId, recentDocument.OpenedAt, recentDocument.DeleteLink));
                    }
                    break;
                default:
                    _log.LogInformation("Ignoring MetaData change event as change " + changeType.ToString() + " to be ignored for uri " + objectId?.ToString());
                    break;
            }
        }

        /// <summary>
        /// The two lists are checked independently, so a document in both gets both removal
        /// commands. No traffic check applies to deletion.
        /// </summary>
        private void ProcessDocumentDeleted(Uri objectId)
        {
            if (_offlineFileStore.Get(objectId) != null)
            {
                _commandProcessor.Send(new DocumentRemoveOfflineCommand(objectId));
            }

            var recentDocument = _recentFileStore.Get(objectId);
            if (recentDocument != null)
            {
                _commandProcessor.Send(new DocumentRemoveRecentCommand(objectId, recentDocument.DeleteLink));
            }
        }

        /// <summary>
        /// objectId is looked up as an offline-entry URI, not a document URI, and the entry found
        /// supplies the document self link used in the events.
        /// </summary>
        private void ProcessOfflineItemDeleted(Uri objectId)
        {
            var offlineResource = _offlineFileStore.GetByOfflineUri(objectId);
            if (offlineResource == null)
            {
                _log.LogDebug("Ignoring, Cannot find documented removed from offline list " + objectId?.ToString());
                return;
            }
            // Removes the entry from the local store directly instead of sending a command. It
            // then publishes the removed entry and a UI event keyed by the document's self link.
            _offlineFileStore.RemoveOfflineFileByOfflineUri(objectId);
            _messageHub.Publish(new OfflineDocumentsRemovedEvent(new List<Common.Model.OfflineDocument> { offlineResource }));
            _log.LogDebug("Bookmark removed via push notification: {0}", offlineResource.DocumentSelfLink?.AbsoluteUri);
            _messageHub.Publish(new Data.Events.UIOfflineRemovedEvent(offlineResource.DocumentSelfLink));
        }

        /// <summary>
        /// The received URI goes straight into the command without any local lookup.
        /// </summary>
        private void ProcessOfflineItemCreated(Uri objectId)
        {
            _commandProcessor.Send(new OfflineItemAddedCommand(objectId));
        }

        /// <summary>
        /// Follows the same order as metadata changes: skip if the URI is in traffic, refresh the
        /// offline copy if present, otherwise refresh the recent entry.
        /// </summary>
        private void ProcessDocumentContentUploaded(Uri objectId)
        {
            if (_trafficCounter.IsUriInTraffic(objectId))
            {
                _log.LogDebug("Skipping refresh document {0} as it is already in traffic queue", objectId.AbsoluteUri);
                return;
            }
            if (_offlineFileStore.Get(objectId) != null)
            {
                _commandProcessor.Send(new RefreshOfflineDocumentCommand(objectId));
                return;
            }

            var recentDocument = _recentFileStore.Get(objectId);
            if (recentDocument != null)
            {
                // Passes null where the metadata path passes the recent entry's delete link.
                _commandProcessor.Send(new RefreshRecentDocumentCommand(objectId, recentDocument.OpenedAt, null));
            }

        }

        /// <summary>
        /// Rejects JSON that did not deserialize and any message type outside the enum. The
        /// comparison is case-sensitive, so "DocumentContentUploaded" is rejected.
        /// </summary>
        private bool IsValidMessage(string pushNotification, PushPublishMessage pushMessage)
        {
            if (pushMessage == null)
            {
                _log.LogInformation("Ignoring push message as can't convert message:" + pushNotification);
                return false;
            }
            if (!_validResponseNames.Any(msgType => msgType == pushMessage.messageType))
            {
                _log.LogInformation("Unrecognised message type {0} in notification {1}", pushMessage.messageType, pushNotification);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes every offline document whether or not the reconnect followed an error; the
        /// exception only changes the log line. Virtual so subclasses can replace the reconnect
        /// handling.
        /// </summary>
        public virtual void ProcessPushReconnect(Uri userOfflineLink, string userGetPartialSelfLink, Exception exception)
        {
            _log.LogDebug("ProcessPushReconnect hasError " + (exception != null));
            _commandProcessor.Send(new RefreshAllOfflineDocumentsCommand(userOfflineLink, true));
        }
    }
}
