using System;
using System.IO;

namespace Velnelor.Desktop.Common.Model
{
    public static class DocumentExtension
    {
        /// <summary>
        /// The extension of the file name with its dot, e.g. ".docx"; empty when there is none.
        /// </summary>
        public static string FileNameExtension(this DesktopFile file)
        {
            var name = file.FileName ?? file.ContentFileName;
            return string.IsNullOrEmpty(name) ? string.Empty : Path.GetExtension(name);
        }

        public static string FolderPath(this DesktopFile file)
        {
            return string.IsNullOrEmpty(file.FilePath) ? null : Path.GetDirectoryName(file.FilePath);
        }

        /// <summary>
        /// True when the download finished: the file has a path, a size at download and exists.
        /// </summary>
        public static bool IsValidInstore(this DesktopFile file)
        {
            return !string.IsNullOrEmpty(file.FilePath) && file.SizeInBytesOnDiskOnDownload > 0 && File.Exists(file.FilePath);
        }

        /// <summary>
        /// The server offers a create-version link only to users who may save a new version.
        /// </summary>
        public static bool IsFileWritable(this Document document)
        {
            return document.CreateVersionLink != null;
        }

        public static bool IsLocked(this Document document)
        {
            return document.Lock != null;
        }

        public static Uri UnlockLink(this Document document)
        {
            return document.Lock?.DeleteLink;
        }
    }
}
