/*
 * Command with a document self link set at construction and an optional offline self link that
 * stays null until assigned; runs while jittering.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class DocumentRemoveOfflineCommand : Command
{
    public DocumentRemoveOfflineCommand(Uri documentSelfLink)
    {
        CanWorkWhileJittering = true;
        DocumentSelfLink = documentSelfLink;
    }

    public Uri DocumentSelfLink { get; set; }
    public Uri? OfflineSelfLink { get; set; }
}
