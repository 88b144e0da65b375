/*
 * Command describing one file change: a self link, the local file path, the FileSystemEventType of
 * the change and when it happened. Every property stays publicly settable, and jittering keeps the
 * base default of false.
 */
using System;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class UploadVersionCommand : Command
{
    public UploadVersionCommand(Uri selfLink, string filePath, FileSystemEventType changeType, DateTime changeDateTime)
    {
        SelfLink = selfLink;
        FilePath = filePath;
        ChangeType = changeType;
        ChangeDateTime = changeDateTime;
    }

    public string FilePath { get; set; }
    public FileSystemEventType ChangeType { get; set; }
    public DateTime ChangeDateTime { get; set; }
    public Uri SelfLink { get; set; }
}
