/*
 * Fetches the web home resource document without OAuth. It resolves the dashboard, search,
 * workspace-overview and create-workspace links against WebHomeUri and saves them to the link
 * store. The handler does not derive from RetryableHandler: every exception is logged and
 * swallowed, and Compensate does nothing. The nested ResourceData type reads entries under
 * "resources" by relation key and attribute name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velnelor.Desktop.Client.Http;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Json;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers
{
    public class RefreshWebLinksCommandHandler : ICommandHandler<RefreshWebLinksCommand>
    {
        private readonly IConfiguration _configuration;
        private readonly IHttpWrapper _httpWrapper;
        private readonly ILinkStore _linkStore;
        private readonly ILogger _log;

        public RefreshWebLinksCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, IHttpWrapper httpWrapper, ILinkStore linkStore)
        {
            _configuration = configuration;
            _httpWrapper = httpWrapper;
            _linkStore = linkStore;
            _log = logger.GetLog<RefreshWebLinksCommandHandler>();
        }

        public void Execute(RefreshWebLinksCommand command)
        {
            try
            {
                // The injected wrapper is configured and then has OAuth switched off for this
                // request. The finally block below switches it back on even when the request or
                // parsing throws.
                _httpWrapper.With(_configuration);
                _httpWrapper.WithoutOAuth();
                try
                {
                    // Requests the home URI with the application/json-home media type.
                    var response = _httpWrapper.Get(_configuration.WebHomeUri, "application/json-home");
                    var resourceData = JsonHelper.Deserialize<ResourceData>(response.ResponseText);
                    // When the result is null or an empty dictionary, Save is not called, so
                    // previously stored links stay in place.
                    if (resourceData != null && resourceData.Count > 0)
                    {
                        // Each href goes through Uri(Uri, string): a relative href is combined
                        // with WebHomeUri, and an absolute one replaces it. A missing key in any
                        // lookup throws KeyNotFoundException; the outer catch logs it and nothing
                        // is saved.
                        var webLinks = new WebLinks
                        {
                            DashboardLink = new Uri(_configuration.WebHomeUri, resourceData.DashbardLink),
                            SearchLinkFormat = new WebLinkFormat(new Uri(_configuration.WebHomeUri, resourceData.SearchLinkFormat).ToString(), resourceData.SearchLinkFormatParameters),
                            WorkspaceOverviewLinkFormat = new WebLinkFormat(new Uri(_configuration.WebHomeUri, resourceData.WorkspaceOverviewLinkFormat).ToString(), resourceData.WorkspaceOverviewLinkFormatParameters),
                            CreateWorkspaceLink = new Uri(_configuration.WebHomeUri, resourceData.CreateWorkspaceLink)
                        };

                        _linkStore.Save(webLinks);
                    }
                }
                finally
                {
                    _httpWrapper.WithOAuth();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "{Message}", ex.Message);
            }
        }

        public void Compensate(RefreshWebLinksCommand command, CommandFailureReason failureReason)
        {
        }

        /// <summary>
        /// The JSON is read as three dictionary levels: a top key ("resources"), a relation key,
        /// and an attribute name such as "href", "href-template" or "href-vars".
        /// </summary>
        private class ResourceData : Dictionary<string, Dictionary<string, Dictionary<string, object>>>
        {
            public string DashbardLink => this["resources"]["http://api.velnelor.net/rel/dashboard"]["href"].ToString();
            public string CreateWorkspaceLink => this["resources"]["http://api.velnelor.net/rel/createworkspace"]["href"].ToString();

            public string SearchLinkFormat => this["resources"]["http://api.velnelor.net/rel/searchpage"]["href-template"].ToString();
            public string[] SearchLinkFormatParameters => ExtractParameters(this["resources"]["http://api.velnelor.net/rel/searchpage"]["href-vars"].ToString()).ToArray();

            public string WorkspaceOverviewLinkFormat => this["resources"]["http://api.velnelor.net/rel/workspacepage"]["href-template"].ToString();
            public string[] WorkspaceOverviewLinkFormatParameters => ExtractParameters(this["resources"]["http://api.velnelor.net/rel/workspacepage"]["href-vars"].ToString()).ToArray();

            /// <summary>
            /// The href-vars value's ToString text is parsed again as a string-to-string
            /// dictionary, and its keys become the parameter names. A null parse yields an empty
            /// sequence.
            /// </summary>
            private IEnumerable<string> ExtractParameters(string variableSpecs)
            {
                return (IEnumerable<string>)JsonHelper.Deserialize<Dictionary<string, string>>(variableSpecs)?.Keys ?? Array.Empty<string>();
            }
        }
    }
}
