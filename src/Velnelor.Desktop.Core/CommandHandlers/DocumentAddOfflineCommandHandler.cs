/*
 * Adds a document to the user's offline list on the server. When the server answers 201 Created
 * with a Location header, it saves a local offline record for the document. An analytics event
 * naming where the action came from is saved first, before any server call. The document's details
 * come from the metadata store, and the record stores its links as absolute URI strings. When the
 * base class reports a conflict, OnVelnelorConflictException publishes an
 * OfflineFilesLimitReachedEvent instead of writing any record.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;
using System.Net;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class DocumentAddOfflineCommandHandler: RetryableHandler<DocumentAddOfflineCommand>
{
    private readonly IVelnelorApiFacade _velnelorApiFacade;
    private readonly IMetaDataStore _metaDataStore;
    private readonly IUserSettingStore _userSettingStore;
    private readonly IAnalyticStore _analyticStore;
    private readonly IOfflineFileStore _offlineFileStore;
    private readonly IMessageHub _messenger;


    private readonly ILogger _log;
    public DocumentAddOfflineCommandHandler(IVelnelorApiFacade velnelorApiFacade,
        IVelnelorDesktopLogger velnelorDesktopLogger,
        IConfiguration configuration,
        IMetaDataStore metaDataStore,
        IUserSettingStore userSettingStore,
        IAnalyticStore analyticStore,
        IOfflineFileStore offlineFileStore,
        IMessageHub messenger) : base(velnelorDesktopLogger, configuration)
    {
        _log = velnelorDesktopLogger.GetLog<DocumentAddOfflineCommandHandler>();
        _velnelorApiFacade = velnelorApiFacade;
        _metaDataStore = metaDataStore;
        _userSettingStore = userSettingStore;
        _analyticStore = analyticStore;
        _offlineFileStore = offlineFileStore;
        _messenger = messenger;
    }


    protected override void OnExecute(DocumentAddOfflineCommand command)
    {
        var user = _userSettingStore.Get();
        SaveAnalyticsEvent(command, user);

        var document = _metaDataStore.GetVelnelorDocumentFor(command.DocumentSelfLink);

        _log.LogDebug("Requesting offline {3} for document {0} file {1} from {2}", document.SelfLink, document.Title, document.LockCreateLink, user.OfflineLink.AbsoluteUri);

        // Sends the document's self link to the offline link held in the user's settings.
        var response =  _velnelorApiFacade.OfflineAdd(user.OfflineLink, document.SelfLink);

        if (response.StatusCode == HttpStatusCode.Created)
        {
            // Location holds the link of the new offline item and is kept as the record's
            // OfflineItemLink.
            var offlineItemLink = response.Location;

            if (!string.IsNullOrWhiteSpace(offlineItemLink))
            {
                // The store is read a second time, and the record is written only if the document
                // is still found there. The record's fields come from the first read.
                var doc = _metaDataStore.GetVelnelorDocumentFor(document.SelfLink);
                if (doc != null)
                {
                    _offlineFileStore.AddOrUpdateOfflineFile(new OfflineFileData
                    {
                        SelfLink = document.SelfLink.AbsoluteUri,
                        FileName = document.FileName,
                        FileExtension = document.Extension,
                        FileSize = document.Size,
                        OfflineItemLink = offlineItemLink,
                        WebLink = document.DocumentWebLink.AbsoluteUri
                    });
                }
            }
            else
            {
                _log.LogDebug("Unable to add file to offline list. Location header missing.");
            }
        }
        else
        {
            // Any status other than 201 is only logged. Nothing is stored and no exception is
            // raised here.
            _log.LogDebug("Unable to add file to offline list");
        }
    }

    protected override void OnVelnelorConflictException(DocumentAddOfflineCommand command)
    {
        // No local offline record is written in this case.
        _messenger.PublishAsync(new OfflineFilesLimitReachedEvent());
    }

    private void SaveAnalyticsEvent(DocumentAddOfflineCommand command, User user)
    {
        var actionSource = command.Bag.Get(BagPropertyName.ActionedFrom);

        // If the bag value is missing or not a valid FileEventActionedFrom value, TryParse fails.
        // actionedFrom then holds the enum's default value, which is still sent.
        _ = Enum.TryParse<FileEventActionedFrom>(actionSource, out var actionedFrom);
        var action = actionedFrom.JsonForAction();

        _analyticStore.SaveEvent(AnalyticEventType.FileAddBookmark, user, command.DocumentSelfLink, action);
    }
}
