/*
 * Extends the shared settings with those of the full desktop client: service hosts, local storage
 * folders and files, auto-update, retries, proxy, analytics storage, timers and queue consumer
 * counts. Most members are read-only. The few with setters (AutoUpdateEnabled, ProxyProvider, the
 * two timer intervals, PushReconnectInMinutes and AvatarStorePath) can be changed at run time by
 * any holder of the interface.
 */
using System;
using Velnelor.Desktop.Common.Communication.Proxy;

namespace Velnelor.Desktop.Common.Configuration
{
    public interface IConfiguration : ICommonConfiguration
    {
        string LoginHost { get; }
        string APIHost { get; }
        string UserAgent { get; }

        /// <summary>
        /// Local storage locations for credentials, the file queue, metadata, the file store and
        /// options.
        /// </summary>
        string CredentialFilePath { get; }
        string FileQueueFolderPath { get; }
        string FileMetadataFolderPath { get; }
        string FileStoreFolderPath { get; }
        string OptionStoreFolderPath { get; }
        int MaxFilePathLength { get; }
        string MacKeychainId { get; }

        string ArgumentsStringForAutoUpdate();

        Uri AuthorisationFormURI { get; }

        int TimerTrafficStatusIconAnimation { get; }
        string UserSettingsPath { get; }
        string WebLinksStorePath { get; }

        OperatingSystemTypes GetOsType();

        Uri AutoUpdateUri { get; }
        string AutoUpdatePackageFileName { get; }
        string AutoUpdateTempFolder { get; }
        string AutoUpdateManifestFileName { get; }
        string WindowsSetupType { get; }

        bool AutoUpdateEnabled { get; set; }

        /// <summary>
        /// Retry limit and base interval in seconds, kept as separate integers.
        /// </summary>
        int Retry_MaxTimes { get; }
        int Retry_BaseIntervalInSeconds { get; }

        string SupportUri { get; }
        string LogFolderPath { get; }
        string SettingsFolderPath { get; }

        bool HasProxy { get; }
        IProxyProvider ProxyProvider { get; set; }

        string AnalyticsStorePath { get; }
        int ClientTimeout { get; }

        Uri MarketingUri { get; }

        int MaxNumberOfRecentlyOpenedFiles { get; }
        int MaxLengthOfRecentFileName { get; }
        int TimerIntervalSlow { get; set; }
        int TimerIntervalFast { get; set; }
        int PushReconnectInMinutes { get; set; }
        string AvatarStorePath { get; set; }
        /// <summary>
        /// Separate consumer counts for download-and-open, other downloads, uploads and metadata.
        /// </summary>
        int ConsumerCountDownloadAndOpen { get; }
        int ConsumerCountDownloadOther { get; }
        int ConsumerCountUpload { get; }
        int ConsumerCountMetaData { get; }
        Uri WebHomeUri { get; }
    }
}
