using System;
using System.IO;

namespace Velnelor.Desktop.Common.Configuration
{
  /// <summary>
  /// Works out the operating system family from the runtime's report and, on Unix, from the folders
  /// it can see.
  /// </summary>
  public static class PlatformDetector
  {
    /// <summary>
    /// Attempt to workout the platform the client app is currently running on
    /// </summary>
    /// <returns>
    /// Returns the <see cref="PlatformTypes"></see> the software is running on
    /// </returns>
    public static PlatformTypes RunningPlatform()
    {
      switch (Environment.OSVersion.Platform)
      {
        case PlatformID.Unix:
          // Well, there are chances MacOSX is reported as Unix instead of MacOSX.
          // Instead of platform check, we'll do a feature checks (Mac specific root folders)
          if (Directory.Exists("/Applications") & Directory.Exists("/System") & Directory.Exists("/Users") & Directory.Exists("/Volumes"))
          {
            return PlatformTypes.Mac;
          }
          else
          {
            // A Unix system without the Mac root folders is treated as Linux.
            return PlatformTypes.Linux;
          }

        case PlatformID.MacOSX:
          return PlatformTypes.Mac;

        default:
          // Any platform not matched above counts as Windows.
          return PlatformTypes.Windows;
      }
    }
  }
}
