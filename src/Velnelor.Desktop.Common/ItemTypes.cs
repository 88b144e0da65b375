namespace Velnelor.Desktop.Common
{
    /// <summary>
    /// List of types in the Web
    /// </summary>
    public static class ItemTypes
    {
        /// <summary>
        /// Folder Type
        /// </summary>
        public const string Folder = "folder";
        /// <summary>
        /// Document Type
        /// </summary>
        public const string Document = "document";
    }
}
