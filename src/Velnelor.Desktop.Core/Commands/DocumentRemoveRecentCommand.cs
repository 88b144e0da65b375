/*
 * Command carrying a document self link and a delete Uri, both publicly settable after
 * construction, and allowed to run while jittering.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class DocumentRemoveRecentCommand : Command
{
    public DocumentRemoveRecentCommand(Uri documentSelfLink, Uri deleteUri)
    {
        CanWorkWhileJittering = true;
        DocumentSelfLink = documentSelfLink;
        DeleteUri = deleteUri;
    }

    public Uri DocumentSelfLink { get; set; }
    public Uri DeleteUri { get; set; }
}
