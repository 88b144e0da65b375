// Plain stand-in for the macOS API (UserNotifications), for building and running here; on a Mac the programs build against the real SDK.
// Nobody can be asked here: a request for permission is granted and remembered, with the options asked for.
using Foundation;

namespace UserNotifications
{
    public enum UNAuthorizationStatus : long
    {
        NotDetermined = 0,
        Denied = 1,
        Authorized = 2,
    }

    [Flags]
    public enum UNAuthorizationOptions : ulong
    {
        Badge = 1,
        Sound = 2,
        Alert = 4,
    }

    public class UNNotificationSettings : NSObject
    {
        internal UNNotificationSettings(UNAuthorizationStatus status) { AuthorizationStatus = status; }
        public UNAuthorizationStatus AuthorizationStatus { get; }
    }

    public class UNUserNotificationCenter : NSObject
    {
        private UNAuthorizationStatus _status = UNAuthorizationStatus.NotDetermined;

        private UNUserNotificationCenter() { }

        public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter();

        public UNAuthorizationOptions AuthorizedOptions { get; private set; }

        public void GetNotificationSettings(Action<UNNotificationSettings> completionHandler)
        {
            UNAuthorizationStatus status;
            lock (this)
                status = _status;
            completionHandler(new UNNotificationSettings(status));
        }

        public void RequestAuthorization(UNAuthorizationOptions options, Action<bool, NSError> completionHandler)
        {
            lock (this)
            {
                _status = UNAuthorizationStatus.Authorized;
                AuthorizedOptions |= options;
            }
            completionHandler(true, null);
        }
    }
}
