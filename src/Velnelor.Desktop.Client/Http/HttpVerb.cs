/*
 * Names the five HTTP methods the client's requests can use.
 */
namespace Velnelor.Desktop.Client.Http
{
    public enum HttpVerb
    {
        GET,
        POST,
        DELETE,
        PUT,
        PATCH
    }
}
