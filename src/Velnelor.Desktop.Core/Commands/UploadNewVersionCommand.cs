/*
 * Command carrying a self link, a create-version link, a local file path, and a title and
 * extension. Only SelfLink stays publicly settable; the rest are fixed at construction, and the
 * command may run while jittering.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class UploadNewVersionCommand : Command
{
    public UploadNewVersionCommand(Uri selfLink, Uri createVersionLink, string filePath, String title, String extension)
    {
        CanWorkWhileJittering = true;
        SelfLink = selfLink;
        CreateVersionLink = createVersionLink;
        FilePath = filePath;
        Title = title;
        Extension = extension;
    }

    public Uri SelfLink { get; set; }
    public Uri CreateVersionLink { get; private set; }
    public string FilePath { get; private set; }
    public string Title { get; private set; }
    public string Extension { get; private set; }
}
