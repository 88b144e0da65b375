/*
 * Carries the values shown on the About screen, such as log path, version, support links, user
 * name and startup preference.
 */
namespace Velnelor.Desktop.Core.ViewModels
{
	public class AboutViewModel
	{
		public string LogPath { get; set; }

		public string AboutUri { get; set; }

		public string FileVersion { get; set; }

		public string SupportUri { get; set; }

		public string CurrentUserName { get; set; }

		public string TopLevelDomain { get; set; }

		public bool ShowUIOnStartUp { get; set; }
	}
}
