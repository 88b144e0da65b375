/*
 * Wraps a REST response and deserializes its body text into T only when the response has no error;
 * otherwise Entity is default(T), which is null for reference types.
 */
using Velnelor.Desktop.Client.Helpers;
using Velnelor.Desktop.Client.ResponseModel;

namespace Velnelor.Desktop.Client
{
    public class ApiResponse<T> : IGetResponse<T>
      where T : new()
    {
        public ApiResponse(RestOperationResponse response)
        {
            Response = response;

            if (response.HasError == false)
            {
                Entity = DynamicParser.Map<T>(response.ResponseText);
            }
            else
            {
                Entity = default(T);
            }
        }

        public T Entity { get; set; }

        public RestOperationResponse Response { get; set; }
    }
}
