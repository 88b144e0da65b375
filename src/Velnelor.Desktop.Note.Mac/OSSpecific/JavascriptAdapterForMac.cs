/*
 * Lets page script reach native code. The three JsBridgeExport methods forward to the core
 * IJavascriptAdapter and IDebugController. The static selector helpers decide which Objective-C
 * selectors script may see and the names it sees them under.
 */
using Velnelor.Desktop.Common.Communication.JsBridge;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Note.Core.Adapters;
using Velnelor.Desktop.Note.Core.Controllers;
using log4net;
using ObjCRuntime;
using System;

namespace Velnelor.Desktop.Note.Mac.OSSpecific
{
    public class JavascriptAdapterForMac
    {
        private readonly IJavascriptAdapter _javascriptAdapter;
        private readonly IDebugController _debugController;
        private ILog _log = VelnelorDesktopLogger.GetALog<JavascriptAdapterForMac>();

        public JavascriptAdapterForMac(IJavascriptAdapter javascriptAdapter, IDebugController debugController)
        {
            _javascriptAdapter = javascriptAdapter;
            _debugController = debugController;
        }

        [JsBridgeExport("getDocument")]
        public string getDocument()
        {
            return _javascriptAdapter.GetDocument();
        }

        [JsBridgeExport("runCommand")]
        public void runCommand(string operation, string uri, string actionedFrom)
        {
            _javascriptAdapter.RunCommand(operation, uri, actionedFrom);
        }

        [JsBridgeExport("isDebug")]
        public string isDebug()
        {
            // Returns the strings "true" or "false", not a bool, so script receives plain text.
            if (!_debugController.IsDebugEnabled)
                return "false";

            return "true";
        }

        /// <summary>
        /// Returns false, meaning "visible to script", only for the selectors listed below,
        /// including an empty name. Every other selector is hidden.
        /// </summary>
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

            // Both "runCommand" and the three-argument form "runCommand:::" are allowed, so either
            // selector spelling is exposed.
            if (aSelector.Name == "getDocument" ||
                aSelector.Name == "runCommand" ||
                aSelector.Name == "runCommand:::" ||
                aSelector.Name == "isDebug" || 
                aSelector.Name == "")
            {
                return false;
            }

            return true;

        }

        public static string WebScriptNameForSelector(Selector sel)
        {
            // Removes every colon. For example, "runCommand:::" becomes "runCommand" and
            // "showMessage:" becomes "showMessage".
            if (sel.Name.Contains(":"))
            {
                return sel.Name.Replace(":", string.Empty);
            }
            else
            {
                return sel.Name;
            }
        }
    }
}
