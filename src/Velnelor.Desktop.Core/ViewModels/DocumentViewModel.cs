/*
 * Holds the data shown for one document in the desktop UI. Callers fill the plain properties, and
 * read-only properties derive values from them: formatted dates and size, lock-owner initials, an
 * element id from SelfUri, lock and unlock availability, traffic state, and an icon CSS class
 * chosen from the file extension.
 */
using System.Collections.Generic;
using Velnelor.Desktop.Core.Extensions;

namespace Velnelor.Desktop.Core.ViewModels
{
	public class DocumentViewModel
	{
		/// <summary>
		/// Class names callers can assign to StatusClass; nothing here checks StatusClass against
		/// them.
		/// </summary>
		public const string StatusClassLocked = "lock";
		public const string StatusClassRecent = "recent";
		public const string StatusClassOffline = "offline";
		public const string StatusClassPreviewOnly = "previewOnly";
		public const string StatusClassDeletedOnServer = "deletedOnServer";

		public string SelfUri { get; set; }

		public string Title { get; set; }

		public string ContentFileName { get; set; }

		public string Version { get; set; }

		public string Workspace { get; set; }

		public long LastUpdatedDate { get; set; }

		public string RecentlyOpened { get { return RecentlyOpenedDate.ToDateTimeStringUI(); } }

		public string WebLink { get; set; }

		public string ContentType { get; set; }

		public bool IsLocked { get; set; }

		public string LockOwnerName { get; set; }

		public string LockOwnerSelfLink { get; set; }

		public string LockOwnerAvatarLink { get; set; }

		public string LockedLink { get; set; }

		public string UnlockLink { get; set; }

		public string LockCreateLink { get; set; }

		public long SizeBytes { get; set; }

		public string SizeString => SizeBytes.ToFileSizeAsString();

		public string Author { get; set; }

		public string LastUpdatedAvatarLink { get; set; }

		public string LastUpdatedLink { get; set; }

		public string Owner { get; set; }

		public string OwnerAvatarLink { get; set; }

		public string OwnerLink { get; set; }

		public bool IsReadOnly { get; set; }

		public bool IsViewerOnlineOnly { get; set; }

		public long RecentlyOpenedDate { get; set; }

		public string Extension { get; set; }

		public string LockOwnerInitials { get { return LockOwnerName.GetInitialsFrom(); } }

		public string LockOwnerAvatarPath { get; set; }
		/// <summary>
		/// Unlocking needs a locked document and an unlock link, and locking needs an unlocked
		/// document and a lock-create link. A missing link therefore hides the action even when the
		/// lock state allows it.
		/// </summary>
		public bool CanUnlock { get { return IsLocked && !string.IsNullOrEmpty(UnlockLink); } }
		public bool CanLock { get { return !IsLocked && !string.IsNullOrEmpty(LockCreateLink); } }
		public string LastUpdated { get { return LastUpdatedDate.ToDateTimeStringUI(); } }
		public string LastUpdatedAvatarPath { get; set; }

		public string FileIconClass { get { return GetClassFromExtension(Extension); } }

		public string OwnerAvatarPath { get; set; }

		/// <summary>
		/// Converts SelfUri into the id used in the UI through ToUIUriId.
		/// </summary>
		public string SelfUriId { get { return SelfUri.ToUIUriId(); } }

		public string TrafficDirectionText { get; set; }

		/// <summary>
		/// A document counts as in traffic whenever a non-blank direction text is set.
		/// </summary>
		public bool InTraffic { get { return !string.IsNullOrWhiteSpace(TrafficDirectionText); } }

		/// <summary>
		/// Maps lower-case dotted extensions to icon categories. GetClassFromExtension appends
		/// IconSuffix to the value found.
		/// </summary>
		private readonly Dictionary<string, string> _dictionaryExenstions = new Dictionary<string, string>{
			{".xls", "excel"},
			{".xlsx","excel"},
			{".xlsm","excel"},
			{".ods","excel"},
			{".sxc","excel"},
			{".csv","excel"},
			{".tsv","excel"},
			{".doc","document"},
			{".docx","document"},
			{".odt","document"},
			{".sxw","document"},
			{".mpp","document"},
			{".bmp","image"},
			{".gif","image"},
			{".png","image"},
			{".jpg","image"},
			{".jpeg","image"},
			{".pcx","image"},
			{".psd","image"},
			{".tif","image"},
			{".eps","image"},
			{".ai","image"},
			{".ico","image"},
			{".indd","image"},
			{".wav","audio"},
			{".mp3","audio"},
			{".aif","audio"},
			{".aac","audio"},
			{".au","audio"},
			{".mid","audio"},
			{".m4u","audio"},
			{".wma","audio"},
			{".ra","audio"},
			{".m4a","audio"},
			{".mpg","video"},
			{".mov","video"},
			{".asf","video"},
			{".wmv","video"},
			{".avi","video"},
			{".flv","video"},
			{".3gp","video"},
			{".mp4","video"},
			{".m4v","video"},
			{".ppt","powerpoint"},
			{".pptx","powerpoint"},
			{".odp","powerpoint"},
			{".sxi","powerpoint"},
			{".zip","archive"},
			{".tar","archive"},
			{".7zip","archive"},
			{".txt","text"},
			{".rtf","text"},
			{".dwg","cad"},
			{".pdf","pdf"},
			{".html","html"},
			{".htm","html"},
			{".css","css"},
			{".hn","note"}
		};

		private const string IconSuffix = "-icon";

		/// <summary>
		/// Adds a missing leading dot and lower-cases the extension before lookup, so "DOCX" and
		/// ".docx" both give "document-icon". A blank or unlisted extension gives "bin-icon".
		/// </summary>
		private string GetClassFromExtension(string extension)
		{
			if (string.IsNullOrWhiteSpace(extension))
			{
				return "bin" + IconSuffix;
			}

			if (!extension.StartsWith("."))
			{
				extension = "." + extension;
			}

			extension = extension.ToLower();

			if (!_dictionaryExenstions.ContainsKey(extension))
			{
				return "bin" + IconSuffix;
			}

			return _dictionaryExenstions[extension] + IconSuffix;
		}

		public string Age { get; set; }

		public string ItemType { get; set; }

		public bool IsDeletedOnServer { get; set; }

		public string RecentDeleteLink { get; set; }

		public bool CanBeOffline { get; set; }

		public bool IsOffline { get; set; }
		public string StatusClass { get; set; }
		public bool IsRecent { get; set; }
	}
}
