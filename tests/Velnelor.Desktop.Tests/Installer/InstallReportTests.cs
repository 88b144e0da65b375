using Mac;

namespace Velnelor.Desktop.Tests.Installer;

/// <summary>
/// What of the installer runs here without touching the machine: the install report it writes
/// and the version it reads from Info.plist. The installation steps themselves write to
/// /Applications and end processes, so they are not run.
/// </summary>
public class InstallReportTests
{
    [Fact]
    public void TheReportRecordsTheInstallerVersionAndErrors()
    {
        var logPath = Path.Combine(Path.GetTempPath(), "velnelor-report-" + Guid.NewGuid().ToString("N"), "install-report.log");
        var logger = new FileLogger();
        logger.Init(logPath);

        logger.Write($"Velnelor Desktop Installer. Version {new VersionProvider().ApplicationFileVersion}");
        logger.Write("Unable to complete Velnelor Installation", true);

        var lines = File.ReadAllLines(logPath);
        Directory.Delete(Path.GetDirectoryName(logPath), true);
        Assert.EndsWith(" - INFO - Velnelor Desktop Installer. Version 1.0.0", lines[0]);
        Assert.EndsWith(" - ERROR - Unable to complete Velnelor Installation", lines[1]);
    }
}
