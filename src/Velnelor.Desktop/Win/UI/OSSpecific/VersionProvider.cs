using System;
using System.Diagnostics;
using Velnelor.Desktop.Common.Abstractions;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// The file version of the running executable, and the Windows version, e.g. "Windows 10.0.22631.0".
/// </summary>
public class VersionProvider : IVersionProvider
{
    public string ApplicationFileVersion { get; } = FileVersionInfo.GetVersionInfo(Environment.ProcessPath!).FileVersion;
    public string OperatingSystemVersion { get; } = $"Windows {Environment.OSVersion.Version}";
}
