/*
 * Command carrying a single offline item Uri, publicly settable after construction.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class OfflineItemAddedCommand : Command
{
    public OfflineItemAddedCommand(Uri offlineItemUri)
    {
        OfflineItemUri = offlineItemUri;
    }

    public Uri OfflineItemUri { get; set; }
}
