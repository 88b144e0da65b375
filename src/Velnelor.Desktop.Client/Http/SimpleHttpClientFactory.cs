/*
 * Ignores the requested name and returns a new default HttpClient on every call.
 */
using System.Net.Http;

namespace Velnelor.Desktop.Client.Http
{
    public class SimpleHttpClientFactory : IHttpClientFactory
    {
        public HttpClient CreateClient(string name)
        {
            return new HttpClient();
        }
    }
}
