/*
 * Command carrying one document self link, allowed to run while jittering; the link stays publicly
 * settable.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class DocumentUnLockCommand : Command
{
    public DocumentUnLockCommand(Uri documentSelfLink)
    {
        CanWorkWhileJittering = true;
        DocumentSelfLink = documentSelfLink;
    }

    public Uri DocumentSelfLink { get; set; }
}
