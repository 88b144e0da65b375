/*
 * Runs a one-shot installer that does its whole job as soon as the window loads, then quits.
 * WindowDidLoad drives the sequence: stop running Velnelor apps, note whether an earlier install
 * exists, read its appSettings, copy both app bundles from the installer's Contents/dist into
 * /Applications, merge the saved settings into the new config, and open the installed app. Each
 * step logs through one FileLogger whose report file is named from the start time, and status text
 * and progress go to two nib outlets. Any exception ends the sequence and is logged and shown in a
 * modal alert, and the installer quits either way.
 */
using System;

using Foundation;
using AppKit;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace Mac
{
	[Register ("MainWindow")]
	public class MainWindow : NSWindow
	{
		public MainWindow (IntPtr handle) : base (handle){}

		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder){}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}

	[Register ("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
		/// <summary>
		/// Set by DetectUpgrade and read by BackupConfiguration and RestoreConfiguration, so it
		/// must be assigned before either of them runs.
		/// </summary>
		private bool _isUpgrade;
		/// <summary>
		/// Holds the appSettings pairs read from the old config before the copy overwrites it; it
		/// stays empty on a fresh install.
		/// </summary>
		private Dictionary<string, string> oldSettings = new Dictionary<string, string>();
		/// <summary>
		/// Old values for these keys are never carried over, so the new config keeps its own values
		/// for them.
		/// </summary>
		private static List<string> _ignoredConfigurationKeys = new List<string> { "ClientId", "AutoUpdateLocation", "AnalyticsKey", "SupportUri", "UserAgent" };

		private FileLogger _logger = new FileLogger();

		public MainWindowController (IntPtr handle) : base (handle){}

		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder){}

		/// <summary>
		/// Loads the window from the nib named MainWindow; AppDelegate creates the controller
		/// through this constructor.
		/// </summary>
		public MainWindowController () : base ("MainWindow") 
		{			
		}

		[Outlet]
		NSText Status { get; set; }

		[Outlet]
		NSProgressIndicator Progress { get; set; }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		public override void WindowDidLoad ()
		{
			// The yyyyMMddHHmmss stamp gives each run its own report file under
			// ~/Library/Logs/Velnelor/Velnelor.
			var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Logs", "Velnelor", "Velnelor", $"install-report-{DateTime.Now.ToString("yyyyMMddHHmmss")}.log");
			base.WindowDidLoad ();

			try
			{
				// The logger is set up before any other step, so every later step, and the catch
				// block too, can write to the report.
				_logger.Init(logPath);
				var version = new VersionProvider();

				_logger.Write($"Velnelor Desktop Installer. Version {version.ApplicationFileVersion}");
				_logger.Write($"Target Operating System : {version.OperatingSystemVersion}");
				_logger.Write("Pre-install checks starting.");
				Status.Value = "Performing checks ...";
				Progress.DoubleValue = 0;

				// Order matters: running copies are killed before the bundles are deleted, and the
				// upgrade is detected before PerformInstall recreates /Applications/Velnelor.app,
				// which would otherwise always count as an upgrade.
				DetectAndExitRunningApps ();
				DetectUpgrade ();
				BackupConfiguration ();

				_logger.Write("Pre-install checks completed.");
				_logger.Write("Main installation starting.");

				Status.Value = "Copying velnelor files ...";
				Progress.DoubleValue = 10;
				PerformInstall ();

				_logger.Write("Main installation completed.");
				_logger.Write("Post-install checks starting.");

				Status.Value = "Finalising installation ...";
				RestoreConfiguration ();
				Progress.DoubleValue = 90;
				LaunchVelnelor ();
				Progress.DoubleValue = 100;

				_logger.Write("Post-install checks completed.");
			}
			catch (Exception ex) 
			{
				_logger.Write("Unable to complete Velnelor Installation", true);
				_logger.Write(ex.Message, true);
				_logger.Write(ex.StackTrace, true);
				ShowFailureMessage ();
			}

			// Reached after success or after the failure alert is dismissed, so the installer ends
			// after a single attempt.
			QuitInstaller ();
		}

		/// <summary>
		/// Recursively copies a directory tree after deleting any existing destination, so the
		/// result holds only the source's files. Files are copied without overwriting, and that
		/// cannot clash because the destination was just emptied.
		/// </summary>
		void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{
			_logger.Write($"Copying Directory From : {sourceDirName}, To : {destDirName}, CoptySubFolders : {copySubDirs}");

			DirectoryInfo dir = new DirectoryInfo(sourceDirName);
			DirectoryInfo[] dirs = dir.GetDirectories();
			if (!dir.Exists) 
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "+ sourceDirName);
			}

			// clear out dest folder if it exitsts
			if (Directory.Exists(destDirName)) {
				_logger.Write($"Destination directory already exists. Deleteing {destDirName}");
				// The recursive delete removes the previously installed bundle entirely, including
				// files the new version no longer ships.
				Directory.Delete (destDirName, true);
			}

			// If the destination directory doesn't exist, create it.
			_logger.Write($"Creating destination directory {destDirName}");
			Directory.CreateDirectory(destDirName);        

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string temppath = Path.Combine(destDirName, file.Name);
				_logger.Write($"Copying File From : {file.Name}, To : {temppath}");
				file.CopyTo(temppath, false);
			}

			// If copying subdirectories, copy them and their contents to new location.
			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					string temppath = Path.Combine(destDirName, subdir.Name);
					// copySubDirs is passed on, so true copies the whole tree; each child
					// destination sits inside a freshly created folder, so nothing is deleted at
					// that level.
					DirectoryCopy(subdir.FullName, temppath, copySubDirs);
				}
			}
		}		

		private void PerformInstall()
		{
			// The installer's own .app bundle is the source, and the apps to install are packaged
			// inside it under Contents/dist.
			DirectoryInfo source = new DirectoryInfo (NSBundle.MainBundle.BundlePath);

			_logger.Write($"Installation Source : {source}");

			var distSubFolder = "Contents/dist";
			var velnelorSrcFolder = Path.Combine(source.FullName, distSubFolder, "Velnelor.app");
			DirectoryCopy (velnelorSrcFolder, "/Applications/Velnelor.app", true);

			// Progress midway, after the main app is copied, between the 10 set before the install
			// and the 90 set after the config merge.
			Progress.DoubleValue = 50;

			var velnelorNoteSrcFolder = Path.Combine(source.FullName, distSubFolder, "Velnelor Note.app");
			DirectoryCopy (velnelorNoteSrcFolder, "/Applications/Velnelor Note.app", true);
		}

		void LaunchVelnelor()
		{
			_logger.Write("Launching Velnelor App");
			// A non-zero exit from open throws, because critical defaults to true, and that sends
			// the run to the failure alert.
			RunCommand (command: "open", parameters: "/Applications/Velnelor.app");
		}

		/// <summary>
		/// Starts an external process and blocks until it exits; a non-zero exit code is written to
		/// the console and, when critical, thrown as an ApplicationException.
		/// </summary>
		void RunCommand(string command, string parameters, string workingDirectory = null, bool critical = true)
		{
			var proc = new Process();
			proc.StartInfo.FileName = command;
			proc.StartInfo.RedirectStandardOutput = true;
			proc.StartInfo.UseShellExecute = false;
			proc.StartInfo.WorkingDirectory = workingDirectory;
			proc.StartInfo.Arguments = parameters;
			proc.Start();
			proc.WaitForExit();
			if (proc.ExitCode != 0) 
			{
				var msg = $"Command {command}{parameters} Returned : {proc.ExitCode}";
				Console.WriteLine (msg);
				if (critical) 
				{
					throw new ApplicationException (msg);
				}
			}
		}

		void ShowFailureMessage(string msg = null)
		{
			var infoText = "Unable to complete installation. Please make sure you have sufficient permissions to install applications and exit all velnelor applications before installing.";
			// A non-blank msg replaces the default text; the only caller passes none, so the
			// permissions hint is what users see.
			if (!string.IsNullOrWhiteSpace (msg)) infoText = msg;
			var alert = new NSAlert {
				MessageText = "Velnelor Installer",
				InformativeText = infoText,
				AlertStyle = NSAlertStyle.Critical
			};
			// RunModal blocks until the user dismisses the alert, which holds QuitInstaller back
			// until then.
			alert.RunModal ();
		}

		void DetectAndExitRunningApps()
		{
			_logger.Write("Detect and terminate Running velnelor applications");
			var appName = "Velnelor";
			var noteAppName = "Velnelor Note";
			// Matches by process name, so only processes named exactly "Velnelor" or "Velnelor Note"
			// are killed; Kill is not awaited.
			var velnelorProcess = Process.GetProcessesByName (appName);
			var noteProcess = Process.GetProcessesByName (noteAppName);
			foreach (var process in velnelorProcess)
			{
				_logger.Write($"Killing process id : {process.Id}, name : {process.ProcessName}");
				process.Kill ();
			}

			foreach (var process in noteProcess)
			{
				_logger.Write($"Killing process id : {process.Id}, name : {process.ProcessName}");
				process.Kill ();
			}
		}

		void QuitInstaller()
		{
			// Ends the installer application; WindowDidLoad calls it once at the end, whatever the
			// outcome.
			NSApplication.SharedApplication.Terminate(this);
		}

		void DetectUpgrade()
		{
			_logger.Write("Detecting Upgrade");
			// Only the main bundle's presence decides an upgrade; the Note app is not checked.
			_isUpgrade = Directory.Exists ("/Applications/Velnelor.app");

			if (_isUpgrade)
			{
				_logger.Write("Upgrade found.");
			}
			else
			{
				_logger.Write("Upgrade not found.");
			}
		}

		void BackupConfiguration()
		{
			if (_isUpgrade)
			{
				// Read before PerformInstall, because the copy deletes the old bundle together
				// with this config.
				oldSettings = GetAppSettingsFromConfigFile ("/Applications/Velnelor.app/Contents/MonoBundle/Velnelor.exe.config");
			}
		}

		/// <summary>
		/// For each key saved from the old config that also exists in the new one and is not
		/// ignored, writes the old value into the new file. Example: old {A=1, B=2, ClientId=x} and
		/// new {A=9, ClientId=y} give A=1, ClientId stays y, and B is dropped because the new
		/// config lacks it.
		/// </summary>
		void RestoreConfiguration()
		{
			if (_isUpgrade)
			{
				var newSettings = new Dictionary<string, string>();
				var configPath = "/Applications/Velnelor.app/Contents/MonoBundle/Velnelor.exe.config";
				var existingSettings = GetAppSettingsFromConfigFile (configPath);
				foreach (var key in oldSettings.Keys)
				{
					if (existingSettings.ContainsKey (key) && !_ignoredConfigurationKeys.Contains (key))
					{
						newSettings.Add (key, oldSettings [key]);
					}
				}

				// The new file is loaded as XML so that only the matching value attributes are
				// edited before the whole document is written back.
				var x = XDocument.Load (configPath);
				var xAppSettings = x.Descendants ("appSettings").Descendants ().ToList ();
				foreach (var k in newSettings.Keys)
				{
					// SingleOrDefault throws if two entries share the key; a key with no matching
					// element is skipped.
					var orig = xAppSettings.SingleOrDefault (e => e.Attribute ("key").Value == k);
					if (orig != null) 
					{
						orig.Attribute ("value").Value = newSettings [k];
					}
				}
				x.Save (configPath);
			}
		}

		/// <summary>
		/// Flattens every element under appSettings into key-to-value pairs; an element missing key
		/// or value, or a repeated key, makes Single or ToDictionary throw.
		/// </summary>
		private Dictionary<string, string> GetAppSettingsFromConfigFile(string configFilePath)
		{
			_logger.Write("Backing up configuration from file " + configFilePath);
			var configSettings = XDocument.Load (configFilePath);
			var appSettings = configSettings.Descendants ("appSettings").Descendants ().ToDictionary (m => m.Attributes ("key").Single ().Value, n => n.Attributes ("value").Single ().Value);
			return appSettings;
		}

		/// <summary>
		/// Hides the base Window property behind a cast to MainWindow; AppDelegate uses it to show
		/// the window.
		/// </summary>
		public new MainWindow Window {
			get { return (MainWindow)base.Window; }
		}
	}
}
