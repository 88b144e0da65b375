/*
 * Command carrying a single document-viewed Uri, set at construction and read-only to outside
 * code.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class RegisterDocumentViewedActivityCommand : Command
{
    public RegisterDocumentViewedActivityCommand(Uri documentViewedUri)
    {
        DocumentViewedUri = documentViewedUri;
    }

    public Uri DocumentViewedUri { get; private set; }
}
