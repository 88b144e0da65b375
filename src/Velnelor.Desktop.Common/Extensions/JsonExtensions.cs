using System.Text.Json;
using Velnelor.Desktop.Common.Json;

namespace Velnelor.Desktop.Common.Extensions
{
    /// <summary>
    /// Extension methods for JSON serialization/deserialization using System.Text.Json
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// Serialize an object to JSON string using default options
        /// </summary>
        public static string ToJson(this object source)
        {
            return JsonHelper.Serialize(source, source?.GetType() ?? typeof(object));
        }

        /// <summary>
        /// Deserialize a JSON string to an object of specified type
        /// </summary>
        public static T FromJson<T>(this string source)
        {
            return JsonHelper.Deserialize<T>(source);
        }

        /// <summary>
        /// Deserialize a JSON string to an object of specified type with custom options
        /// </summary>
        public static T FromJson<T>(this string source, JsonSerializerOptions options)
        {
            return JsonHelper.Deserialize<T>(source, options);
        }

        /// <summary>
        /// Try to deserialize a JSON string, returns false if failed
        /// </summary>
        public static bool TryFromJson<T>(this string source, out T result)
        {
            return JsonHelper.TryDeserialize<T>(source, out result);
        }
    }
}
