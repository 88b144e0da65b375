/*
 * Captures at construction the app's build number from the main bundle's CFBundleVersion entry and
 * the operating system version text prefixed with "OSX ".
 */
using Foundation;
using Velnelor.Desktop.Common.Abstractions;

namespace Velnelor.Desktop.MacUI;

public class VersionProvider : IVersionProvider
{
    public VersionProvider()
    {
        var infoDictionary = NSBundle.MainBundle.InfoDictionary;
        var value = infoDictionary.ValueForKey(new NSString("CFBundleVersion"));
        var nsValue = value as NSString;
        ApplicationFileVersion = nsValue.ToString();
        OperatingSystemVersion = $"OSX {NSProcessInfo.ProcessInfo.OperatingSystemVersionString}";
    }

    public string ApplicationFileVersion { get; set; }
    public string OperatingSystemVersion { get; set; }
}
