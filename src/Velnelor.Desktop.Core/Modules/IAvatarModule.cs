/*
 * Takes a content link, a temp file path, a nullable lastModified and a DownloadReasonTypes
 * reason, and returns nothing.
 */
using System;
using Velnelor.Desktop.Client;

namespace Velnelor.Desktop.Core.Modules
{
    public interface IAvatarModule
    {
        void GetAvatar(Uri documentContentLink, string tempFilePath, DateTime? lastModified, DownloadReasonTypes reason);
    }
}
