/*
 * Converts DateTime and nullable DateTime to and from JSON. Text is parsed leniently, and a number
 * is read as whole seconds since the Unix epoch. Writing always produces one fixed UTC-style text
 * form.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Velnelor.Desktop.Common.Json
{
    /// <summary>
    /// JSON converter for DateTime that handles multiple formats
    /// Supports date strings and Unix timestamps
    /// </summary>
    public class DateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                var dateStr = reader.GetString();
                // TryParse uses the current culture; a string that fails to parse falls through to
                // the exception.
                if (DateTime.TryParse(dateStr, out var dateTime))
                {
                    return dateTime;
                }
            }
            else if (reader.TokenType == JsonTokenType.Number)
            {
                // Assume Unix timestamp
                var timestamp = reader.GetInt64();
                // The number is in seconds, unlike the millisecond timestamps of
                // DateTimeExtensions: 60 reads as one minute past the epoch. The result has Kind
                // Unspecified but holds UTC clock time, and GetInt64 throws for fractional numbers
                // or numbers that do not fit a long.
                return DateTimeOffset.FromUnixTimeSeconds(timestamp).DateTime;
            }

            // Reached for every other token type and for unparseable strings.
            throw new JsonException($"Cannot convert {reader.TokenType} to DateTime");
        }

        /// <summary>
        /// Adds a literal Z; a Local value is converted to UTC first, and other kinds are
        /// written as they are.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            // Write in ISO 8601 format
            var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
            // An Unspecified value is written as-is with a Z, so a value read from a number writes
            // back as the same UTC time; "fff" keeps milliseconds and drops finer ticks.
            writer.WriteStringValue(utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
        }
    }

    /// <summary>
    /// JSON converter for nullable DateTime
    /// </summary>
    public class NullableDateTimeConverter : JsonConverter<DateTime?>
    {
        public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                // Unlike the non-nullable converter, a null token is accepted here.
                return null;
            }

            if (reader.TokenType == JsonTokenType.String)
            {
                var dateStr = reader.GetString();
                if (string.IsNullOrEmpty(dateStr))
                {
                    // An empty string also maps to null here, whereas the non-nullable converter
                    // throws for it.
                    return null;
                }

                if (DateTime.TryParse(dateStr, out var dateTime))
                {
                    return dateTime;
                }
            }
            else if (reader.TokenType == JsonTokenType.Number)
            {
                // Assume Unix timestamp
                var timestamp = reader.GetInt64();
                return DateTimeOffset.FromUnixTimeSeconds(timestamp).DateTime;
            }

            throw new JsonException($"Cannot convert {reader.TokenType} to DateTime?");
        }

        public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
        {
            if (value.HasValue)
            {
                // The same rule as the non-nullable Write: only Local values are converted before
                // the Z is appended.
                var utc = value.Value.Kind == DateTimeKind.Local ? value.Value.ToUniversalTime() : value.Value;
                writer.WriteStringValue(utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            }
            else
            {
                writer.WriteNullValue();
            }
        }
    }
}
