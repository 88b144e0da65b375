/*
 * Pairs a parsed entity with its raw REST response; T needs a parameterless constructor.
 */
namespace Velnelor.Desktop.Client
{
    using ResponseModel;

    public interface IGetResponse<T> where T : new()
    {
        T Entity { get; set; }
        RestOperationResponse Response { get; set; }
    }
}
