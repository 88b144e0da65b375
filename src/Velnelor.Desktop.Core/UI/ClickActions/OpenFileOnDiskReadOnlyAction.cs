/*
 * Click action that opens a document's latest local file through the document opener, using the
 * overload that takes the stored local event store, in read-only mode.
 */
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Data;
using System;

namespace Velnelor.Desktop.Core.UI.ClickActions;

public class OpenFileOnDiskReadOnlyAction : OpenFileActionBase
{
    private readonly ILocalEventStore _localEventStore;
    private readonly IOpenDocument _documentOpener;

    public OpenFileOnDiskReadOnlyAction(IOpenDocument documentOpener,ILocalEventStore localEventStore,
        Uri documentSelfLink, Document document, DesktopFile latestDesktopFile)
        : base(documentSelfLink, document, latestDesktopFile)
    {
        _localEventStore = localEventStore;
        _documentOpener = documentOpener;
    }
    
    public override void Execute()
    {
        // The final true goes to the openingReadOnly parameter; Document and LatestDesktopFile are
        // read at click time, because their setters may have replaced them.
        _documentOpener.OpenDocument(LatestDesktopFile, Document, _localEventStore, true);
    }
}
