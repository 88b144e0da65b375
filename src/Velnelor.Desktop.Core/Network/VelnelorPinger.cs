/*
 * Decides whether the service is reachable by requesting a ping URI and checking the text of the
 * reply. Each call rebuilds the proxy settings and creates a short-lived HttpClient with the
 * configured timeout. It then blocks until the request completes. Any exception, a status other
 * than 200 or an unexpected body yields false, so callers get only a yes or no answer.
 */
using System.Diagnostics;
using System.Net;
using Velnelor.Desktop.Common.Communication.Proxy;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Network;

public class VelnelorPinger(IConfiguration configuration) : IVelnelorPinger
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<VelnelorPinger>();
    /// <summary>
    /// This appends a two-digit suffix from 01 to 10, picked once per instance: Next(1, 11) returns
    /// 1 to 10, and PadLeft turns 7 into "07" while 10 stays "10".
    /// </summary>
    private readonly Uri _offlinePollUri = new(configuration.PingUri + Random.Shared.Next(1, 11).ToString().PadLeft(2, '0'));

    public bool IsVelnelorAccessible()
    {
        var sw = new Stopwatch();
        sw.Start();
        try
        {
            _log.LogInformation("Checking for network availability at {0}", _offlinePollUri.OriginalString);
            var proxyProvider = new ProxyProvider(new ProxyInfoProvider(configuration.TopLevelDomain));
            // A system default proxy found at this moment replaces the stored provider, so a proxy
            // change after a disconnect is used by this check.
            if (proxyProvider.WebProxy != null && proxyProvider.IsSystemDefaultProxy)
            {
                _log.LogInformation("Reset proxy server after network disconnect");
                configuration.ProxyProvider = proxyProvider;
            }
            var handler = new HttpClientHandler();
            if (configuration.HasProxy)
            {
                _log.LogInformation("Using Proxy for connection");
                handler.Proxy = configuration.ProxyProvider.WebProxy;
                handler.UseProxy = true;
            }

            // A new handler and client are created for each call and disposed at the end, and with
            // Connection: close no pooled connection is reused between checks.
            using var httpClient = new HttpClient(handler);
            httpClient.Timeout = TimeSpan.FromMilliseconds(configuration.PingTimeoutMs);
            httpClient.DefaultRequestHeaders.Connection.Add("close"); // Non keep alive

            var response = httpClient.GetAsync(_offlinePollUri).ConfigureAwait(false).GetAwaiter().GetResult();
            if (response.StatusCode != HttpStatusCode.OK) return false;
            var content = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (string.IsNullOrEmpty(content)) return false;
            // Only the first non-empty line counts, compared after trimming and lowercasing, so a
            // body of "Network Available \r\nok" returns true.
            return content.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)[0].Trim().ToLowerInvariant() is "network available";
        }
        catch (System.Net.Sockets.SocketException socketException)
        {
            const string message = "Can't reach internet, socketException";
            _log.LogWarning(message);
            _log.Trace(message, socketException);
            return false;
        }
        catch (HttpRequestException httpRequestException)
        {
            const string message = "Can't reach internet, httpRequestException";
            _log.LogWarning(message);
            _log.Trace(message, httpRequestException);
            return false;
        }
        catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
        {
            // HttpClient reports its own timeout as a TaskCanceledException wrapping a
            // TimeoutException; other cancellations fall through to the general handler below.
            const string message = "Network request timed out";
            _log.LogWarning(message);
            _log.Trace(message, ex);
            return false;
        }
        catch (Exception ex)
        {
            // Any other exception is logged and also treated as no network.
            VelnelorDesktopLogger.LogException(_log, ex, true);
            return false;
        }
        finally
        {
            // This runs on every exit path, so the elapsed time is logged for failed checks too.
            sw.Stop();
            _log.LogDebug("Checking for network availability completed in {0} ms", sw.ElapsedMilliseconds);
        }
    }
}
