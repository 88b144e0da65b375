using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnelor.Desktop.Mac.UI.CocoaAssets;

/// <summary>
/// Validates inputs from JavaScript before they are executed as native operations.
/// Any value that travels from the web frontend into native code (navigation, window.open,
/// file dialogs, shell entitlement) should pass through this validator first.
/// </summary>
public static class JsBridgeValidator
{
    // Strict allowlist of known bridge command names. If a command isn't here, it's rejected.
    private static readonly HashSet<string> AllowedOperations = new()
    {
        "showUploadFileSelection",
        "showBrowse",
        "showSettings",
        "showAbout",
        "logout",
        "quit",
        "openDocument",
        "openFolder",
        "openWorkspace",
        "search",
        "refresh",
        "runSignIn",
        "runSignOut",
        "runRestart",
        "runQuit",
        "openLocal",
        "openWeb",
        "openDocumentOnWeb",
        "showUiOnStartUp",
        "openEdit",
        "openRead",
        "openEditOffline",
        "openReadOffline",
        "openSearch",
        "openDashboard",
        "refreshWorkspaces",
        "openWorkspaceLink",
        "openCreateWorkspaceLink",
        "showOpenFileSelection",
        "uploadDocument",
        "saveBrowseLocation",
        "onboardingDone",
        "loadFolderContents",
        "sendLock",
        "sendUnLock",
        "sendOfflineAdd",
        "sendOfflineRemove",
        "sendRecentRemove",
        "refreshBookmarks",
        "refreshRecentList",
        "getBookmarkDebugInfo",
        "showOpenDialog"
    };

    // Allowed URL schemes for navigation and window.open from JS
    private static readonly HashSet<string> AllowedSchemes = new(StringComparer.OrdinalIgnoreCase)
    {
        "https",
        "http",
        "velnelor",   // custom app scheme
        "local"     // our own scheme handler
    };

    /// <summary>
    /// Exact, case-sensitive match against the allowlist; null or blank input is rejected.
    /// </summary>
    public static bool IsValidOperation(string? operation)
    {
        if (string.IsNullOrWhiteSpace(operation)) return false;
        return AllowedOperations.Contains(operation);
    }

    /// <summary>
    /// Validates a URL before passing it to WKWebView navigation, window.open,
    /// or a C# process-launch. Only allows the schemes in the allowlist.
    /// </summary>
    public static bool IsValidUri(string? uri)
    {
        // Null or blank input is rejected; Uri.TryCreate then rejects relative URIs as well.
        if (string.IsNullOrWhiteSpace(uri)) return false;

        // Schemes are compared without regard to case.
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed)) return false;

        // Checks the decoded path for "..", and also catches an encoded "%2e%2e" that is left in
        // the path.
        if (!AllowedSchemes.Contains(parsed.Scheme.ToLowerInvariant())) return false;

        // Reject suspicious path traversal attempts
        if (parsed.AbsolutePath.Contains("..") ||
            parsed.AbsolutePath.Contains("%2e%2e", StringComparison.OrdinalIgnoreCase))
            return false;

        // Reject Unix system paths
        if (parsed.AbsolutePath.Contains("/etc/") ||
            parsed.AbsolutePath.Contains("/System/") ||
            parsed.AbsolutePath.Contains("/private/"))
            return false;

        return true;
    }

    /// <summary>
    /// Validates a log line before it is written to disk.
    /// Rejects line breaks and oversized payloads.
    /// </summary>
    public static bool IsValidLogLine(string? logLine)
    {
        // Null, empty and whitespace-only lines are rejected.
        if (string.IsNullOrWhiteSpace(logLine)) return false;
        // At most 2000 UTF-16 chars; longer lines are rejected, not truncated.
        if (logLine.Length > 2000) return false;
        // Must not contain line breaks
        if (logLine.Contains('\n') || logLine.Contains('\r')) return false;
        // Rejecting CR and LF keeps one entry from being split into several forged log lines.
        return true;
    }

    /// <summary>
    /// Returns the search term without control characters and surrounding blanks; null or blank
    /// input gives an empty string, which callers reject.
    /// </summary>
    public static string SanitizeSearchTerm(string? searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm)) return string.Empty;
        return new string(searchTerm.Where(c => !char.IsControl(c)).ToArray()).Trim();
    }
}
