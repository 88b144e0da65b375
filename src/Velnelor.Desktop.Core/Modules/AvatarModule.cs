/*
 * Downloads avatar content to a temp file path by handing every argument unchanged to the API
 * facade.
 */
using Velnelor.Desktop.Client;

namespace Velnelor.Desktop.Core.Modules;

public class AvatarModule(IVelnelorApiFacade apiFacade) : IAvatarModule
{
    public void GetAvatar(Uri documentContentLink, string tempFilePath, DateTime? lastModified, DownloadReasonTypes reason)
    {
        apiFacade.DownloadContentToDisk(documentContentLink, tempFilePath, lastModified, reason);
    }
}
