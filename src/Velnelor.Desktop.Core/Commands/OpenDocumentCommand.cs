/*
 * Command naming a document Uri and whether to open it read-only; both are fixed at construction,
 * and the command may run while jittering.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class OpenDocumentCommand : Command
{
    public OpenDocumentCommand(Uri documentUri, Boolean readOnly)
    {
        CanWorkWhileJittering = true;
        DocumentUri = documentUri;
        ReadOnly = readOnly;
    }

    public Uri DocumentUri { get; private set; }
    public bool ReadOnly { get; private set; }
}
