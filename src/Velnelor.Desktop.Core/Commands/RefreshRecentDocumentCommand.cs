/*
 * Command with a document Uri and the date it was added, both fixed at construction, plus a
 * nullable delete Uri that can be reassigned later.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class RefreshRecentDocumentCommand : Command
{
    public RefreshRecentDocumentCommand(Uri documentUri, DateTime dateAdded, Uri? deleteUri)
    {
        DocumentUri = documentUri;
        DateAdded = dateAdded;
        DeleteUri = deleteUri;
    }

    public Uri DocumentUri { get; private set; }
    public DateTime DateAdded { get; private set; }
    public Uri? DeleteUri { get; set; }
}
