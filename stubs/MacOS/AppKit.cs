// Plain stand-in for the macOS API (AppKit), for building and running here; on a Mac the programs build against the real SDK.
// It keeps the values it is given and draws nothing. NSApplication.Main runs the delegate's start-up and
// then waits for Terminate; interface files (.xib) are read for the classes they create and their outlets.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSApplicationActivationPolicy : long
    {
        Regular = 0,
        Prohibited = 2,
    }

    public class NSApplication : NSObject
    {
        private static readonly object _gate = new();
        private static NSApplication _shared;
        private readonly ManualResetEventSlim _terminated = new(false);

        private NSApplication() { }

        public static NSApplication SharedApplication
        {
            get
            {
                lock (_gate)
                    return _shared ??= new NSApplication();
            }
        }

        /// <summary>
        /// Init here only creates the shared instance. On a Mac, NSApplication.Init also sets up
        /// the Cocoa runtime before any AppKit call.
        /// </summary>
        public static void Init() => _ = SharedApplication;

        // With no delegate set, the main interface file (Info.plist NSMainNibFile) supplies it. Then the
        // delegate's WillFinishLaunching, OpenFile for each argument that is not an option, and
        // DidFinishLaunching run on this thread, and Main blocks until Terminate is called.
        public static void Main(string[] args)
        {
            var app = SharedApplication;
            app._terminated.Reset();
            if (app.Delegate == null)
            {
                var mainNib = NSBundle.MainBundle.InfoDictionary["NSMainNibFile"]?.ToString();
                if (!string.IsNullOrEmpty(mainNib))
                    NibLoader.Load(mainNib, app);
            }
            app.Delegate?.WillFinishLaunching(NSNotification.FromName("NSApplicationWillFinishLaunchingNotification", app));
            foreach (var arg in args ?? Array.Empty<string>())
                if (!arg.StartsWith('-'))
                    app.Delegate?.OpenFile(app, arg);
            app.Delegate?.DidFinishLaunching(NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", app));
            app.Running = true;
            app._terminated.Wait();
            app.Running = false;
        }

        public NSApplicationDelegate Delegate { get; set; }
        public NSApplicationActivationPolicy ActivationPolicy { get; set; }
        public NSMenu MainMenu { get; set; }
        public NSObject ServicesProvider { get; set; }

        // True while Main waits for Terminate.
        public bool Running { get; private set; }

        // Makes Main return (on a Mac the process ends here).
        public void Terminate(NSObject sender) => _terminated.Set();
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void WillFinishLaunching(NSNotification notification) { }
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void DidBecomeActive(NSNotification notification) { }
        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
        public virtual bool OpenFile(NSApplication sender, string filename) => false;
    }

    [Flags]
    public enum NSWindowStyle : ulong
    {
        Titled = 1,
        Closable = 2,
        Miniaturizable = 4,
        Resizable = 8,
    }

    public enum NSBackingStore : ulong
    {
        Buffered = 2,
    }

    public class NSWindow : NSObject
    {
        private CGRect _contentRect;
        private NSView _contentView;

        public NSWindow(IntPtr handle) : base(handle) { }
        public NSWindow(NativeHandle handle) : base(handle) { }
        public NSWindow(NSCoder coder) { }

        /// <summary>
        /// bufferingType and deferCreation are ignored here, since nothing is drawn. AppKit uses
        /// them to choose the window's backing store and when it is created.
        /// </summary>
        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
            _contentRect = contentRect;
            StyleMask = aStyle;
            ContentView = new NSView(contentRect);
        }

        internal override void Decode(NSCoder coder)
        {
            Title = coder["title"] ?? Title;
            _contentRect = NibLoader.Rect(coder, "contentRect") ?? _contentRect;
            ContentView ??= new NSView(_contentRect);
        }

        public NSWindowStyle StyleMask { get; }
        public string Title { get; set; } = "";
        public string RepresentedFilename { get; private set; } = "";
        public bool MovableByWindowBackground { get; set; }
        public bool IsVisible { get; private set; }
        public NSViewController ContentViewController { get; set; }
        public NSWindowDelegate Delegate { get; set; }

        // The content view fills the window's content area.
        public NSView ContentView
        {
            get => _contentView;
            set
            {
                _contentView = value;
                if (value != null)
                    value.Frame = new CGRect(0, 0, _contentRect.Width, _contentRect.Height);
            }
        }

        /// <summary>
        /// This only marks the window visible. AppKit also makes the window key and brings it to
        /// the front of the screen.
        /// </summary>
        public void MakeKeyAndOrderFront(NSObject sender) => IsVisible = true;

        public void OrderFrontRegardless() => IsVisible = true;

        public void SetTitleWithRepresentedFilename(string filename)
        {
            RepresentedFilename = filename ?? "";
            Title = System.IO.Path.GetFileName(RepresentedFilename);
        }

        public void Close()
        {
            Delegate?.WillClose(NSNotification.FromName("NSWindowWillCloseNotification", this));
            IsVisible = false;
        }
    }

    public class NSWindowDelegate : NSObject
    {
        public virtual void WillClose(NSNotification notification) { }
        public virtual void WillMiniaturize(NSNotification notification) { }
    }

    public class NSWindowController : NSObject
    {
        private NSWindow _window;
        private bool _loadTried;

        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) { }
        public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }
        public NSWindowController(NSWindow window) { _window = window; }

        public string WindowNibName { get; }

        // The first read loads the window (LoadWindow) and then calls WindowDidLoad.
        public NSWindow Window
        {
            get
            {
                if (_window == null && !_loadTried)
                {
                    _loadTried = true;
                    LoadWindow();
                    if (_window != null)
                        WindowDidLoad();
                }
                return _window;
            }
            set => _window = value;
        }

        // Reads "<WindowNibName>.xib" with this controller as its File's Owner.
        public virtual void LoadWindow()
        {
            if (WindowNibName != null)
                NibLoader.Load(WindowNibName, this);
        }

        public virtual void WindowDidLoad() { }

        public virtual void Close() => _window?.Close();
    }

    public class NSViewController : NSObject
    {
        public NSViewController() { }
        public NSView View { get; set; }
    }

    [Flags]
    public enum NSViewResizingMask : ulong
    {
        WidthSizable = 2,
        HeightSizable = 16,
    }

    public enum NSDragOperation : ulong
    {
        None = 0,
        Copy = 1,
    }

    public interface INSDraggingInfo
    {
        NSPasteboard DraggingPasteboard { get; }
    }

    public class NSDraggingInfo : NSObject, INSDraggingInfo
    {
        public NSDraggingInfo(NSPasteboard pasteboard) { DraggingPasteboard = pasteboard; }
        public NSPasteboard DraggingPasteboard { get; }
    }

    public class NSView : NSObject
    {
        private readonly List<NSView> _subviews = new();
        private readonly List<string> _draggedTypes = new();

        public NSView() { }
        public NSView(CGRect frameRect) { Frame = frameRect; }

        internal override void Decode(NSCoder coder) => Frame = NibLoader.Rect(coder, "frame") ?? Frame;

        public CGRect Frame { get; set; }
        public CGRect Bounds => new CGRect(0, 0, Frame.Width, Frame.Height);
        public NSViewResizingMask AutoresizingMask { get; set; }
        public NSView Superview { get; private set; }
        public NSView[] Subviews => _subviews.ToArray();
        public string[] RegisteredDraggedTypes => _draggedTypes.ToArray();

        public void AddSubview(NSView aView)
        {
            aView.Superview?._subviews.Remove(aView);
            _subviews.Add(aView);
            aView.Superview = this;
        }

        public void RegisterForDraggedTypes(string[] newTypes) => _draggedTypes.AddRange(newTypes.Except(_draggedTypes));

        // Both binding styles: the older one takes the NSDraggingInfo class, the newer one INSDraggingInfo.
        // The class overloads pass on to the interface ones.
        public virtual NSDragOperation DraggingEntered(INSDraggingInfo sender) => NSDragOperation.None;
        public virtual NSDragOperation DraggingEntered(NSDraggingInfo sender) => DraggingEntered((INSDraggingInfo)sender);
        public virtual NSDragOperation DraggingUpdated(INSDraggingInfo sender) => NSDragOperation.None;
        public virtual NSDragOperation DraggingUpdated(NSDraggingInfo sender) => DraggingUpdated((INSDraggingInfo)sender);
        public virtual void DraggingExited(INSDraggingInfo sender) { }
        public virtual void DraggingExited(NSDraggingInfo sender) => DraggingExited((INSDraggingInfo)sender);
        public virtual bool PerformDragOperation(INSDraggingInfo sender) => false;
        public virtual bool PerformDragOperation(NSDraggingInfo sender) => PerformDragOperation((INSDraggingInfo)sender);
    }

    public class NSPasteboard : NSObject
    {
        private readonly List<NSPasteboardItem> _items = new();
        private readonly Dictionary<string, NSObject> _propertyLists = new();
        private nint _changeCount;

        private NSPasteboard() { }

        public static NSPasteboard CreateWithUniqueName() => new NSPasteboard();

        public string[] Types => _items.SelectMany(i => i.Types).Concat(_propertyLists.Keys).Distinct().ToArray();
        public NSPasteboardItem[] PasteboardItems => _items.ToArray();

        public bool CanReadItemWithDataConformingToTypes(string[] utiTypes) => _items.Any(i => i.Types.Intersect(utiTypes).Any());

        public NSObject GetPropertyListForType(string dataType) => _propertyLists.TryGetValue(dataType, out var value) ? value : null;

        // URL objects come from the items' file-url or url strings.
        public NSObject[] ReadObjectsForClasses(Class[] classArray, NSDictionary options)
        {
            if (!classArray.Any(c => typeof(NSUrl).IsAssignableFrom(c.Type)))
                return Array.Empty<NSObject>();
            return _items.Select(i => i.GetStringForType("public.file-url") ?? i.GetStringForType("public.url"))
                .Where(s => s != null).Select(s => (NSObject)new NSUrl(s)).ToArray();
        }

        public nint ClearContents()
        {
            _items.Clear();
            _propertyLists.Clear();
            return ++_changeCount;
        }

        public bool WriteObjects(NSPasteboardItem[] objects)
        {
            _items.AddRange(objects);
            _changeCount++;
            return true;
        }

        public bool SetPropertyListForType(NSObject plist, string dataType)
        {
            _propertyLists[dataType] = plist;
            _changeCount++;
            return true;
        }
    }

    public class NSPasteboardItem : NSObject
    {
        private readonly Dictionary<string, string> _strings = new();

        public NSPasteboardItem() { }

        public string[] Types => _strings.Keys.ToArray();

        public string GetStringForType(string type) => _strings.TryGetValue(type, out var value) ? value : null;

        public bool SetStringForType(string value, string type)
        {
            _strings[type] = value;
            return true;
        }
    }

    public class NSTextField : NSView
    {
        public NSTextField() { }
        public NSTextField(CGRect frameRect) : base(frameRect) { }

        public bool Editable { get; set; } = true;
        public bool Bezeled { get; set; } = true;
        public bool DrawsBackground { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public string StringValue { get; set; } = "";
    }

    public enum NSBezelStyle : ulong
    {
        Rounded = 1,
    }

    public class NSButton : NSView
    {
        public NSButton() { }
        public NSButton(CGRect frameRect) : base(frameRect) { }

        public string Title { get; set; } = "";
        public NSBezelStyle BezelStyle { get; set; }

        public event EventHandler Activated;

        public void PerformClick(NSObject sender) => Activated?.Invoke(this, EventArgs.Empty);
    }

    public class NSText : NSView
    {
        public string Value { get; set; } = "";
    }

    public class NSTextView : NSText
    {
    }

    public class NSProgressIndicator : NSView
    {
        public double DoubleValue { get; set; }
    }

    public class NSMenu : NSObject
    {
        private readonly List<NSMenuItem> _items = new();

        public NSMenu() : this("") { }
        public NSMenu(string aTitle) { Title = aTitle; }

        public string Title { get; set; }
        public bool AutoEnablesItems { get; set; } = true;
        public NSMenuItem[] Items => _items.ToArray();

        public void AddItem(NSMenuItem newItem) => _items.Add(newItem);
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem() : this("") { }
        public NSMenuItem(string title) { Title = title; }

        public NSMenuItem(string title, Selector selectorAction, string charCode)
        {
            Title = title;
            Action = selectorAction;
            KeyEquivalent = charCode;
        }

        public string Title { get; set; }
        public Selector Action { get; set; }
        public string KeyEquivalent { get; set; } = "";
        public NSMenu Submenu { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Here the separator is an ordinary enabled item titled "-". AppKit's separator item has
        /// an empty title and is drawn as a divider line.
        /// </summary>
        public static NSMenuItem SeparatorItem => new NSMenuItem("-");

        /// <summary>
        /// Nothing in this stub raises Activated, because there is no menu to click. In AppKit it
        /// fires when the user chooses the item.
        /// </summary>
        public event EventHandler Activated;
    }

    public enum NSStatusItemLength
    {
        Variable = -1,
        Square = -2,
    }

    // The menu bar is not drawn here; the status items are kept with their button title and menu.
    public class NSStatusBar : NSObject
    {
        private readonly List<NSStatusItem> _items = new();

        private NSStatusBar() { }

        public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

        /// <summary>
        /// The length argument is ignored here and every item is stored the same way. AppKit uses
        /// it to set the item's width in the menu bar.
        /// </summary>
        public NSStatusItem CreateStatusItem(NSStatusItemLength length)
        {
            var item = new NSStatusItem();
            lock (_items)
                _items.Add(item);
            return item;
        }

        public void RemoveStatusItem(NSStatusItem item)
        {
            lock (_items)
                _items.Remove(item);
        }
    }

    public class NSStatusItem : NSObject
    {
        internal NSStatusItem() { }

        public NSStatusBarButton Button { get; } = new NSStatusBarButton();
        public NSMenu Menu { get; set; }
    }

    public class NSStatusBarButton : NSButton
    {
    }

    public class NSMenuDelegate : NSObject
    {
        public NSMenuDelegate() { }
        protected NSMenuDelegate(NativeHandle handle) : base(handle) { }
        public virtual void MenuWillHighlightItem(NSMenu menu, NSMenuItem item) { }
        public virtual void MenuWillOpen(NSMenu menu) { }
    }

    // URLs and files are not opened here; each is recorded in OpenedUrls or OpenedFiles (with the application named for it).
    public class NSWorkspace : NSObject
    {
        private static readonly List<NSUrl> _opened = new();
        private static readonly List<(string Path, string AppName)> _openedFiles = new();

        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public static IReadOnlyList<NSUrl> OpenedUrls
        {
            get
            {
                lock (_opened)
                    return _opened.ToArray();
            }
        }

        public bool OpenUrl(NSUrl url)
        {
            if (url == null)
                return false;
            lock (_opened)
                _opened.Add(url);
            return true;
        }

        public static IReadOnlyList<(string Path, string AppName)> OpenedFiles
        {
            get
            {
                lock (_openedFiles)
                    return _openedFiles.ToArray();
            }
        }

        public bool OpenFile(string fullPath, string appName)
        {
            if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
                return false;
            lock (_openedFiles)
                _openedFiles.Add((fullPath, appName));
            return true;
        }
    }

    public enum NSAlertStyle : ulong
    {
        Warning = 0,
        Informational = 1,
        Critical = 2,
    }

    // The alert is written to the console and recorded in Shown, and RunModal returns at once, as if its first
    // button was pressed.
    public class NSAlert : NSObject
    {
        private readonly List<NSButton> _buttons = new();

        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSAlertStyle AlertStyle { get; set; }

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            _buttons.Add(button);
            return button;
        }

        private static readonly List<string> _shown = new();

        // Each alert run, as "message: informative text".
        public static IReadOnlyList<string> Shown
        {
            get
            {
                lock (_shown)
                    return _shown.ToArray();
            }
        }

        // The answer of the next alert run, set by a test's own call; each run answers with the first
        // button (NSAlertFirstButtonReturn) unless one is set.
        public static nint NextResponse { get; set; } = 1000;

        public nint RunModal()
        {
            Console.WriteLine($"[NSAlert {AlertStyle}] {MessageText}: {InformativeText}");
            lock (_shown)
                _shown.Add($"{MessageText}: {InformativeText}");
            var response = NextResponse;
            NextResponse = 1000;
            return response;
        }
    }

    // Nobody can choose a file here: RunModal returns at once as if the panel was cancelled (0), with no URL,
    // unless NextChoice names the file to be chosen by the next panel (then OK (1), with that file's URL).
    public class NSOpenPanel : NSObject
    {
        private NSOpenPanel() { }

        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        public static string NextChoice { get; set; }

        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        public bool AllowsMultipleSelection { get; set; }
        public NSUrl Url { get; private set; }

        public nint RunModal()
        {
            var choice = NextChoice;
            NextChoice = null;
            Url = choice == null ? null : NSUrl.FromFilename(choice);
            return choice == null ? 0 : 1; // NSModalResponseCancel or NSModalResponseOK
        }
    }

    // Reads a plain interface file (.xib) beside the program: it creates the objects it lists (class from
    // customClass, found by [Register] name), places views, sets the outlets it connects, then calls
    // AwakeFromNib on the created objects and the File's Owner.
    internal static class NibLoader
    {
        private static readonly Dictionary<string, Type> _elementTypes = new()
        {
            ["customObject"] = typeof(NSObject),
            ["window"] = typeof(NSWindow),
            ["view"] = typeof(NSView),
            ["customView"] = typeof(NSView),
            ["textView"] = typeof(NSTextView),
            ["textField"] = typeof(NSTextField),
            ["button"] = typeof(NSButton),
            ["progressIndicator"] = typeof(NSProgressIndicator),
        };

        internal static void Load(string nibName, NSObject owner)
        {
            var path = Path.Combine(NSBundle.MainBundle.BundlePath, nibName + ".xib");
            if (!File.Exists(path))
                throw new FileNotFoundException($"Interface file {nibName}.xib not found beside the program", path);
            var objects = Xml.Load(path).Root?.Element("objects")
                ?? throw new InvalidDataException($"{nibName}.xib has no <objects> element");

            var byId = new Dictionary<string, NSObject> { ["-2"] = owner, ["-3"] = NSApplication.SharedApplication };
            var created = new List<NSObject>();
            foreach (var element in objects.Elements())
                Create(element, null, byId, created);

            foreach (var outlet in objects.Descendants("outlet"))
            {
                var sourceId = outlet.Parent?.Parent?.Attribute("id")?.Value;
                var destinationId = outlet.Attribute("destination")?.Value;
                if (sourceId != null && destinationId != null && byId.TryGetValue(sourceId, out var source) && byId.TryGetValue(destinationId, out var destination))
                    SetOutlet(source, outlet.Attribute("property")?.Value, destination);
            }

            foreach (var obj in created)
                obj.AwakeFromNib();
            owner.AwakeFromNib();
        }

        private static void Create(XElement element, NSObject parent, Dictionary<string, NSObject> byId, List<NSObject> created)
        {
            if (element.Name.LocalName == "connections")
                return;
            var id = element.Attribute("id")?.Value;
            var obj = parent;
            if (id != null && !id.StartsWith('-') && _elementTypes.TryGetValue(element.Name.LocalName, out var baseType))
            {
                obj = Instantiate(element, baseType);
                byId[id] = obj;
                created.Add(obj);
                if (obj is NSView view)
                {
                    if (parent is NSWindow window && element.Attribute("key")?.Value == "contentView")
                        window.ContentView = view;
                    else if (parent is NSView superview && element.Parent?.Name.LocalName == "subviews")
                        superview.AddSubview(view);
                }
            }
            foreach (var child in element.Elements())
                Create(child, obj, byId, created);
        }

        private static NSObject Instantiate(XElement element, Type baseType)
        {
            var className = element.Attribute("customClass")?.Value;
            var type = baseType;
            if (className != null)
            {
                type = RegisterAttribute.FindType(className);
                if (type == null || !baseType.IsAssignableFrom(type))
                    throw new InvalidDataException($"No class registered as {className} (a {baseType.Name}) in the loaded assemblies");
            }

            var coder = new NSCoder();
            foreach (var attribute in element.Attributes())
                coder.Values[attribute.Name.LocalName] = attribute.Value;
            foreach (var rect in element.Elements("rect"))
                foreach (var attribute in rect.Attributes().Where(a => a.Name.LocalName != "key"))
                    coder.Values[rect.Attribute("key")?.Value + "." + attribute.Name.LocalName] = attribute.Value;

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            NSObject obj;
            var withCoder = type.GetConstructor(flags, new[] { typeof(NSCoder) });
            if (withCoder != null)
                obj = (NSObject)withCoder.Invoke(new object[] { coder });
            else
                obj = (NSObject)(type.GetConstructor(flags, Type.EmptyTypes)
                    ?? throw new InvalidDataException($"{type} has neither an NSCoder nor a parameterless constructor")).Invoke(null);
            obj.Decode(coder);
            return obj;
        }

        internal static CGRect? Rect(NSCoder coder, string key)
        {
            double Part(string name) => double.Parse(coder[key + "." + name] ?? "0", CultureInfo.InvariantCulture);
            return coder[key + ".width"] == null ? null : new CGRect(Part("x"), Part("y"), Part("width"), Part("height"));
        }

        // Sets the writable property of that name (any visibility, case ignored), most derived class first.
        private static void SetOutlet(NSObject target, string name, NSObject value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.CanWrite && p.PropertyType.IsInstanceOfType(value));
                if (property != null)
                {
                    property.SetValue(target, value);
                    return;
                }
            }
            throw new InvalidDataException($"{target.GetType()} has no outlet {name} of type {value.GetType()}");
        }
    }
}
