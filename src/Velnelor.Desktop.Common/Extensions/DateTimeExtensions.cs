/*
 * Converts between DateTime values and counts of milliseconds since the Unix epoch, and between
 * DateTime values and two text formats. In the nullable conversions 0 stands for "no value" in
 * both directions.
 */
using System.Globalization;

namespace Velnelor.Desktop.Common.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The epoch is marked UTC, so values built from it by AddMilliseconds also carry Kind Utc.
        /// </summary>
        private static DateTime dateEpochUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public const string DatetimeFormatRfc822 = "ddd, dd MMM yyyy HH:mm:ss";
        private const string DatetimeFormatMs = "yyyy-MMM-dd HH:mm:ss.FFFF";

        public static long ToUnixTimeStamp(this DateTime dateTime)
        {
            // ToUniversalTime treats Local and Unspecified values as local time before
            // subtracting; the cast truncates fractions of a millisecond toward zero.
            return (long)(dateTime.ToUniversalTime() - dateEpochUtc).TotalMilliseconds;
        }

        public static long ToUnixTimeStampFromUtc(this DateTime dateTime)
        {
            // Does no conversion and ignores Kind, so the caller must pass a value that already
            // holds UTC time.
            return (long)(dateTime - dateEpochUtc).TotalMilliseconds;
        }

        public static DateTime ToDateWithoutMilliseconds(this DateTime dateTime)
        {
            // The constructor used here gives Kind Unspecified, whatever the Kind of the input.
            return new DateTime( dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        public static long ToUnixTimeStamp(this DateTime? dateTime)
        {
            if (!dateTime.HasValue)
            {
                // Null maps to 0, the same number as the epoch itself, and ToDateTimeNullable
                // turns 0 back into null.
                return 0;
            }
            return dateTime.Value.ToUnixTimeStamp();
        }

        public static long ToUnixTimeStampFromUtc(this DateTime? dateTime)
        {
            if(!dateTime.HasValue)
            {
                return 0;
            }
            return dateTime.Value.ToUnixTimeStampFromUtc();

        }

        public static DateTime ToDateTime(this long unixTimeStamp)
        {
            return dateEpochUtc.AddMilliseconds(unixTimeStamp);
        }

        public static DateTime? ToDateTimeNullable(this long unixTimeStamp)
        {
            if (unixTimeStamp == 0)
            {
                return null;
            }

            return dateEpochUtc.AddMilliseconds(unixTimeStamp);
        }
        public static DateTime? ToDateTimeFromNullable(this string dateTimeStringCanBeNull)
        {
            if (string.IsNullOrWhiteSpace(dateTimeStringCanBeNull))
            {
                return null;
            }
            return dateTimeStringCanBeNull.ToUtcDateTime();
        }

        public static string ToDateTimeStringFromNullable(this DateTime? dateTimeStringCanBeNull)
        {
            if (!dateTimeStringCanBeNull.HasValue)
            {
                return string.Empty;
            }
            return dateTimeStringCanBeNull.Value.ToDateTimeString();
        }
        public static DateTime ToUtcDateTime(this string dateValue)
        {
            // A null provider means the current culture supplies the month abbreviations; the
            // parsed value has Kind Unspecified, so ToUniversalTime reads it as local time.
            return DateTime.ParseExact(dateValue, DatetimeFormatMs, null).ToUniversalTime();
        }

        public static DateTime ToRfc822DateTime(this string dateValue)
        {
           // TrimEnd with a character array strips any trailing run of space, 'G', 'M' or 'T'
           // characters, not just the exact " GMT" suffix; the result has Kind Unspecified.
           return DateTime.ParseExact(dateValue.TrimEnd(" GMT".ToCharArray()), DatetimeFormatRfc822, CultureInfo.InvariantCulture);  
        }

        public static string ToDateTimeString(this DateTime dateValue)
        {
            return dateValue.ToString(DatetimeFormatMs);
        }

        public static int AgeInDays(this long dateLong)
        {
            // The given date is a UTC date while DateTime.Today is the local date.
            var givenDate = dateLong.ToDateTime().Date;
            var currentDate = DateTime.Today.Date;

            var days = (int)(givenDate - currentDate).TotalDays;

            // Past dates give a positive age and future dates give 0: a date three days ago gives
            // -3 here and returns 3.
            if (days <= 0)
                return -days;

            return 0;
        }
        
        
    }
}
