/*
 * Holds the server's web entry points. Some are fixed Uris and others are format strings with
 * named parameters that callers fill in. No SQLite attributes are used.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Velnelor.Desktop.Common.Model;
using SQLite;

namespace Velnelor.Desktop.Data.Entities
{
    public class WebLinkFormat
    {
        /// <summary>
        /// Because the parameter is params, a call with no extra arguments sets Parameters to an
        /// empty array, not null.
        /// </summary>
        public WebLinkFormat(string format, params string[] parameter)
        {
            LinkFormat = format;
            Parameters = parameter;
        }

        public string LinkFormat { get; set; }
        public IEnumerable<string> Parameters { get; set; }
    }

    public class WebLinks
    {
        public Uri DashboardLink { get; set; }
        public WebLinkFormat SearchLinkFormat { get; set; }
        public WebLinkFormat WorkspaceOverviewLinkFormat { get; set; }
        public Uri CreateWorkspaceLink { get; set; }
    }
}
