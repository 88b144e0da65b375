/*
 * Command pairing a document Uri, fixed at construction, with an offline item Uri that outside
 * code may still replace.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class OfflineDocumentCommand : Command
{
    public OfflineDocumentCommand(Uri documentUri, Uri offlineItemUri)
    {
        DocumentUri = documentUri;
        OfflineItemUri = offlineItemUri;
    }

    public Uri DocumentUri { get; private set; }
    public Uri OfflineItemUri { get; set; }
}
