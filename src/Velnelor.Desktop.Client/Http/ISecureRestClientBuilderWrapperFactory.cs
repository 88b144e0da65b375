/*
 * Creates fluent REST client builders on demand.
 */
namespace Velnelor.Desktop.Client.Http
{
    public interface ISecureRestClientBuilderWrapperFactory
    {
        ISecureRestClientBuilderWrapper CreateRestClientBuilder();
    }
}
