/*
 * Builds NSError objects for three kinds of failed resource requests, each under the fixed Domain
 * with an HTTP-style status code (404 not found, 403 denied, 400 invalid) so callers can tell them
 * apart by code. The public factories only choose the code and wording and put the requested URL
 * into the failure reason.
 */
using Foundation;

namespace Velnelor.Desktop.Mac.UI.CocoaAssets;

public static class SchemeHandlerErrors
{
    public const string Domain = "com.velnelor.desktop.schemehandler";

    public static NSError ResourceNotFound(string url)
    {
        return CreateError(
            code: 404,
            description: "Resource Not Found",
            reason: $"The resource at '{url}' could not be found in the application bundle."
        );
    }

    public static NSError AccessDenied(string url)
    {
        return CreateError(
            code: 403,
            description: "Access Denied",
            reason: $"Access to resource '{url}' was denied by security policy."
        );
    }

    public static NSError InvalidUrl(string url)
    {
        return CreateError(
            code: 400,
            description: "Invalid URL",
            reason: $"The URL '{url}' is not valid or cannot be processed."
        );
    }

    /// <summary>
    /// Puts the short text under the localized-description key and the URL-bearing text under the
    /// failure-reason key.
    /// </summary>
    private static NSError CreateError(int code, string description, string reason)
    {
        var userInfo = new NSMutableDictionary();
        userInfo.SetValueForKey(new NSString(description), NSError.LocalizedDescriptionKey);
        userInfo.SetValueForKey(new NSString(reason), NSError.LocalizedFailureReasonErrorKey);

        return NSError.FromDomain(new NSString(Domain), code, userInfo);
    }
}
