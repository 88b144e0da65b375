/*
 * Carries the status code, error code, error messages and links that describe a conflict.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class ConflictDocumentResponse
    {
        public LinkResponse[] Links { get; set; }
        public int StatusCode { get; set; }
        public string[] ErrorMessages { get; set; }
        public string ErrorCode { get; set; }
    }

}
