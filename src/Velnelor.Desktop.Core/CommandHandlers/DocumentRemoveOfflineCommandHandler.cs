/*
 * Removes a document from the user's offline list on the server, then clears the local offline
 * record. The removal event is published before any server call. The server link comes from the
 * stored offline record when one exists and from the command otherwise. RemoveFromLocal also runs
 * when the base class reports the document as deleted or access as denied, so local state is
 * cleared even when the server call cannot succeed.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Events;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class DocumentRemoveOfflineCommandHandler: RetryableHandler<DocumentRemoveOfflineCommand>
{
    private readonly IVelnelorApiFacade _velnelorApiFacade;
    private readonly IOfflineFileStore _offlineFileStore;
    private readonly IMessageHub _messageHub;
    private readonly ILogger _log;
    private readonly IContentManager _contentManager;
    private readonly IRecentFileStore _recentFileStore;
    private readonly ILocalEventStore _localEventsStore;

    public DocumentRemoveOfflineCommandHandler(IVelnelorApiFacade velnelorApiFacade, IVelnelorDesktopLogger velnelorDesktopLogger,
        IConfiguration configuration,
        IOfflineFileStore offlineFileStore, IMessageHub messageHub, ILocalEventStore localEventsStore, IContentManager contentManager,
        IRecentFileStore recentFileStore) : base(velnelorDesktopLogger, configuration)
    {
        _log = velnelorDesktopLogger.GetLog<DocumentRemoveOfflineCommandHandler>();
        _velnelorApiFacade = velnelorApiFacade;
        _offlineFileStore = offlineFileStore;
        _messageHub = messageHub;
        _localEventsStore = localEventsStore;
        _contentManager = contentManager;
        _recentFileStore = recentFileStore;
    }


    protected override void OnExecute(DocumentRemoveOfflineCommand command)
    {
        // Published before the server call, so subscribers are told of the removal even if that
        // call throws.
        _messageHub.PublishAsync(new DocumentRemovedOfflineEvent(command.DocumentSelfLink, command.Bag.Get(BagPropertyName.ActionedFrom)));

        // SingleOrDefault throws if the store holds more than one record for this document.
        var offlineFile = _offlineFileStore.GetOfflineFiles().SingleOrDefault(f => f.DocumentSelfLink == command.DocumentSelfLink);
        if (offlineFile == null)
        {
            _log.LogWarning("Requested offline item removal {0} doesn't exist in store. Removing offline link from user's offline files", command.DocumentSelfLink);
            // With no local record, the command's own OfflineSelfLink is the only link available
            // for the server call.
            _velnelorApiFacade.OfflineRemove(command.OfflineSelfLink);
        }
        else
        {
            _log.LogDebug("Requesting remove offline item {0} file {1} from {2}", offlineFile.DocumentSelfLink, offlineFile.FileName, offlineFile.SelfLink.AbsoluteUri);
            _velnelorApiFacade.OfflineRemove(offlineFile.SelfLink);
        }

        // Runs only after OfflineRemove returns without throwing.
        RemoveFromLocal(command);
    }

    protected override void OnVelnelorDeletedException(DocumentRemoveOfflineCommand command)
    {
        RemoveFromLocal(command);
    }
    protected override void OnVelnelorPermissionException(DocumentRemoveOfflineCommand command)
    {
        RemoveFromLocal(command);
    }

    private void RemoveFromLocal(DocumentRemoveOfflineCommand command)
    {
        _offlineFileStore.RemoveOfflineFileByDocumentUri(command.DocumentSelfLink);
        // Content and metadata are kept while the document is still in the recent list. Otherwise
        // DeleteDocumentAndMetaDataIfNoEvents is called with the local event store.
        if (_recentFileStore.Get(command.DocumentSelfLink) == null)
        {
            _contentManager.DeleteDocumentAndMetaDataIfNoEvents(command.DocumentSelfLink, _localEventsStore);
        }

        // The UI event goes out after the local records have changed.
        _messageHub.Publish(new UIOfflineRemovedEvent(command.DocumentSelfLink));
    }
}
