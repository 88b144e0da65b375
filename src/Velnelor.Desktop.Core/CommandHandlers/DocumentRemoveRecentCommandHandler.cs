/*
 * Removes a document from the user's recent list on the server and locally. The delete link comes
 * from the command or, failing that, from the stored recent record. If neither has one, the server
 * call is skipped but local removal still happens. RemoveFromLocal deletes the recent record and
 * removes content and metadata only when the document is not kept offline. It then publishes a UI
 * event, and it also runs when the base class reports the document as deleted or access as denied.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.TinyMessages.UIEvent;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Events;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class DocumentRemoveRecentCommandHandler : RetryableHandler<DocumentRemoveRecentCommand>
{
    private readonly IRecentFileStore _recentFileStore;
    private readonly IVelnelorApiFacade _apiFacade;
    private readonly ILogger _log;
    private readonly IMessageHub _tinyMessengerHub;
    private readonly IContentManager _contentManager;
    private readonly ILocalEventStore _localEventStore;
    private readonly IOfflineFileStore _offlineFileStore;

    public DocumentRemoveRecentCommandHandler(IRecentFileStore recentFileStore, IVelnelorApiFacade apiFacade, IMessageHub tinyMessengerHub,
        IContentManager contentManager, ILocalEventStore localEventStore, IVelnelorDesktopLogger logger, IConfiguration configuration, IOfflineFileStore offlineFileStore) : base(logger, configuration)
    {
        _recentFileStore = recentFileStore;
        _apiFacade = apiFacade;
        _tinyMessengerHub = tinyMessengerHub;
        _contentManager = contentManager;
        _localEventStore = localEventStore;
        _offlineFileStore = offlineFileStore;
        _log = logger.GetLog<DocumentRemoveRecentCommandHandler>();
    }

    protected override void OnExecute(DocumentRemoveRecentCommand command)
    {
        _log.LogDebug("Removing recent document {0}", command.DocumentSelfLink);

        var deleteLink = command.DeleteUri;

        if (deleteLink == null)
        {
            _log.LogDebug("Recent Delete Uri not available on commnad. Trying to read from local store");

            var item = _recentFileStore.Get(command.DocumentSelfLink);

            // A missing record and a record without a delete link are treated the same way: the
            // case is only logged.
            if(item == null || item.DeleteLink == null)
            {
                _log.LogInformation("Unable to remove recent document as delete link is not valid");
            }
            else
            {
                deleteLink = item.DeleteLink;
            }
        }

        // Null here means neither source had a link, so the server keeps its recent entry while
        // the local one is still removed.
        if(deleteLink != null)
        {
            _apiFacade.RecentRemove(deleteLink);
        }

        RemoveFromLocal(command);        
    }

    protected override void OnVelnelorDeletedException(DocumentRemoveRecentCommand command)
    {
        RemoveFromLocal(command);
    }

    protected override void OnVelnelorPermissionException(DocumentRemoveRecentCommand command)
    {
        RemoveFromLocal(command);
    }

    private void RemoveFromLocal(DocumentRemoveRecentCommand command)
    {
        _recentFileStore.Delete(command.DocumentSelfLink);
        // Content stays while an offline record exists for the document, matching the check in the
        // offline removal handler.
        if(_offlineFileStore.Get(command.DocumentSelfLink) == null)
        {
            _contentManager.DeleteDocumentAndMetaDataIfNoEvents(command.DocumentSelfLink, _localEventStore);
        }

        _tinyMessengerHub.Publish(new UIRecentRemovedEvent(command.DocumentSelfLink));
    }
}
