using System;
using System.IO;
using AppKit;
using Foundation;
using Velnelor.Desktop.Core.Abstractions;

namespace Velnelor.Desktop.Mac.UI.OSSpecific;

/// <summary>
/// Opens a local file with the workspace: .hn notes in Velnelor Note, every other file in the
/// application the system assigns to its type.
/// </summary>
public class FileOpener : IOpenFile
{
    private const string NoteExtension = ".hn";
    private const string NoteApplicationName = "Velnelor Note";

    public bool OpenFile(string path)
    {
        if (string.Equals(Path.GetExtension(path), NoteExtension, StringComparison.OrdinalIgnoreCase))
        {
            return NSWorkspace.SharedWorkspace.OpenFile(path, NoteApplicationName);
        }

        return NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromFilename(path));
    }
}
