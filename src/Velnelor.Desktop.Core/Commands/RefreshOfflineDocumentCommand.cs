/*
 * Command carrying one document Uri, fixed at construction, with jittering left at the base
 * default.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class RefreshOfflineDocumentCommand : Command
{
    public RefreshOfflineDocumentCommand(Uri documentUri)
    {
        DocumentUri = documentUri;
    }

    public Uri DocumentUri { get; private set; }
}
