/*
 * View model carrying the file version and environment name as text.
 */
namespace Velnelor.Desktop.Core.ViewModels
{
    public class VersionEnvironmentViewModel
    {
        public string FileVersion { get; set; }
        public string EnvironmentName { get; set; }
    }
}
