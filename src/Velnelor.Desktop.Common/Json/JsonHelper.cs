using System.Text.Json;
using System.Text.Json.Serialization;

namespace Velnelor.Desktop.Common.Json
{
    /// <summary>
    /// Provides helper methods for System.Text.Json serialization and deserialization
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Default JSON serializer options for the application
        /// </summary>
        public static readonly JsonSerializerOptions DefaultOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            WriteIndented = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            AllowTrailingCommas = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            Converters =
            {
                new JsonStringEnumConverter(),
                new DateTimeConverter(),
                new UriConverter()
            }
        };

        /// <summary>
        /// JSON serializer options for pretty printing (debug/display purposes)
        /// </summary>
        public static readonly JsonSerializerOptions PrettyPrintOptions = new JsonSerializerOptions(DefaultOptions)
        {
            WriteIndented = true
        };

        /// <summary>
        /// Serialize an object to JSON string
        /// </summary>
        public static string Serialize<T>(T value, JsonSerializerOptions? options = null)
        {
            return JsonSerializer.Serialize(value, options ?? DefaultOptions);
        }

        /// <summary>
        /// Serialize an object to JSON string
        /// </summary>
        public static string Serialize(object value, Type inputType, JsonSerializerOptions? options = null)
        {
            return JsonSerializer.Serialize(value, inputType, options ?? DefaultOptions);
        }

        /// <summary>
        /// Deserialize JSON string to an object of specified type
        /// </summary>
        public static T? Deserialize<T>(string json, JsonSerializerOptions? options = null)
        {
            // A null or empty string returns default without calling the serializer, which would
            // throw. A whitespace-only string still reaches the serializer.
            if (string.IsNullOrEmpty(json))
                return default;

            return JsonSerializer.Deserialize<T>(json, options ?? DefaultOptions);
        }

        /// <summary>
        /// Deserialize JSON string to an object
        /// </summary>
        public static object? Deserialize(string json, Type returnType, JsonSerializerOptions? options = null)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            return JsonSerializer.Deserialize(json, returnType, options ?? DefaultOptions);
        }

        /// <summary>
        /// Serialize an object to a stream
        /// </summary>
        public static async Task SerializeAsync<T>(Stream stream, T value, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
        {
            await JsonSerializer.SerializeAsync(stream, value, options ?? DefaultOptions, cancellationToken);
        }

        /// <summary>
        /// Deserialize from a stream to an object
        /// </summary>
        public static async Task<T?> DeserializeAsync<T>(Stream stream, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default)
        {
            return await JsonSerializer.DeserializeAsync<T>(stream, options ?? DefaultOptions, cancellationToken);
        }

        /// <summary>
        /// Try to deserialize JSON string to an object, returns false if failed
        /// </summary>
        public static bool TryDeserialize<T>(string json, out T? result, JsonSerializerOptions? options = null)
        {
            result = default;
            
            if (string.IsNullOrEmpty(json))
                return false;

            try
            {
                result = JsonSerializer.Deserialize<T>(json, options ?? DefaultOptions);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parse JSON document for advanced manipulation
        /// </summary>
        public static JsonDocument ParseDocument(string json, JsonDocumentOptions options = default)
        {
            // The caller owns the returned document and must dispose it.
            return JsonDocument.Parse(json, options);
        }

        /// <summary>
        /// Convert an object to JsonElement
        /// </summary>
        public static JsonElement ToJsonElement(object value, JsonSerializerOptions? options = null)
        {
            // Serializes by runtime type so that derived members are included.
            var json = Serialize(value, value?.GetType() ?? typeof(object), options);
            using var doc = JsonDocument.Parse(json);
            // Clone detaches the element from the pooled document, which is disposed when the
            // method returns.
            return doc.RootElement.Clone();
        }

        /// <summary>
        /// Helper method to deserialize JSON string to an object (for dynamic property usage)
        /// </summary>
        public static object? DeserializeObject(string json)
        {
            // With typeof(object), the result is a JsonElement rather than a dictionary.
            return Deserialize(json, typeof(object));
        }

        /// <summary>
        /// Helper method to serialize an object to JSON string (for dynamic property usage)
        /// </summary>
        public static string SerializeObject(object value)
        {
            return Serialize(value, value?.GetType() ?? typeof(object));
        }
    }
}
