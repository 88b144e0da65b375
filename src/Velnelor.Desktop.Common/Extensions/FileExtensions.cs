/*
 * Small path and file-name string helpers, two of which return their blank input unchanged.
 */
using System.Text.RegularExpressions;

namespace Velnelor.Desktop.Common.Extensions
{
    public static class FileExtensions
    {
        public static string ToFolderPath(this string filePath)
        {
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                return Path.GetDirectoryName(filePath);
            }
            // Null, empty or whitespace input returns an empty string instead of calling Path.
            return string.Empty;
        }

        public static string StripInvalidFileChars(this string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }
            // Builds one character class from every invalid file-name character, escaped so regex
            // metacharacters among them are taken literally; each match is removed.
            var regex = string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidFileNameChars())));
            fileName = Regex.Replace(fileName, regex, string.Empty);
            return fileName;
        }

        public static string EllipsizeWhenLongerThan(this string s, int maxLength)
        {
            var ellipsized = s;
            // Strings up to maxLength + 2 characters are unchanged; with maxLength 10, a
            // 15-character string becomes its first 5 and last 5 characters around "...", 13 in
            // all.
            if (s.Length > maxLength + 2)
            {
                ellipsized = s.Substring(0, maxLength / 2) + "..." + s.Substring(s.Length - maxLength / 2);
            }
            return ellipsized;
        }

        public static bool IsDirectory(this string path)
        {
            return Directory.Exists(path);
        }
        
    }
}
