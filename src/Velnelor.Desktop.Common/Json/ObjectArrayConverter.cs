/*
 * Reads a JSON array of mixed values into an object array, mapping each scalar to a CLR primitive
 * and passing nested objects and arrays back to the serializer. Writing serializes each item by
 * its runtime type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Velnelor.Desktop.Common.Json
{
    /// <summary>
    /// JSON converter for object arrays that handles heterogeneous arrays
    /// </summary>
    public class ObjectArrayConverter : JsonConverter<object[]>
    {
        public override object[]? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            // Any token other than null or an array start is rejected.
            if (reader.TokenType != JsonTokenType.StartArray)
            {
                throw new JsonException("Expected array");
            }

            var list = new List<object>();

            // Read array elements
            while (reader.Read())
            {
                // An empty array stops here on the first read and yields an empty object array.
                if (reader.TokenType == JsonTokenType.EndArray)
                {
                    break;
                }

                // For a nested object or array, the serializer call consumes up to the matching
                // end token, so the next Read moves to the following element.
                var value = ReadValue(ref reader, options);
                list.Add(value);
            }

            return list.ToArray();
        }

        public override void Write(Utf8JsonWriter writer, object[] value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();

            foreach (var item in value)
            {
                // Using the runtime type writes the members of derived types; a null item uses
                // typeof(object) and is written as null.
                JsonSerializer.Serialize(writer, item, item?.GetType() ?? typeof(object), options);
            }

            writer.WriteEndArray();
        }

        private static object? ReadValue(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            // Numbers follow the same rule as FlexibleNumberConverter: a long when integral and in
            // range, otherwise a double.
            return reader.TokenType switch
            {
                JsonTokenType.String => reader.GetString(),
                JsonTokenType.Number => reader.TryGetInt64(out long longValue) ? longValue : reader.GetDouble(),
                JsonTokenType.True => true,
                JsonTokenType.False => false,
                JsonTokenType.Null => null,
                JsonTokenType.StartObject => JsonSerializer.Deserialize<object>(ref reader, options),
                JsonTokenType.StartArray => JsonSerializer.Deserialize<object[]>(ref reader, options),
                _ => throw new JsonException($"Unsupported token type: {reader.TokenType}")
            };
        }
    }
}
