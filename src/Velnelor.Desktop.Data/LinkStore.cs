/*
 * Supplies the web links used by the desktop app: a dashboard link, search and workspace-overview
 * link formats, and a create-workspace link. Links are read lazily from a JSON file at the
 * configured path on first access and then cached. Save replaces the cache and rewrites the file.
 * When the file is missing, cannot be read or parsed, or lacks a dashboard link, links are
 * generated from format constants filled with the configured top-level domain. All access to the
 * cache goes through one lock.
 */
using System;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data
{
    public class LinkStore : ILinkStore
    {
        /// <summary>
        /// The doubled braces survive string.Format as single braces, so {query-string} remains in
        /// the result as the placeholder whose name is passed to WebLinkFormat.
        /// </summary>
        public const string DefaultSearchLinkFormat = "https://my.teamspace-{0}.example/search?q={{query-string}}";
        public const string DefaultWorkspaceLinkFormat = "https://my.teamspace-{0}.example/workspace/{{workspace-id}}/";
        public const string DefaultCreateWorkspaceLinkFormat = "https://my.teamspace-{0}.example/myspace/workspaces/create.aspx";

        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<LinkStore>();
        /// <summary>
        /// Guards _links so lazy loading in Links and replacement in Save do not interleave.
        /// </summary>
        private readonly object _lock = new object();
        private readonly WebLinks _defaultLinks;
        private readonly IFileSystemWrapper _fileSystemWrapper;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Stays null until the first read of Links or a Save.
        /// </summary>
        private WebLinks _links;

        public LinkStore(IFileSystemWrapper fileSystemWrapper, IConfiguration configuration)
        {
            _fileSystemWrapper = fileSystemWrapper;
            _configuration = configuration;
            // Runs after _configuration is assigned because GenerateDefaultLinks reads the
            // top-level domain from it.
            _defaultLinks = GenerateDefaultLinks();
        }

        public WebLinks Links
        {
            get
            {
                lock(_lock)
                {
                    if(_links == null)
                    {
                        _links = Load();
                    }

                    return _links;
                }
            }
        }

        public void Save(WebLinks links)
        {
            lock(_lock)
            {
                // The cache is replaced before the file write, so readers see the new links even
                // if the write then throws.
                _links = links;

                _log.LogDebug("Saving user links to local storage");

                _fileSystemWrapper.WriteAllText(_configuration.WebLinksStorePath, links.ToJson());
            }
        }

        private WebLinks Load()
        {
            try
            {
                if(_fileSystemWrapper.FileExists(_configuration.WebLinksStorePath))
                {
                    _log.LogDebug("Loading user links from local storage");

                    var links = _fileSystemWrapper.ReadAllText(_configuration.WebLinksStorePath).FromJson<WebLinks>();

                    // A file without a DashboardLink is treated as unusable and falls through to
                    // the defaults; a missing CreateWorkspaceLink alone is filled in from the
                    // defaults instead.
                    if(links != null && links.DashboardLink != null)
                    {
                        if(links.CreateWorkspaceLink == null)
                        {
                            links.CreateWorkspaceLink = _defaultLinks.CreateWorkspaceLink;
                        }

                        return links;
                    }
                }
            }
            catch(Exception e)
            {
                // Any read or parse failure is logged and then handled like a missing file.
                _log.LogError("Error loading the user links from disk", e);
            }

            _log.LogDebug("Using default user links");

            // A freshly generated set is returned, separate from the _defaultLinks instance.
            return GenerateDefaultLinks();
        }

        private WebLinks GenerateDefaultLinks()
        {
            _log.LogDebug("User links not available generating pre-formatted links");

            var links = new WebLinks();

            links.DashboardLink = new Uri("https://www.teamspace.example");

            links.SearchLinkFormat = new WebLinkFormat(string.Format(DefaultSearchLinkFormat, _configuration.TopLevelDomain), "query-string");

            links.WorkspaceOverviewLinkFormat = new WebLinkFormat(string.Format(DefaultWorkspaceLinkFormat, _configuration.TopLevelDomain), "workspace-id");

            links.CreateWorkspaceLink = new Uri(string.Format(DefaultCreateWorkspaceLinkFormat, _configuration.TopLevelDomain));

            return links;
        }
    }
}
