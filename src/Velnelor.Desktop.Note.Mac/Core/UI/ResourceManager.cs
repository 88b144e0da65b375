using System.IO;
using Velnelor.Desktop.Core.UI;

namespace Velnelor.Desktop.Note.Core.UI
{
    /// <summary>
    /// Serves the Note's embedded page files, named Velnelor.Desktop.Note.UI.&lt;path, '/' as '.'&gt;.
    /// </summary>
    public class ResourceManager : IResourceManager
    {
        private const string ResourcePrefix = "Velnelor.Desktop.Note.UI.";

        /// <summary>
        /// The same custom scheme the Velnelor program serves its pages on.
        /// </summary>
        public static string LocalSchemeProtocol => UIFacade.LocalSchemeProtocol;

        public string HtmlStartPage
        {
            get
            {
                using var reader = new StreamReader(GetResourceStreamForUri("index.html"));
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Takes "local://path/file.ext" or a bare path; any query or fragment is ignored.
        /// </summary>
        public Stream GetResourceStreamForUri(string url)
        {
            var path = url;
            if (path.StartsWith(LocalSchemeProtocol + ":"))
                path = path.Substring(LocalSchemeProtocol.Length + 1);

            var end = path.IndexOfAny(new[] { '?', '#' });
            if (end >= 0)
                path = path.Substring(0, end);

            var name = ResourcePrefix + path.Trim('/').Replace('/', '.');
            return typeof(ResourceManager).Assembly.GetManifestResourceStream(name);
        }
    }
}
