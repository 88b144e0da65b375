/*
 * Groups a profile's company details, personal details and list of contact entries.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class UserProfileResponse
    {
        public UserProfileCompanyResponse Company { get; set; }
        public UserProfilePersonalResponse Personal { get; set; }
        public UserProfileContactResponse[] Contacts { get; set; }
    }
}
