/*
 * Formats millisecond timestamps as relative text, picks a MIME type from a URL ending and wraps a
 * name in braces. The two date formatters have identical bodies and thresholds.
 */
namespace Velnelor.Desktop.Common.Extensions
{
    public static class StringExtensions
    {
        public static string ToDateTimeUserFriendlyString(this long dateValue)
        {
            // A timestamp of 0 gives null here and an empty string as the result.
            var dateLocal = dateValue.ToDateTimeNullable();
            if (!dateLocal.HasValue)
            {
                return string.Empty;
            }
            var date = dateLocal.Value;
            // The date is UTC, built from the epoch, so comparing with UtcNow measures real
            // elapsed time.
            var currentTime = DateTime.UtcNow;
            var timeDifference = currentTime.Subtract(date);

            // A future timestamp gives a negative difference and also lands here as "just now"; 3
            // minutes ago gives "just now" and 90 minutes ago gives "1 hour ago".
            if (timeDifference.TotalMinutes < 5) return "just now";

            if (timeDifference.TotalMinutes < 60) return "in last hour";

            if (timeDifference.TotalMinutes < 120) return "1 hour ago";

            // Only differences of at least 120 minutes reach this point; 300 minutes ago gives
            // Hours 5 and "5 hours ago".
            if (Math.Abs(timeDifference.TotalMinutes) < 1440)
                return string.Format("{0} hours ago", (currentTime - date).Hours);

            // Uses the current culture, and the date shown is the UTC date.
            return "on " + date.ToLongDateString();
        }

        public static string GetMimeTypeFromUrl(this string url)
        {
            var mimeType = string.Empty;
            // EndsWith without a comparison argument is culture-sensitive and case-sensitive, so
            // ".JS" does not match; the first matching ending wins, and a URL with none of them
            // gives an empty string.
            if (url.EndsWith(".js"))
            {
                mimeType = "application/javascript";
            }
            else if (url.EndsWith(".css"))
            {
                mimeType = "text/css";
            }
            else if (url.EndsWith("html"))
            {
                mimeType = "text/html";
            }
            else if (url.EndsWith("gif"))
            {
                mimeType = "image/gif";
            }
            else if (url.EndsWith("jpg"))
            {
                mimeType = "image/jpeg";
            }
            else if (url.EndsWith("png"))
            {
                mimeType = "image/png";
            }
            else if (url.EndsWith("svg"))
            {
                mimeType = "image/svg+xml";
            }
            else if (url.EndsWith("woff"))
            {
                mimeType = "application/font-woff";
            }
            return mimeType;
        }

        public static string ToDateTimeStringUi(this long dateValue)
        {
            var dateLocal = dateValue.ToDateTimeNullable();
            if (!dateLocal.HasValue)
            {
                return string.Empty;
            }
            var date = dateLocal.Value;
            var currentTime = DateTime.UtcNow;
            var timeDifference = currentTime.Subtract(date);

            if (timeDifference.TotalMinutes < 5) return "just now";

            if (timeDifference.TotalMinutes < 60) return "in last hour";

            if (timeDifference.TotalMinutes < 120) return "1 hour ago";

            if (Math.Abs(timeDifference.TotalMinutes) < 1440)
                return string.Format("{0} hours ago", (currentTime - date).Hours);

            return "on " + date.ToLongDateString();
        }

        public static string ToParameter(this string parameterName)
        {
            // "id" becomes "{id}".
            return "{" + parameterName + "}";
        }
    }
}
