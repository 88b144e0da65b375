/*
 * View model for one queued transfer, with an identifier derived from its self link.
 */
namespace Velnelor.Desktop.Core.ViewModels
{
    public class TrafficItemViewModel
    {
        public string SelfLink { get; set; }
        public string FileName { get; set; }
        public int DownloadCompletePercentage { get; set; }
        public int SecondsToDownload { get; set; }
        public string Direction { get ; set ; }

        public string SelfUriId
        {
            get { return SelfLink.Replace(":", string.Empty).Replace("/", string.Empty).Replace(".", string.Empty); }
        }
    }
}
