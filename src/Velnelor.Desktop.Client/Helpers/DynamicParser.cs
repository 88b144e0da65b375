using Velnelor.Desktop.Common.Extensions;

namespace Velnelor.Desktop.Client.Helpers
{
    /// <summary>
    /// Map relies on the FromJson extension; T must have a parameterless constructor.
    /// </summary>
    public static class DynamicParser
    {
        /// <summary>
        /// Deserialize JSON string to type T
        /// </summary>
        public static T Map<T>(string responseText) where T: new()
        {
            return responseText.FromJson<T>();
        }
    }
}
