using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

namespace Velnelor.Desktop.Core.Configuration;

/// <summary>
/// Enhanced configuration settings with data annotations for validation.
/// </summary>
public class VelnelorDesktopConfiguration
{
    /// <summary>
    /// Gets or sets the top-level domain for URLs.
    /// </summary>
    [Required]
    [MinLength(2)]
    public string TopLevelDomain { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the client ID for OAuth authentication.
    /// </summary>
    [Required]
    [MinLength(10)]
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the OAuth redirect URI.
    /// </summary>
    [Required]
    [RegularExpression(@"^[A-Za-z][A-Za-z0-9+.\-]*:\S+$")]
    public string RedirectUri { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the login host URL.
    /// </summary>
    [Required]
    [Url]
    public string LoginHost { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the API host URL.
    /// </summary>
    [Required]
    [Url]
    public string APIHost { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the client timeout in milliseconds.
    /// </summary>
    [Range(1000, 300000)] // 1s to 5 minutes
    public int ClientTimeout { get; set; } = 6000;

    /// <summary>
    /// Gets or sets the fast timer interval in milliseconds.
    /// </summary>
    [Range(100, 10000)]
    public int TimerIntervalFast { get; set; } = 1000;

    /// <summary>
    /// Gets or sets the slow timer interval in milliseconds.
    /// </summary>
    [Range(1000, 60000)]
    public int TimerIntervalSlow { get; set; } = 10000;

    /// <summary>
    /// Gets or sets the push reconnect interval in minutes.
    /// </summary>
    [Range(1, 1440)] // 1 minute to 1 day
    public int PushReconnectInMinutes { get; set; } = 60;

    /// <summary>
    /// Gets or sets the maximum file path length.
    /// </summary>
    [Range(100, 500)]
    public int MaxFilePathLength { get; set; } = 217;

    /// <summary>
    /// Gets or sets the maximum number of recently opened files.
    /// </summary>
    [Range(5, 1000)]
    public int MaxNumberOfRecentlyOpenedFiles { get; set; } = 50;

    /// <summary>
    /// Gets or sets the maximum length of recent file names.
    /// </summary>
    [Range(10, 500)]
    public int MaxLengthOfRecentFileName { get; set; } = 125;

    /// <summary>
    /// Gets or sets the auto-update URI.
    /// </summary>
    [Url]
    public string? AutoUpdateUri { get; set; }

    /// <summary>
    /// Gets or sets the support URI.
    /// </summary>
    [Url]
    public string? SupportUri { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether auto-update is enabled.
    /// </summary>
    public bool AutoUpdateEnabled { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether analytics is enabled.
    /// </summary>
    public bool AnalyticsEnabled { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether developer tools are shown.
    /// </summary>
    public bool ShowDevTools { get; set; } = false;

    /// <summary>
    /// Gets or sets the SSO IDP string.
    /// </summary>
    public string? SsoIdpString { get; set; }

    /// <summary>
    /// Gets or sets the analytics key.
    /// </summary>
    public string? AnalyticsKey { get; set; }

    /// <summary>
    /// Gets or sets the count of download and open consumers.
    /// </summary>
    [Range(1, 10)]
    public int ConsumerCountDownloadAndOpen { get; set; } = 3;

    /// <summary>
    /// Gets or sets the count of other download consumers.
    /// </summary>
    [Range(1, 10)]
    public int ConsumerCountDownloadOther { get; set; } = 3;

    /// <summary>
    /// Gets or sets the count of upload consumers.
    /// </summary>
    [Range(1, 5)]
    public int ConsumerCountUpload { get; set; } = 1;

    /// <summary>
    /// Gets or sets the count of metadata consumers.
    /// </summary>
    [Range(1, 5)]
    public int ConsumerCountMetaData { get; set; } = 1;
}
