/*
 * Response formats a request can ask for, with fixed numeric values 0 through 3.
 */
namespace Velnelor.Desktop.Client.Http
{
    public enum RestService
    {
        Json = 0,
        Xml = 1,
        Binary = 2,
        Text = 3
    }
}
