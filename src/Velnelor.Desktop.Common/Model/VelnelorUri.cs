/*
 * Parses once in the constructor; the two flags and the API address are fixed from then on.
 */
using System;
using System.Linq;

namespace Velnelor.Desktop.Common.Model
{
    /// <summary>
    /// A document link from the web, velnelor://&lt;path&gt;[?readOnly=true&amp;downloadAndOpen=false],
    /// turned into the document's API address {apiHost}/&lt;path&gt; and its two flags.
    /// </summary>
    public class VelnelorUri
    {
        private const string Scheme = "velnelor://";
        private readonly string _absoluteUri;

        public VelnelorUri(string apiHost, string velnelorSchemeUri)
        {
            // Removes the scheme in any letter case; input without the scheme is used as the path
            // as it stands.
            var rest = velnelorSchemeUri.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase)
                ? velnelorSchemeUri.Substring(Scheme.Length)
                : velnelorSchemeUri;
            var parts = rest.Split('?', 2);
            var flags = parts.Length > 1 ? parts[1].Split('&', StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>();

            // A flag counts only as an exact, case-insensitive match, so "readOnly=1" leaves
            // IsReadOnly false; the order of flags does not matter.
            IsReadOnly = flags.Any(f => f.Equals("readOnly=true", StringComparison.OrdinalIgnoreCase));
            IsNotDownloadAndOpen = flags.Any(f => f.Equals("downloadAndOpen=false", StringComparison.OrdinalIgnoreCase));
            // Trimming avoids a doubled slash: apiHost "H/" with path "/docs/42" gives
            // "H/docs/42"; a result that is not a valid URI throws UriFormatException.
            _absoluteUri = new Uri(apiHost.TrimEnd('/') + "/" + parts[0].TrimStart('/')).AbsoluteUri;
        }

        public bool IsReadOnly { get; }

        public bool IsNotDownloadAndOpen { get; }

        public string AbsoluteUri() => _absoluteUri;

        public override string ToString() => _absoluteUri;
    }
}
