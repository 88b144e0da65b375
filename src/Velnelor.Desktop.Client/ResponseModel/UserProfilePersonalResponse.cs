/*
 * Covers the personal part of a profile: first name, surname, display name and an about-me text.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class UserProfilePersonalResponse
    {
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string DisplayName { get; set; }
        public string AboutMe { get; set; }
    }
}
