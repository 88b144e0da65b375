/*
 * Reads the bundle's CFBundleVersion and describes the running macOS version with its bitness,
 * both captured once in the constructor for the installer's log header.
 */
using System;
using Foundation;

namespace Mac
{
	public class VersionProvider
	{
		public VersionProvider()
		{
			var appVersion = NSBundle.MainBundle.InfoDictionary.ValueForKey (new NSString ("CFBundleVersion")) as NSString;
			ApplicationFileVersion = appVersion.ToString ();
			OperatingSystemVersion = string.Format ("OSX {0} ({1})", NSProcessInfo.ProcessInfo.OperatingSystemVersionString, Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit");
		}

		public string ApplicationFileVersion { get; set; }
		public string OperatingSystemVersion { get; set; }		
	}
}
