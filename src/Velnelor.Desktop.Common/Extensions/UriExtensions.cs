/*
 * Converts between URI strings and Uri objects and pulls user ids and "users" path tails out of
 * them. Blank or null inputs mostly yield empty strings or null, while a malformed user URI
 * throws.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Velnelor.Desktop.Common.Extensions
{
    public static class UriExtensions
    {
        public static Uri ToUriFromNullable(this string uriStringCanBeNull)
        {
            if (!string.IsNullOrWhiteSpace(uriStringCanBeNull))
            {
                // The single-argument Uri constructor throws for relative or malformed strings.
                return new Uri(uriStringCanBeNull);
            }
            return null;
        }

        public static string GetIdFromUri(this Uri uriToParse)
        {
            if (uriToParse == null)
            {
                return string.Empty;
            }

            var segments = uriToParse.AbsolutePath.Split('/');
            // The last path segment is returned, so "/users/12345" gives "12345" and a trailing
            // slash gives an empty string.
            return segments.Last();
        }

        public static string GetIdFromPartialUriString(this string partialUriToParse)
        {
            if (!string.IsNullOrWhiteSpace(partialUriToParse))
            {
                // Matches 5 to 8 digits after "users/"; the greedy prefix picks the last such
                // occurrence, and "users/123456789" yields "12345678".
                var userPattern = new Regex(@".*users/(\d{5,8})");
                var matches = userPattern.Match(partialUriToParse);

                if (!matches.Success)
                {
                    // Non-blank input without a match throws, while blank input returns an empty
                    // string.
                    throw new ArgumentException("User URi is malformed: " + partialUriToParse);
                }

                return matches.Groups[1].Value;
            }
            return string.Empty;
        }
        public static string GetPartialStringFromSelfUri(this Uri selfUri)
        {
            var fullUrl = selfUri.ToString();
            var usersIndex = fullUrl.IndexOf("users", StringComparison.Ordinal);

            if (usersIndex > 0)
            {
                return fullUrl.Substring(usersIndex - 1, fullUrl.Length - usersIndex + 1);
            }

            return string.Empty;
        }
         
        public static string ToNullableString(this Uri selfUri)
        {
           
                if (selfUri != null)
                {
                    return selfUri.ToString();
                }
                return string.Empty;
           
        }

        public static string ToNullableEscapeDataString(this string escapeDataString)
        {
            // Null gives an empty string; otherwise reserved characters are percent-encoded, so "a
            // b" becomes "a%20b".
            return escapeDataString != null ? Uri.EscapeDataString(escapeDataString) : string.Empty;
        }
    }
}
