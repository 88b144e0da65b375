/*
 * Exposes a set of methods to page JavaScript, each named through JsBridgeExport, and forwards
 * them to one shared IJavascriptAdaptor taken from the container. Arguments holding URIs, search
 * terms, operations or log lines are first checked with CocoaAssets.JsBridgeValidator. A rejected
 * call is logged, and it either returns "{}" or does nothing. Several getters turn a blank result
 * into "{}" so the page gets an object it can parse. The two static Export methods answer
 * WebScripting queries about which selectors scripts may call and the names they appear under.
 */
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Communication.JsBridge;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Microsoft.Extensions.Logging;
using Foundation;
using ObjCRuntime;

namespace Velnelor.Desktop.Mac.UI
{
    public class JavascriptAdapterForMac : NSObject
    {
        /// <summary>
        /// Shared by every instance and set only in the static constructor, so all bridge calls
        /// reach the same adaptor.
        /// </summary>
        private static readonly IJavascriptAdaptor _javascriptAdapter;
        private ILogger _log = VelnelorDesktopLogger.GetALog<JavascriptAdapterForMac>();

        /// <summary>
        /// Operations for which runCommand skips the URI check on its uri argument. For any other
        /// valid operation, a non-blank uri must pass IsValidUri.
        /// </summary>
        private static readonly HashSet<string> _operationsWithNonUriData = new()
        {
            "uploadDocument", "showUiOnStartUp", "loadFolderContents",
            "onboardingDone", "runSignIn", "runSignOut", "runRestart", "runQuit",
            "openDashboard", "refreshWorkspaces", "showUploadFileSelection",
            "showOpenDialog",
            "refreshBookmarks", "getBookmarkDebugInfo",
            "openSearch", "openLocal"
        };

        static JavascriptAdapterForMac()
        {
            // Runs once, before first use of the type, so the container must already be able to
            // supply the adaptor.
            _javascriptAdapter = ModernDesktopContainer.ResolveInstance<IJavascriptAdaptor>();
        }

        [JsBridgeExport("getDocument")]
        public string getDocument(string selfLink)
        {

            // A rejected link never reaches the adaptor. The page gets the same "{}" it would get
            // for an empty result.
            if (!CocoaAssets.JsBridgeValidator.IsValidUri(selfLink))
            {
                _log.LogWarning("Invalid URI rejected in getDocument: " + selfLink);
                return "{}";
            }

            var retVal = "";
            retVal = _javascriptAdapter.GetDocument(selfLink);
            // A null, empty or whitespace result becomes "{}".
            if (String.IsNullOrWhiteSpace(retVal))
            {
                retVal = "{}";
            }
            return retVal;
        }

        [JsBridgeExport("getRecents")]
        public string getRecents()
        {
            var retVal = "";
            // Passed through unchanged with no "{}" fallback, so a blank adaptor result reaches
            // the page as is.
            retVal = _javascriptAdapter.GetRecents();
            return retVal;
        }

        [JsBridgeExport("getBookmarks")]
        public string getBookmarks()
        {
            var retVal = "";
            // Like getRecents, this has no blank-result fallback.
            retVal = _javascriptAdapter.GetBookmarks();
            return retVal;
        }

        [JsBridgeExport("getAllWorkspaces")]
        public string getAllWorkspaces()
        {
            var retVal = "";
            // Returned unchanged, without the "{}" substitution.
            retVal = _javascriptAdapter.GetAllWorkspaces();

            return retVal;
        }

        [JsBridgeExport("getWorkspacesForBrowse")]
        public string getWorkspacesForBrowse()
        {
            var retVal = "";
            // Returned unchanged, without the "{}" substitution.
            retVal = _javascriptAdapter.GetWorkspacesForBrowse();

            return retVal;
        }

        [JsBridgeExport("getFolderContents")]
        public string getFolderContents(string folderUri)
        {
            // Checked the same way as getDocument, so an invalid folder link yields "{}" and never
            // reaches the adaptor.
            if (!CocoaAssets.JsBridgeValidator.IsValidUri(folderUri))
            {
                _log.LogWarning("Invalid folder URI rejected in getFolderContents: " + folderUri);
                return "{}";
            }

            var retVal = "";
            retVal = _javascriptAdapter.GetFolderContents(folderUri);
            if (String.IsNullOrWhiteSpace(retVal))
            {
                retVal = "{}";
            }
            return retVal;
        }

        [JsBridgeExport("getUserData")]
        public string getUserData()
        {
            var retVal = "";
            retVal = _javascriptAdapter.GetUserData();
            if (String.IsNullOrWhiteSpace(retVal))
            {
                retVal = "{}";
            }
            return retVal;
        }

        [JsBridgeExport("getSettingsModel")]
        public string getSettingsModel()
        {
            var retVal = "";
            retVal = _javascriptAdapter.GetSettingsModel();
            if (String.IsNullOrWhiteSpace(retVal))
            {
                retVal = "{}";
            }
            return retVal;
        }

        [JsBridgeExport("getAboutData")]
        public string getAboutData()
        {
            var retVal = "";
            retVal = _javascriptAdapter.GetAboutData();
            if (String.IsNullOrWhiteSpace(retVal))
            {
                retVal = "{}";
            }
            return retVal;
        }

