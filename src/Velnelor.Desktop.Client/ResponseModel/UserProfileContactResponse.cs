/*
 * Holds one contact value with a relation that names its kind.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class UserProfileContactResponse
    {
        public string Value { get; set; }
        public string Rel { get; set; }
    }
}
