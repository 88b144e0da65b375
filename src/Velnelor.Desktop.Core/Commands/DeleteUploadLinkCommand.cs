/*
 * Command pairing a document self link with an upload link, both fixed at construction; it may run
 * while jittering.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class DeleteUploadLinkCommand : Command
{
    public DeleteUploadLinkCommand(Uri selfLink, Uri uploadLink)
    {
        CanWorkWhileJittering = true;

        SelfLink = selfLink;
        UploadLink = uploadLink;
    }

    public Uri SelfLink { get; private set; }
    public Uri UploadLink { get; private set; }
}
