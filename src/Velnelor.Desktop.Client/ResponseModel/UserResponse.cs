/*
 * Top level of a user record, joining links, profile, workspace memberships and time zone
 * settings.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class UserResponse
    {
        public LinkResponse[] Links { get; set; }
        public UserProfileResponse Profile { get; set; }
        public UserMembershipResponse Membership { get; set; }
        public UserInternationalisationResponse Internationalisation { get; set; }

    }
}
