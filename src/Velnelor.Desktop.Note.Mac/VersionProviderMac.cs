/*
 * Reads the app and OS version strings once, at construction, for IVersionProvider.
 */
using System;
using Foundation;
using Velnelor.Desktop.Common.Abstractions;

namespace Velnelor.Desktop.Note.Mac
{
    public class VersionProviderMac: IVersionProvider
	{
        public VersionProviderMac()
        {
            NSString appVersion = new NSString("CFBundleVersion");
           // Looks up "CFBundleVersion" in the main bundle's Info.plist. The next line
           // dereferences the result, so the key must be present as a string.
           var val = NSBundle.MainBundle.InfoDictionary.ValueForKey(appVersion) as NSString;

            ApplicationFileVersion = val.ToString();
            // Gives "OSX <system version string> (64 bit)", or "32 bit" on a 32-bit OS.
            OperatingSystemVersion = $"OSX {NSProcessInfo.ProcessInfo.OperatingSystemVersionString} ({(Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit")})";

        }

        public string ApplicationFileVersion {get;set;}
        public string OperatingSystemVersion {get;set;}
	}
}
