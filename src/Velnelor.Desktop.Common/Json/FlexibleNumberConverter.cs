/*
 * Reads a JSON scalar into the narrowest fitting boxed value and writes boxed numbers and booleans
 * back as native JSON. Anything else is written as a string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Velnelor.Desktop.Common.Json
{
    /// <summary>
    /// JSON converter for flexible number types
    /// Handles both strings and numbers from JSON
    /// </summary>
    public class FlexibleNumberConverter : JsonConverter<object>
    {
        public override object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // An integral number that fits gives a long and any other number gives a double, so 3
            // reads as long 3 and 3.5 as a double; arrays and objects throw.
            return reader.TokenType switch
            {
                JsonTokenType.Number => reader.TryGetInt64(out long longValue) ? longValue : reader.GetDouble(),
                JsonTokenType.String => ParseNumericString(reader.GetString()),
                JsonTokenType.True => true,
                JsonTokenType.False => false,
                JsonTokenType.Null => null,
                _ => throw new JsonException($"Cannot convert {reader.TokenType} to number")
            };
        }

        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            // Numeric and boolean boxes keep their JSON type; any other value is written through
            // ToString, so a non-numeric string read here writes back as the same string.
            switch (value)
            {
                case int intValue:
                    writer.WriteNumberValue(intValue);
                    break;
                case long longValue:
                    writer.WriteNumberValue(longValue);
                    break;
                case double doubleValue:
                    writer.WriteNumberValue(doubleValue);
                    break;
                case decimal decimalValue:
                    writer.WriteNumberValue(decimalValue);
                    break;
                case float floatValue:
                    writer.WriteNumberValue(floatValue);
                    break;
                case bool boolValue:
                    writer.WriteBooleanValue(boolValue);
                    break;
                case null:
                    writer.WriteNullValue();
                    break;
                default:
                    writer.WriteStringValue(value.ToString());
                    break;
            }
        }

        private static object? ParseNumericString(string? value)
        {
            // Both null and "" become null.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // Integer parsing is tried before the other types, so "42" gives an int while a number
            // token 42 gives a long, "3000000000" gives a long and "1.5" gives a double; all use
            // the current culture.
            if (int.TryParse(value, out int intResult))
            {
                return intResult;
            }

            if (long.TryParse(value, out long longResult))
            {
                return longResult;
            }

            if (double.TryParse(value, out double doubleResult))
            {
                return doubleResult;
            }

            return value; // Return as string if it can't be parsed as a number
        }
    }
}
