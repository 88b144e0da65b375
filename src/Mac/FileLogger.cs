/*
 * Appends timestamped INFO or ERROR lines to a log file; Write does nothing until Init supplies a
 * non-blank path, and it creates the file's folder when needed.
 */
using System;
using System.IO;

namespace Mac
{
	public class FileLogger
	{
		private string _logPath = "";

		public void Init(string logPath)
		{
			_logPath = logPath;
		}

		public void Write(string message, bool isError = false)
		{
			if (!string.IsNullOrWhiteSpace (_logPath))
			{
				var dir = Path.GetDirectoryName (_logPath);
				if (!Directory.Exists (dir))
				{
					Directory.CreateDirectory (dir);
				}
				File.AppendAllText (_logPath, $"{DateTime.Now.ToString("d/M/yyyy H:mm:ss.fff")} - {(isError ? "ERROR" : "INFO")} - {message}{Environment.NewLine}");
			}
		}
	}
}
