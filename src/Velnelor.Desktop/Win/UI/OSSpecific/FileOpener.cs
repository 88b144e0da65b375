using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Opens a file in the application Windows associates with its type. False when Windows cannot
/// open it (no such file, or no application for the type).
/// </summary>
public class FileOpener : IOpenFile
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<FileOpener>();

    public bool OpenFile(string path)
    {
        try
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return true;
        }
        catch (Win32Exception ex)
        {
            _log.LogError(ex, "Could not open {Path}", path);
            return false;
        }
    }
}
