/*
 * Three icon states; Connected is 0 and is therefore the default value.
 */
namespace Velnelor.Desktop.Core.UI
{
    public enum IconState
    {
        Connected,
        DownloadUploadTraffic,
        Disconnected
    }
}
