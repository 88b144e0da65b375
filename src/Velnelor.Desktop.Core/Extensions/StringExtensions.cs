/*
 * Display helpers for strings and sizes: initials from a name, human-readable byte counts, and
 * file names without their extension.
 */
using System;
using System.IO;
using System.Linq;

namespace Velnelor.Desktop.Core.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Splits on spaces only and drops empty entries, so "alpha  beta" gives "ab"; tabs or hyphens
    /// don't start new initials.
    /// </summary>
    public static string GetInitialsFrom(this string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return string.Empty;
        }

        // get the first letter of each word in the full name
        var initials = Array.ConvertAll(name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
            input => input.Substring(0, 1));

        return string.Join(string.Empty, initials);
    }

    public static string ToFileSizeAsString(this long bytes)
    {
        string[] suffix = { "EB", "PB", "TB", "GB", "MB", "KB", "Bytes" };

        // Starts at 1024^6, the divisor for EB, and divides by 1024 per suffix, so 5,000,000 bytes
        // first matches at 1,048,576 and prints "5 MB" (4.77 rounded by the ## format).
        var max = (long)Math.Pow(1024, suffix.Length - 1);
        foreach (var unit in suffix)
        {
            if (bytes >= max)
            {
                return string.Format("{0:##} {1}", decimal.Divide(bytes, max), unit);
            }

            max /= 1024;
        }
        // Reached only for zero or negative sizes.
        return "0 Bytes";
    }

    public static string GetFileNameWithOutExtension(this string filePath)
    {
        // For a name such as ".gitignore" this is empty, so the full file name is returned
        // instead.
        var fileName = Path.GetFileNameWithoutExtension(filePath);

        if (string.IsNullOrWhiteSpace(fileName))
        {
            return Path.GetFileName(filePath);
        }

        return fileName;
    }
}
