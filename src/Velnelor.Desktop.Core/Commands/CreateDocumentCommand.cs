/*
 * Command holding a create link, a local file path, and the title and extension of a new document,
 * all fixed once constructed.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class CreateDocumentCommand : Command
{
    public Uri CreateLink { get; private set; }
    public string FilePath { get; private set; }
    public string Title { get; private set; }
    public string Extension { get; private set; }

    public CreateDocumentCommand(Uri createLink, String filePath, String title, String extension)
    {
        // Overrides the base default of false, so this command may run while jittering.
        CanWorkWhileJittering = true;
        CreateLink = createLink;
        FilePath = filePath;
        Title = title;
        Extension = extension;
    }
}
