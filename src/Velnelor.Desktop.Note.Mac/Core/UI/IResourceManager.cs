using System.IO;

namespace Velnelor.Desktop.Note.Core.UI
{
    public interface IResourceManager
    {
        /// <summary>
        /// The note page's markup.
        /// </summary>
        string HtmlStartPage { get; }

        /// <summary>
        /// The resource a LocalSchemeProtocol URL names, or null when there is none.
        /// </summary>
        Stream GetResourceStreamForUri(string url);
    }
}
