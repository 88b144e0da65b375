/*
 * Command carrying a document Uri plus its title, content type, workspace title and extension
 * strings, all set once in the constructor and private to change afterwards. It leaves
 * CanWorkWhileJittering at the base default of false.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class AddRecentItemCommand : Command
{
    public AddRecentItemCommand(Uri documentUri, String title, String contentType, String workspaceTitle, String extension)
    {
        DocumentUri = documentUri;
        Title = title;
        ContentType = contentType;
        WorkspaceTitle = workspaceTitle;
        Extension = extension;
    }

    public Uri DocumentUri { get; private set; }
    public string Title { get; private set; }
    public string ContentType { get; private set; }
    public string WorkspaceTitle { get; private set; }
    public string Extension { get; private set; }
}
