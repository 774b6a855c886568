// Stand-in (macOS frameworks): AppKit.NSStoryboard and NSNib, which build objects from Interface Builder files found
// in the bundle's resource folder: <name>.storyboard and <name>.xib, read as the XML that Xcode writes (not
// compiled). Of that XML the stand-in reads:
// - an object element (windowController, viewController, window, view, customObject, button, menuItem, ...) with its
//   id and its class: customClass, a name registered with [Register], else the AppKit class the element names;
//   a storyboard controller is found by its storyboardIdentifier;
// - its children with key="window" (of a window controller), key="view" (of a view controller),
//   key="contentView" (of a window) and key="cell" (of a control: the cell's title is the control's text, and a
//   button cell of type="check" makes a check box, whose click turns its state), and the views under <subviews>;
// - its <connections>: <outlet property=".." destination="id"/> sets the property (an [Outlet] of the class, or a
//   property such as delegate); <action selector=".." target="id"/> of a control gives it that Target and Action,
//   which its click sends; <segue kind="relationship" relationship="window.shadowedContentViewController"
//   destination="id"/> gives a window controller its content view controller; <segue kind="embed" ../> under a
//   view controller makes the destination its child (with PrepareForSegue); <binding name=".." destination="id"
//   keyPath=".."/> of a view binds it to that object's key path (NSBinding.cs).
// An object is made through its handle constructor ((NativeHandle) or (IntPtr)), else (NSCoder), else (). Once all
// are connected each hears AwakeFromNib, and then a window controller is given its content view controller. The
// application scene of the main storyboard (<application> with its delegate outlet) gives NSApplication.Main its
// delegate. Layout, other attributes (sizes, fonts) and images are not read.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSStoryboard : NSObject
    {
        readonly XmlDocument _document;

        NSStoryboard(XmlDocument document)
        {
            _document = document;
        }

        internal static string PathOf(string name, NSBundle bundle) => Path.Combine((bundle ?? NSBundle.MainBundle).ResourcePath, name + ".storyboard");

        public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil)
        {
            var path = PathOf(name, storyboardBundleOrNil);
            if (!File.Exists(path))
            {
                throw new InvalidOperationException($"Could not find a storyboard named '{name}' in bundle {Path.GetDirectoryName(path)}");
            }
            return new NSStoryboard(NibLoader.Read(path));
        }

        public NSObject InstantiateControllerWithIdentifier(string identifier)
        {
            var element = NibLoader.Elements(_document).FirstOrDefault(e => e.GetAttribute("storyboardIdentifier") == identifier);
            if (element == null)
            {
                throw new InvalidOperationException($"Storyboard doesn't contain a controller with identifier '{identifier}'");
            }
            return new NibLoader(_document).Load(element);
        }

        internal NSApplicationDelegate InstantiateApplicationScene()
        {
            var application = NibLoader.Elements(_document).FirstOrDefault(e => e.Name == "application");
            return application == null ? null : ((NSApplication)new NibLoader(_document).Load(application)).Delegate;
        }
    }

    public class NSNib : NSObject
    {
        readonly XmlDocument _document;

        public NSNib(string nibName, NSBundle bundle)
        {
            var path = Path.Combine((bundle ?? NSBundle.MainBundle).ResourcePath, nibName + ".xib");
            if (!File.Exists(path))
            {
                throw new Exception("Could not initialize an instance of the type 'AppKit.NSNib': the native 'initWithNibNamed:bundle:' method returned nil.");
            }
            _document = NibLoader.Read(path);
        }

        // Builds the top level objects; the placeholder "File's Owner" (id -2) is the owner.
        public bool InstantiateNibWithOwner(NSObject owner, out NSArray topLevelObjects)
        {
            var loader = new NibLoader(_document);
            loader.Preset("-2", owner);
            topLevelObjects = new NSArray();
            var objects = _document.DocumentElement?["objects"];
            foreach (var element in objects?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>())
            {
                var id = element.GetAttribute("id");
                if (id == "-2" || !id.StartsWith("-", StringComparison.Ordinal))
                {
                    topLevelObjects.Items.Add(loader.Build(element));
                }
            }
            loader.Awake();
            return true;
        }
    }

    sealed class NibLoader
    {
        static readonly ConcurrentDictionary<string, Type> _classes = new ConcurrentDictionary<string, Type>();

        readonly XmlDocument _document;
        readonly Dictionary<string, NSObject> _objects = new Dictionary<string, NSObject>();
        readonly Dictionary<string, NSObject> _presets = new Dictionary<string, NSObject>();
        readonly List<NSObject> _created = new List<NSObject>();
        readonly List<(NSWindowController Controller, NSViewController Content)> _contents = new List<(NSWindowController, NSViewController)>();

        internal NibLoader(XmlDocument document)
        {
            _document = document;
        }

        internal static XmlDocument Read(string path)
        {
            var document = new XmlDocument { XmlResolver = null };
            using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                document.Load(reader);
            }
            return document;
        }

        internal static IEnumerable<XmlElement> Elements(XmlNode node) => node.SelectNodes(".//*").OfType<XmlElement>();

        internal void Preset(string id, NSObject obj)
        {
            _presets[id] = obj;
        }

        internal NSObject Load(XmlElement element)
        {
            var obj = Build(element);
            Awake();
            return obj;
        }

        // Once all are connected, each object awakes; then a window controller gets its content (whose view loads).
        internal void Awake()
        {
            foreach (var obj in _created)
            {
                obj.AwakeFromNib();
            }
            _created.Clear();
            foreach (var (controller, content) in _contents)
            {
                controller.ContentViewController = content;
            }
            _contents.Clear();
        }

        internal NSObject Build(XmlElement element)
        {
            var id = element.GetAttribute("id");
            if (_objects.TryGetValue(id, out var known))
            {
                return known;
            }
            var obj = _presets.TryGetValue(id, out var preset) ? preset
                : element.Name == "application" ? NSApplication.SharedApplication
                : Create(ClassOf(element));
            if (id.Length > 0)
            {
                _objects[id] = obj;
            }
            _created.Add(obj);

            foreach (var child in element.ChildNodes.OfType<XmlElement>())
            {
                switch (child.GetAttribute("key"))
                {
                    case "window" when obj is NSWindowController controller:
                        controller.SetWindowFromNib((NSWindow)Build(child));
                        break;
                    case "view" when obj is NSViewController controller:
                        controller.SetViewFromNib((NSView)Build(child));
                        break;
                    case "contentView" when obj is NSWindow window:
                        window.ContentView = (NSView)Build(child);
                        break;
                    case "cell" when obj is NSControl cellControl:
                        cellControl.Cell = (NSCell)Build(child);
                        ReadCell(cellControl, child);
                        break;
                }
                if (child.Name == "subviews" && obj is NSView view)
                {
                    foreach (var subview in child.ChildNodes.OfType<XmlElement>())
                    {
                        view.AddSubview((NSView)Build(subview));
                    }
                }
            }

            foreach (var connection in element["connections"]?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>())
            {
                var destination = connection.GetAttribute("destination");
                if (connection.Name == "outlet")
                {
                    SetOutlet(obj, connection.GetAttribute("property"), Build(Find(destination)));
                }
                else if (connection.Name == "action" && obj is NSControl control)
                {
                    control.Target = Build(Find(connection.GetAttribute("target")));
                    control.Action = new Selector(connection.GetAttribute("selector"));
                }
                else if (connection.Name == "binding" && obj is NSView bound)
                {
                    NSBinding.Bind(bound, connection.GetAttribute("name"), Build(Find(destination)), connection.GetAttribute("keyPath"));
                }
                else if (connection.Name == "segue" && connection.GetAttribute("kind") == "relationship"
                    && connection.GetAttribute("relationship").EndsWith("ContentViewController", StringComparison.OrdinalIgnoreCase)
                    && obj is NSWindowController windowController)
                {
                    _contents.Add((windowController, (NSViewController)Build(Find(destination))));
                }
            }

            if (obj is NSViewController parent)
            {
                foreach (var segue in Elements(element).Where(e => e.Name == "segue" && e.GetAttribute("kind") == "embed"))
                {
                    var child = (NSViewController)Build(Find(segue.GetAttribute("destination")));
                    parent.PrepareForSegue(new NSStoryboardSegue(segue.GetAttribute("identifier"), parent, child), parent);
                    parent.AddChildViewController(child);
                }
            }
            return obj;
        }

        // A cell's title is its control's text; a button cell of type check makes its button a check box.
        static void ReadCell(NSControl control, XmlElement cell)
        {
            var button = control as NSButton;
            if (cell.HasAttribute("title"))
            {
                if (button != null)
                {
                    button.Title = cell.GetAttribute("title");
                }
                else
                {
                    control.StringValue = cell.GetAttribute("title");
                }
            }
            if (button != null && cell.GetAttribute("type") == "check")
            {
                button.SetButtonType(NSButtonType.Switch);
            }
        }

        XmlElement Find(string id)
        {
            return Elements(_document).FirstOrDefault(e => e.GetAttribute("id") == id)
                ?? throw new InvalidOperationException($"No object with id '{id}' in the storyboard");
        }

        // Interface Builder falls back on the element's own class when the custom class is unknown.
        static Type ClassOf(XmlElement element)
        {
            var name = element.Name switch
            {
                "customObject" => "NSObject",
                "customView" or "containerView" => "NSView",
                "wkWebView" => "WKWebView",
                _ => "NS" + char.ToUpperInvariant(element.Name[0]) + element.Name.Substring(1)
            };
            var custom = element.GetAttribute("customClass");
            return (custom.Length > 0 ? FindClass(custom) : null) ?? FindClass(name)
                ?? throw new InvalidOperationException($"Unknown class '{name}' in the storyboard");
        }

        internal static Type FindClass(string name)
        {
            if (_classes.TryGetValue(name, out var known))
            {
                return known;
            }
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).Where(t => typeof(NSObject).IsAssignableFrom(t)).ToList();
            var found = types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name)
                ?? types.FirstOrDefault(t => t.Assembly == typeof(NSObject).Assembly && t.Name == name);
            return found == null ? null : _classes[name] = found;
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        internal static NSObject Create(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var (constructor, argument) = type.GetConstructor(flags, new[] { typeof(NativeHandle) }) is { } byNativeHandle ? (byNativeHandle, (object)NativeHandle.Zero)
                : type.GetConstructor(flags, new[] { typeof(IntPtr) }) is { } byIntPtr ? (byIntPtr, IntPtr.Zero)
                : type.GetConstructor(flags, new[] { typeof(NSCoder) }) is { } byCoder ? (byCoder, new NSCoder())
                : (type.GetConstructor(flags, Type.EmptyTypes), null);
            if (constructor == null)
            {
                throw new InvalidOperationException($"{type} has no constructor that a storyboard can use");
            }
            try
            {
                return (NSObject)constructor.Invoke(argument == null ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static void SetOutlet(NSObject obj, string name, NSObject value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var capitalized = char.ToUpperInvariant(name[0]) + name.Substring(1);
            for (var type = obj.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, flags) ?? type.GetProperty(capitalized, flags);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(obj, value);
                    return;
                }
            }
            throw new InvalidOperationException($"[{obj.GetType().Name} setValue:forUndefinedKey:]: this class is not key value coding-compliant for the key {name}.");
        }
    }
}
