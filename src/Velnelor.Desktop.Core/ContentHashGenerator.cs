/*
 * Computes a lowercase hexadecimal SHA-256 digest of a file's bytes, logging at debug level before
 * and after. The result is always 64 characters, two per digest byte.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core
{

	public class ContentHashGenerator
		: IContentHashGenerator
	{
		private readonly ILogger _log;

		public ContentHashGenerator(IVelnelorDesktopLogger logger)
		{
			_log = logger.GetLog<ContentHashGenerator>();
		}

		public string GetContentHash(string fileName)
		{
			_log.LogDebug("Start of content hash generation");
			
			string returnValue;
			using (SHA256 sha = SHA256.Create())
			{
				// FileShare.ReadWrite lets the file be hashed while another process still has it
				// open for reading or writing.
				using (var fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					returnValue = Convert.ToHexString(sha.ComputeHash(fileStream)).ToLowerInvariant();
				}
			}

			_log.LogDebug("End of content hash generation - " + returnValue);
			return returnValue;
		}
	}
}
