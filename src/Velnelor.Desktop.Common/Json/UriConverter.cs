/*
 * Reads JSON strings into absolute or relative Uri objects, and writes them back as text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Velnelor.Desktop.Common.Json
{
    /// <summary>
    /// JSON converter for Uri
    /// </summary>
    public class UriConverter : JsonConverter<Uri>
    {
        public override Uri? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType == JsonTokenType.String)
            {
                var uriString = reader.GetString();
                // An empty string reads as null rather than as an empty relative Uri.
                if (string.IsNullOrEmpty(uriString))
                {
                    return null;
                }

                // RelativeOrAbsolute lets "/path" through as a relative Uri; text that still fails
                // falls through to the exception.
                if (Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out var uri))
                {
                    return uri;
                }
            }

            throw new JsonException($"Cannot convert {reader.TokenType} to Uri");
        }

        public override void Write(Utf8JsonWriter writer, Uri value, JsonSerializerOptions options)
        {
            // ToString gives the canonical unescaped form, so the text written can differ from the
            // text originally read.
            writer.WriteStringValue(value.ToString());
        }
    }
}
