namespace Velnelor.Desktop.Client.Helpers
{
    /// <summary>
    /// Media types the server gives on links, e.g. the web page of a document.
    /// </summary>
    public static class ContentTypes
    {
        public const string Html = "text/html";
    }
}
