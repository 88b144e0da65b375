// Plain stand-in for the macOS API (Foundation), for building and running here; on a Mac the programs build against the real SDK.
// It keeps the values it is given and draws nothing; only the members the Mac programs use are declared,
// plus constructors for objects the system would otherwise hand to the programs (so tests can make them).
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute() { }
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; set; }

        internal static string NameOf(Type type) => type.GetCustomAttribute<RegisterAttribute>(false)?.Name ?? type.Name;

        // The class an interface file names: a [Register] name in a loaded assembly (the entry assembly
        // first), else a stand-in class of that name (e.g. NSWindow).
        internal static Type FindType(string name)
        {
            var stub = typeof(NSObject).Assembly;
            var entry = Assembly.GetEntryAssembly();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a != stub && !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == stub.GetName().Name))
                .OrderBy(a => a == entry ? 0 : 1);
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var found = types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name);
                if (found != null)
                    return found;
            }
            return stub.GetTypes().FirstOrDefault(t => t.IsPublic && t.Name == name && typeof(NSObject).IsAssignableFrom(t));
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string selector) { Selector = selector; }
        public ExportAttribute(string selector, ArgumentSemantic semantic) { Selector = selector; ArgumentSemantic = semantic; }
        public string Selector { get; set; }
        public ArgumentSemantic ArgumentSemantic { get; set; } = ArgumentSemantic.None;
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class OutletAttribute : Attribute
    {
    }

    public class NSObject : IDisposable
    {
        private Dictionary<string, NSObject> _values;

        public NSObject() { }
        protected NSObject(NativeHandle handle) { Handle = handle; }

        public NativeHandle Handle { get; }

        public static NSObject FromObject(object obj) => obj switch
        {
            null => null,
            NSObject o => o,
            string s => new NSString(s),
            bool or byte or sbyte or short or ushort or int or uint or long or ulong or float or double or nint or nuint => new NSNumber(obj),
            _ => throw new ArgumentException($"{obj.GetType()} cannot be turned into an NSObject", nameof(obj)),
        };

        // Key-value coding: the value is kept per key.
        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            // Any key is accepted and kept here, whereas the real NSObject raises
            // NSUnknownKeyException for a key its class has no property or setter for.
            lock (this)
                (_values ??= new Dictionary<string, NSObject>())[key.ToString()] = value;
        }

        public virtual NSObject ValueForKey(NSString key)
        {
            lock (this)
                return _values != null && _values.TryGetValue(key.ToString(), out var value) ? value : null;
        }

        // There is no main-thread run loop here: the action runs on the calling thread.
        public void InvokeOnMainThread(Action action) => action();

        /// <summary>
        /// The action goes to a thread-pool thread, not to the main thread as on macOS. It can
        /// therefore run alongside the caller and alongside other queued actions, in no set order.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => ThreadPool.QueueUserWorkItem(_ => action());

        public virtual void AwakeFromNib() { }

        // Takes the values an interface file gives the object (see NSCoder).
        internal virtual void Decode(NSCoder coder) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No native object is held, so disposing frees nothing here; on macOS it releases the
        /// object's native reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public class NSString : NSObject, IEquatable<NSString>
    {
        private readonly string _value;

        public NSString(string str) { _value = str ?? throw new ArgumentNullException(nameof(str)); }

        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public bool Equals(NSString other) => other != null && other._value == _value;
        public override bool Equals(object obj) => Equals(obj as NSString);
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value;
    }

    public class NSNumber : NSObject, IEquatable<NSNumber>
    {
        private readonly object _value;

        internal NSNumber(object value) { _value = value; }

        public bool BoolValue => Convert.ToBoolean(_value, CultureInfo.InvariantCulture);

        /// <summary>
        /// The boxed values are compared as they are, so an int 1 and a long 1 differ (a plist
        /// integer is read as a long). The real NSNumber compares them numerically and finds them
        /// equal.
        /// </summary>
        public bool Equals(NSNumber other) => other != null && Equals(other._value, _value);
        public override bool Equals(object obj) => Equals(obj as NSNumber);
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    public class NSDictionary : NSObject
    {
        internal readonly Dictionary<NSObject, NSObject> Entries = new();

        public NSDictionary() { }

        // Keys and values in turn: key, value, key, value, ...
        public NSDictionary(NSObject first, NSObject second, params NSObject[] args)
        {
            var all = new[] { first, second }.Concat(args ?? Array.Empty<NSObject>()).ToArray();
            if (all.Length % 2 != 0)
                throw new ArgumentException("Keys and values must come in pairs", nameof(args));
            for (var i = 0; i < all.Length; i += 2)
                Entries[all[i]] = all[i + 1];
        }

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key)
        {
            var dictionary = new NSDictionary();
            dictionary.Entries[key] = obj;
            return dictionary;
        }

        public nuint Count => (nuint)Entries.Count;
        public NSObject[] Keys => Entries.Keys.ToArray();

        public bool ContainsKey(NSObject key) => key != null && Entries.ContainsKey(key);

        public NSObject this[NSObject key] => key != null && Entries.TryGetValue(key, out var value) ? value : null;
        public NSObject this[string key] => this[new NSString(key)];

        public override NSObject ValueForKey(NSString key) => this[key];

        public override string ToString() => "{" + string.Concat(Entries.Select(e => $" {e.Key} = {e.Value};")) + " }";
    }

    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary() { }

        public override void SetValueForKey(NSObject value, NSString key)
        {
            if (value == null)
                Entries.Remove(key);
            else
                Entries[key] = value;
        }
    }

    public class NSArray : NSObject
    {
        private readonly NSObject[] _items;

        private NSArray(NSObject[] items) { _items = items; }

        public static NSArray FromNSObjects(params NSObject[] items) => new NSArray((NSObject[])items.Clone());

        public nuint Count => (nuint)_items.Length;

        public T GetItem<T>(nuint index) where T : class => _items[(int)index] as T;
    }

    public class NSData : NSObject
    {
        private readonly byte[] _bytes;

        private NSData(byte[] bytes) { _bytes = bytes; }

        public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());

        public static NSData FromString(string s) => new NSData(System.Text.Encoding.UTF8.GetBytes(s));

        public static NSData FromStream(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new NSData(copy.ToArray());
        }

        public nuint Length => (nuint)_bytes.Length;
        public byte[] ToArray() => (byte[])_bytes.Clone();

        /// <summary>The bytes read as UTF-8 text.</summary>
        public override string ToString() => System.Text.Encoding.UTF8.GetString(_bytes);
    }

    public class NSError : NSObject
    {
        public static NSString LocalizedDescriptionKey { get; } = new NSString("NSLocalizedDescription");
        public static NSString LocalizedFailureReasonErrorKey { get; } = new NSString("NSLocalizedFailureReason");

        public NSError() : this(new NSString(""), 0, null) { }

        public NSError(NSString domain, nint code, NSDictionary userInfo)
        {
            Domain = domain?.ToString();
            Code = code;
            UserInfo = userInfo;
        }

        public static NSError FromDomain(NSString domain, nint code, NSDictionary userInfo) => new NSError(domain, code, userInfo);

        public string Domain { get; }
        public nint Code { get; }
        public NSDictionary UserInfo { get; }

        public string LocalizedDescription =>
            UserInfo?[LocalizedDescriptionKey]?.ToString() ?? $"The operation couldn't be completed. ({Domain} error {Code}.)";

        public override string ToString() => LocalizedDescription;
    }

    public class NSUrl : NSObject
    {
        private readonly string _url;

        public NSUrl(string urlString)
        {
            _url = urlString ?? throw new ArgumentNullException(nameof(urlString));
            var colon = _url.IndexOf(':');
            if (colon > 0 && char.IsAsciiLetter(_url[0]) && _url.Take(colon).All(c => char.IsAsciiLetterOrDigit(c) || c is '+' or '-' or '.'))
                Scheme = _url.Substring(0, colon);
        }

        public static NSUrl FromFilename(string path)
        {
            var full = System.IO.Path.GetFullPath(path);
            if (Directory.Exists(full) && !full.EndsWith('/'))
                full += "/";
            return new NSUrl(new Uri(full).AbsoluteUri);
        }

        public string AbsoluteString => _url;
        public string Scheme { get; }
        public string ResourceSpecifier => Scheme == null ? _url : _url.Substring(Scheme.Length + 1);
        public bool IsFileUrl => string.Equals(Scheme, "file", StringComparison.OrdinalIgnoreCase);

        // The percent-decoded path, without a trailing slash; null for a URL with no hierarchical part.
        public string Path
        {
            get
            {
                var rest = ResourceSpecifier;
                if (rest.StartsWith("//"))
                {
                    var start = rest.IndexOfAny(new[] { '/', '?', '#' }, 2);
                    rest = start < 0 ? "" : rest.Substring(start);
                }
                else if (Scheme != null && !rest.StartsWith('/'))
                    return null;
                var end = rest.IndexOfAny(new[] { '?', '#' });
                var path = Uri.UnescapeDataString(end < 0 ? rest : rest.Substring(0, end));
                return path.Length > 1 ? path.TrimEnd('/') : path;
            }
        }

        public override string ToString() => _url;
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url) { Url = url; }
        public NSUrl Url { get; }
        public string HttpMethod => "GET";
    }

    public class NSUrlResponse : NSObject
    {
        public NSUrlResponse(NSUrl url, string mimetype, nint expectedContentLength, string textEncodingName)
        {
            Url = url;
            MimeType = mimetype;
            ExpectedContentLength = expectedContentLength;
            TextEncodingName = textEncodingName;
        }

        public NSUrl Url { get; }
        public string MimeType { get; }
        public long ExpectedContentLength { get; }
        public string TextEncodingName { get; }
    }

    public class NSHttpUrlResponse : NSUrlResponse
    {
        /// <summary>
        /// Here the expected content length is always -1 and the text encoding name always null.
        /// The real response takes them from the Content-Length header and from the charset in
        /// Content-Type.
        /// </summary>
        public NSHttpUrlResponse(NSUrl url, nint statusCode, string httpVersion, NSDictionary headerFields)
            : base(url, headerFields?["Content-Type"]?.ToString().Split(';')[0].Trim(), -1, null)
        {
            StatusCode = statusCode;
            AllHeaderFields = headerFields ?? new NSDictionary();
        }

        public nint StatusCode { get; }
        public NSDictionary AllHeaderFields { get; }
    }

    // The program's folder stands for the bundle: Info.plist is read from beside the running assembly.
    public class NSBundle : NSObject
    {
        private static readonly Lazy<NSBundle> _main = new(() => new NSBundle(AppContext.BaseDirectory));
        private readonly Lazy<NSDictionary> _info;

        private NSBundle(string directory)
        {
            BundlePath = System.IO.Path.TrimEndingDirectorySeparator(directory);
            _info = new Lazy<NSDictionary>(() => PropertyList.Load(System.IO.Path.Combine(BundlePath, "Info.plist")));
        }

        public static NSBundle MainBundle => _main.Value;

        public string BundlePath { get; }
        public NSDictionary InfoDictionary => _info.Value;
    }

    // Reads an XML property list (a missing file gives an empty dictionary).
    internal static class PropertyList
    {
        internal static NSDictionary Load(string path)
        {
            if (!File.Exists(path))
                return new NSDictionary();
            // A binary property list, which macOS also reads, is not XML and makes this load
            // throw.
            var dict = Xml.Load(path).Root?.Element("dict");
            return dict == null ? new NSDictionary() : ReadDict(dict);
        }

        private static NSDictionary ReadDict(XElement dict)
        {
            var result = new NSDictionary();
            string key = null;
            foreach (var element in dict.Elements())
            {
                if (element.Name.LocalName == "key")
                    key = element.Value;
                else if (key != null)
                {
                    var value = ReadValue(element);
                    if (value != null)
                        result.Entries[new NSString(key)] = value;
                    key = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Date and data values, which macOS reads as NSDate and NSData, give null here, so their
        /// key is left out of the dictionary.
        /// </summary>
        private static NSObject ReadValue(XElement element) => element.Name.LocalName switch
        {
            "string" => new NSString(element.Value),
            "true" => new NSNumber(true),
            "false" => new NSNumber(false),
            "integer" => new NSNumber(long.Parse(element.Value, CultureInfo.InvariantCulture)),
            "real" => new NSNumber(double.Parse(element.Value, CultureInfo.InvariantCulture)),
            "array" => NSArray.FromNSObjects(element.Elements().Select(ReadValue).Where(v => v != null).ToArray()),
            "dict" => ReadDict(element),
            _ => null,
        };
    }

    internal static class Xml
    {
        // Document type declarations are skipped, never fetched.
        internal static XDocument Load(string path)
        {
            using var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
            return XDocument.Load(reader);
        }
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        /// <summary>
        /// On macOS the parentheses hold the system's build number; here they hold the runtime's
        /// description of whatever system it runs on.
        /// </summary>
        public string OperatingSystemVersionString => $"Version {Environment.OSVersion.Version} ({RuntimeInformation.OSDescription})";
    }

    public class NSAutoreleasePool : NSObject
    {
        /// <summary>
        /// Nothing is pooled or released here; on macOS, disposing the pool drains the objects
        /// autoreleased into it.
        /// </summary>
        public NSAutoreleasePool() { }
    }

    public class NSNotification : NSObject
    {
        private NSNotification(string name, NSObject obj)
        {
            Name = name;
            Object = obj;
        }

        public static NSNotification FromName(string name, NSObject obj) => new NSNotification(name, obj);

        public string Name { get; }
        public NSObject Object { get; }
    }

    // Carries the values an interface file (.xib) gives an object it creates: its attributes and its rect.
    public class NSCoder : NSObject
    {
        internal readonly Dictionary<string, string> Values = new();

        public NSCoder() { }

        internal string this[string key] => Values.TryGetValue(key, out var value) ? value : null;
    }

    public enum AEEventClass : uint
    {
        Internet = 0x4755524C, // 'GURL'
    }

    public enum AEEventID : uint
    {
        GetUrl = 0x4755524C, // 'GURL'
    }

    // Apple Events never arrive here; the handlers are only kept.
    public class NSAppleEventManager : NSObject
    {
        private readonly Dictionary<(AEEventClass, AEEventID), (NSObject, Selector)> _handlers = new();

        public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager();

        public void SetEventHandler(NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID)
        {
            lock (_handlers)
                _handlers[(eventClass, eventID)] = (handler, handleEventSelector);
        }
    }

    public class NSAppleEventDescriptor : NSObject
    {
        private readonly List<NSAppleEventDescriptor> _items = new();

        private NSAppleEventDescriptor() { }

        public static NSAppleEventDescriptor ListDescriptor => new NSAppleEventDescriptor();

        public static NSAppleEventDescriptor DescriptorWithString(string str) => new NSAppleEventDescriptor { StringValue = str };

        // Items are numbered from 1; 0 appends.
        public void InsertDescriptor(NSAppleEventDescriptor descriptor, nint index)
        {
            if (index == 0 || index > _items.Count)
                _items.Add(descriptor);
            else
                _items.Insert((int)index - 1, descriptor);
        }

        public nint NumberOfItems => _items.Count;

        public NSAppleEventDescriptor DescriptorAtIndex(nint index) => index >= 1 && index <= _items.Count ? _items[(int)index - 1] : null;

        public string StringValue { get; private set; }
        public bool BooleanValue => bool.TryParse(StringValue, out var value) && value;
    }

    // Scripts are not run here (no access to the system): the result is null and errorInfo says why.
    public class NSAppleScript : NSObject
    {
        public NSAppleScript(string source) { Source = source; }

        public string Source { get; }

        public NSAppleEventDescriptor ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            errorInfo = new NSDictionary(new NSString("NSAppleScriptErrorMessage"), new NSString("AppleScript is not available here; the script was not run."));
            return null;
        }
    }

    public class NSUserNotification : NSObject
    {
        public string Title { get; set; }
        public NSDictionary UserInfo { get; set; }
    }

    public class NSUserNotificationCenter : NSObject
    {
    }

    public class NSUserNotificationCenterDelegate : NSObject
    {
        public virtual void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification) { }
        public virtual bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification) => false;
    }
}
