using System.Collections.Generic;

namespace Velnelor.Desktop.Note.UI.WhitelistCORS
{
    /// <summary>
    /// The local resources served with Access-Control-Allow-Origin: *, by their lowercased resource
    /// specifier (the URL after the scheme, e.g. "//fonts/note.woff"). The note page loads nothing
    /// from another origin, so none is listed.
    /// </summary>
    public static class AllowCORS
    {
        private static readonly HashSet<string> Whitelist = new();

        public static bool Contains(string resourceSpecifier)
        {
            return Whitelist.Contains(resourceSpecifier);
        }
    }
}
