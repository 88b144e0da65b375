/*
 * View model for a user: self links for user and avatar, local avatar path, display name and an
 * offline flag.
 */
namespace Velnelor.Desktop.Core.ViewModels
{
    public class UserViewModel
    {
        public string UserSelfLink { get; set; }

        public string AvatarSelfLink { get; set; }

        public string AvatarFilePath { get; set; }

        public string DisplayName { get; set; }

        public bool IsOfflineActive { get; set; }
    }
}
