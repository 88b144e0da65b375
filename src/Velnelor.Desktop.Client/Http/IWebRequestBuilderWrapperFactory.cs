/*
 * Creates the disposable web-request client used for streamed file uploads.
 */
namespace Velnelor.Desktop.Client.Http
{
    public interface IWebRequestBuilderWrapperFactory
    {
        IWebRequestClient CreateWebRequestForStreamUpload();
    }
}
