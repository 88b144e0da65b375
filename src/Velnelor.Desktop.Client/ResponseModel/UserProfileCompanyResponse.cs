/*
 * Records a company name and the role held there.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class UserProfileCompanyResponse
    {
        public string Name { get; set; }
        public string Role { get; set; }
    }
}
