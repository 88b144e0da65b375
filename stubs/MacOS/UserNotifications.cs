// Plain stand-in for the macOS API (UserNotifications), for building and running here; on a Mac the programs build against the real SDK.
// Nobody can be asked here: a request for permission is granted and remembered, with the options asked for.
// Nothing is shown either: notification requests are kept, in the order they were added.
using Foundation;

namespace UserNotifications
{
    /// <summary>
    /// Provisional and Ephemeral, which the real enum also has, are not declared.
    /// </summary>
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

    public class UNNotificationContent : NSObject
    {
        public string Title { get; protected set; } = "";
        public string Body { get; protected set; } = "";
        public NSDictionary UserInfo { get; protected set; } = new NSDictionary();
    }

    public class UNMutableNotificationContent : UNNotificationContent
    {
        public new string Title { get => base.Title; set => base.Title = value; }
        public new string Body { get => base.Body; set => base.Body = value; }
        public new NSDictionary UserInfo { get => base.UserInfo; set => base.UserInfo = value; }
    }

    public class UNNotificationTrigger : NSObject
    {
    }

    public class UNNotificationRequest : NSObject
    {
        private UNNotificationRequest(string identifier, UNNotificationContent content, UNNotificationTrigger trigger)
        {
            Identifier = identifier;
            Content = content;
            Trigger = trigger;
        }

        public static UNNotificationRequest FromIdentifier(string identifier, UNNotificationContent content, UNNotificationTrigger trigger) =>
            new UNNotificationRequest(identifier, content, trigger);

        public string Identifier { get; }
        public UNNotificationContent Content { get; }
        public UNNotificationTrigger Trigger { get; }
    }

    public class UNUserNotificationCenter : NSObject
    {
        private readonly List<UNNotificationRequest> _requests = new();
        private UNAuthorizationStatus _status = UNAuthorizationStatus.NotDetermined;

        private UNUserNotificationCenter() { }

        public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter();

        public UNAuthorizationOptions AuthorizedOptions { get; private set; }

        public void GetNotificationSettings(Action<UNNotificationSettings> completionHandler)
        {
            UNAuthorizationStatus status;
            lock (this)
                status = _status;
            // Each completion handler in this class runs at once on the calling thread, whereas
            // the real center may call it later on a background thread.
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

        public IReadOnlyList<UNNotificationRequest> Requests
        {
            get
            {
                lock (_requests)
                    return _requests.ToArray();
            }
        }

        // A request with the identifier of an earlier one replaces it.
        public void AddNotificationRequest(UNNotificationRequest request, Action<NSError> completionHandler)
        {
            lock (_requests)
            {
                _requests.RemoveAll(r => r.Identifier == request.Identifier);
                _requests.Add(request);
            }
            completionHandler?.Invoke(null);
        }
    }
}
