/*
 * Lists download reasons, two of them tagged with a Description string and General with none, plus
 * the header names for retry delay and download reason.
 */
using System.ComponentModel;

namespace Velnelor.Desktop.Client
{
    public enum DownloadReasonTypes
    {
        General,

        [Description("open-file-other-app")]
        OpeningFile,

        [Description("offline-file")]
        OfflineFile
    }

    public static class Headers
    {
        public const string RateLimitResetHeader = "Retry-After";
        public const string VelnelorDownloadReasonHeader = "X-Velnelor-Download-Reason";
    }
}
