using Foundation;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.TinyMessages;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Mac.UI;

public class AutoStartUpUpdater : IAutoStartUpUpdater
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<AutoStartUpUpdater>();
    private readonly IMessageHub _hub;
    private readonly string checkExistingLoginItem = "tell application \"System Events\"\n if login item \"Velnelor\" exists then\n return true\n else\n return false\n end if\n end tell";
    private readonly string deleteLoginItem = "tell application \"System Events\" to delete login item \"Velnelor\"";
    private readonly string addLoginItem = $"tell application \"System Events\" to make login item at end with properties {{path:\"{EscapeForAppleScript(NSBundle.MainBundle.BundlePath)}\", hidden:false}}";

    public AutoStartUpUpdater(IMessageHub hub)
    {
        _hub = hub;
        _hub.Subscribe<UpdateUIOnStartUpEvent>(OnUpdateUIOnStartUp);
    }
    
    public void UpdateLoginItem(bool isAutoStartUp)
    {
            var existingItemChecker = new NSAppleScript(checkExistingLoginItem);
            var returnDictionary = new NSDictionary();
            var returnResult = existingItemChecker.ExecuteAndReturnError(out returnDictionary);
            // Null when the script could not run (e.g. automation permission refused); the login
            // item is then left as it is.
            if (returnResult == null)
            {
                _log.LogError("Error while handling the script '{0}'", returnDictionary);
                return;
            }

            var isLoginItemExisting = returnResult.BooleanValue;

            if (!isAutoStartUp)
            {
                //if auto startup is turned off and login item exists
                if (isLoginItemExisting)
                {
                    ExecuteScript(deleteLoginItem);
                    _log.LogInformation("Application " + NSBundle.MainBundle.BundlePath + " login item deleted");
                }


            }
            else
            {
                //if auto startup on task is to be created and if login item doesn't exist
                if (isAutoStartUp && !isLoginItemExisting)
                {
                    ExecuteScript(addLoginItem);
                    _log.LogInformation("Application " + NSBundle.MainBundle.BundlePath + " added to login items");
                }
            }
    }

    private static string EscapeForAppleScript(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    private void ExecuteScript(string loginItemUpdaterScript)
    {
        NSDictionary errorDict = new NSDictionary();
        var updateLoginItem = new NSAppleScript(loginItemUpdaterScript);
        updateLoginItem.ExecuteAndReturnError(out errorDict);

        if (errorDict != null)
        {
            _log.LogError("Error while handling the script '{0}'",errorDict);
        }
    }

    private void OnUpdateUIOnStartUp(UpdateUIOnStartUpEvent updateUIOnStartUpEvent)
    {
        var showUiOnStartUp = updateUIOnStartUpEvent.IsAutoStartUp;
        UpdateLoginItem(showUiOnStartUp);

    }
}