        [JsBridgeExport("getVersionEnvironmentData")]
        public string getVersionEnvironmentData()
        {
            var retVal = "";
            retVal = _javascriptAdapter.GetVersionEnvironmentData();
            if (String.IsNullOrWhiteSpace(retVal))
            {
                retVal = "{}";
            }
            return retVal;
        }

        [JsBridgeExport("search")]
        public string search(string searchTerm)
        {
            // The term is sanitized, not just validated, and the cleaned text is what gets
            // searched. If cleaning leaves null or empty, the call is rejected, and the warning
            // logs the raw input.
            var cleanTerm = CocoaAssets.JsBridgeValidator.SanitizeSearchTerm(searchTerm!);
            if (String.IsNullOrEmpty(cleanTerm))
            {
                _log.LogWarning("Invalid or empty search term rejected: " + searchTerm);
                return "{}";
            }

            var retVal = "";
            retVal = _javascriptAdapter.Search(cleanTerm);
            if (String.IsNullOrWhiteSpace(retVal))
            {
                retVal = "{}";
            }
            return retVal;
        }

        [JsBridgeExport("runCommand")]
        public void runCommand(string operation, string uri, string actionedFrom)
        {
            // An operation the validator does not accept is logged as an error, and nothing runs.
            if (!CocoaAssets.JsBridgeValidator.IsValidOperation(operation))
            {
                _log.LogError("Invalid operation rejected in runCommand: " + operation);
                return;
            }

            // Validate URI if the operation expects one
            if (!_operationsWithNonUriData.Contains(operation)
                && !String.IsNullOrWhiteSpace(uri)
                && !CocoaAssets.JsBridgeValidator.IsValidUri(uri))
            {
                // Reached only for an operation outside the set above whose uri is non-blank and
                // fails validation. A blank uri skips the check, so such an operation with uri ""
                // still goes to the adaptor.
                _log.LogError("Invalid URI rejected in runCommand (" + operation + "): " + uri);
                return;
            }

            // actionedFrom is forwarded with no check of its own.
            _javascriptAdapter.RunCommand(operation, uri, actionedFrom);
        }

        [JsBridgeExport("doLog")]
        public void doLog(string logLine)
        {
            if (!CocoaAssets.JsBridgeValidator.IsValidLogLine(logLine!))
            {
                // Only the length is logged, so rejected text never enters the log. A null line
                // logs length 0.
                _log.LogWarning($"Invalid log line rejected (length: {logLine?.Length ?? 0})");
                return;
            }
            _log.LogInformation("DoLog:" + logLine);
        }

        [JsBridgeExport("isDebug")]
        public bool isDebug()
        {
            return _javascriptAdapter.IsDebug();
        }

        [JsBridgeExport("getLastBrowsedLocation")]
        public string GetLastBrowsedLocation()
        {
            return _javascriptAdapter.GetLastBrowsedLocation();
        }

        [JsBridgeExport("pageReady")]
        public void PageReady()
        {
            _javascriptAdapter.PageReady();
        }

        [JsBridgeExport("initiateSignIn")]
        public void initiateSignIn()
        {
            // Calls the adaptor directly with the runSignIn operation, so runCommand's operation
            // and URI checks are not applied. Null is passed for the URI and origin.
            _javascriptAdapter.RunCommand("runSignIn", null!, null!);
        }

        [JsBridgeExport("hasStoredCredentials")]
        public bool hasStoredCredentials()
        {
            // The store is resolved on each call rather than cached. A missing store and missing
            // credentials both give false.
            var credentialsStore = ModernDesktopContainer.ResolveInstance<ICredentialsStore>();
            var credentials = credentialsStore?.GetStoredCredentials();
            return credentials != null;
        }

        /// <summary>
        /// Returns false, which exposes the selector to scripts, only for the names listed below.
        /// Every other selector gives true and is hidden. A selector name carries one colon per
        /// argument, as in "runCommand:::".
        /// </summary>
        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            if (aSelector.Name == "showMessage:")
            {
                return false;
            }

            if (aSelector.Name == "doLog")
            {
                return false;
            }

            if (aSelector.Name == "getDocument:"
                || aSelector.Name == "getRecents"
                || aSelector.Name == "getBookmarks"
                || aSelector.Name == "getAllWorkspaces"
                || aSelector.Name == "getWorkspacesForBrowse"
                || aSelector.Name == "getUserData"
                || aSelector.Name == "getSettingsModel"
                || aSelector.Name == "getAboutData"
                || aSelector.Name == "getVersionEnvironmentData"
                || aSelector.Name == "search:"
                || aSelector.Name == "runCommand:::"
                || aSelector.Name == "getFolderContents:"
                || aSelector.Name == "getLastBrowsedLocation"
                || aSelector.Name == "isDebug"
                || aSelector.Name == "pageReady"
                || aSelector.Name == "initiateSignIn"
                || aSelector.Name == "hasStoredCredentials"
                || aSelector.Name == "")
            {
                return false;
            }

            return true;
        }

        [Export("webScriptNameForSelector:")]
        public static string WebScriptNameForSelector(Selector sel)
        {
            // Removes every colon, so "runCommand:::" becomes "runCommand" and "getDocument:"
            // becomes "getDocument". Names without arguments come back unchanged.
            if (sel.Name.Contains(":"))
            {
                return sel.Name.Replace(":", string.Empty);
            }

            return sel.Name;
        }
    }
}
