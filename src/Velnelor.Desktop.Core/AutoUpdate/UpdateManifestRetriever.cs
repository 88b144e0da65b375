/*
 * Fetches the update manifest over HTTP from a URI derived from configuration and deserializes it.
 * The request runs with WithoutOAuth called on the wrapper, and WithOAuth is called again
 * afterwards. Every failure is logged and becomes a null result. AutoUpdaterBase treats null as a
 * reason to skip the check, not as an error to publish.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Velnelor.Desktop.Client.Http;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;

using HttpMethod = Velnelor.Desktop.Client.Http.RestService;

namespace Velnelor.Desktop.Core.AutoUpdate
{
    public class UpdateManifestRetriever : IUpdateManifestRetriever
    {
        private readonly IHttpWrapper _wrapper;
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<UpdateManifestRetriever>();
        private Uri _manifestUri;

        public UpdateManifestRetriever(IConfiguration configuration, IHttpWrapper httpWrapper)
        {
            _wrapper = httpWrapper;
            this._wrapper.With(configuration);

            _manifestUri = Velnelor.Desktop.Common.Configuration.Configuration.GetUpdateManifestUri(configuration);
        }

        public UpdateManifest Get()
        {
            _log.LogInformation("Downloading UpdateManifest from {0}", _manifestUri);
            try
            {
                // The finally below pairs this with WithOAuth even when the request or the parse
                // throws.
                _wrapper.WithoutOAuth();
                try
                {
                    var response = _wrapper.Get(_manifestUri, HttpMethod.Json).ResponseText;
                    return response.FromJson<UpdateManifest>();
                }
                finally
                {
                    _wrapper.WithOAuth();
                }
            }
            catch (JsonException ex)
            {
                _log.LogError("Cannot parse update-manifest.txt", ex);
                return null;
            }
            catch (Exception ex)
            {
                _log.LogError("Unable to get update-manifest.txt", ex);
                return null;
            }
        }
    }
}
