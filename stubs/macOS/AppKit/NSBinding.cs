// Stand-in (macOS frameworks): Cocoa bindings as a nib declares them, <binding name=".." destination="id"
// keyPath=".."/> in a view's <connections> (read by NSStoryboard's loader). The key path is resolved through the
// [Export] names of the objects on it ("self" is the object itself). The value is shown at once, and again when an
// object on the path reports a change of its key through DidChangeValue. Bound are a text field's, a check box's and
// an image view's value, a button's image, and a view's toolTip and hidden. A bound check box's click writes its new
// state to the key path before its action is sent, as Cocoa does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Foundation;

namespace AppKit
{
    sealed class NSBinding
    {
        readonly NSView _view;
        readonly string _name;
        readonly NSObject _root;
        readonly string[] _keys;
        readonly List<(NSObject Owner, Action<string> Observer)> _observed = new List<(NSObject, Action<string>)>();

        NSBinding(NSView view, string name, NSObject root, string keyPath)
        {
            _view = view;
            _name = name;
            _root = root;
            _keys = keyPath.Split('.');
        }

        internal static void Bind(NSView view, string name, NSObject root, string keyPath)
        {
            var binding = new NSBinding(view, name, root, keyPath);
            if (name == "value" && view is NSButton button)
            {
                button.WriteBoundValue = () => binding.Write(button.State == NSCellStateValue.On);
            }
            binding.Show();
        }

        // Follows the path, observing each object on it for its key, and shows the value at its end.
        void Show()
        {
            foreach (var (owner, observer) in _observed)
            {
                owner.KeyChanged -= observer;
            }
            _observed.Clear();
            object value = _root;
            foreach (var key in _keys)
            {
                if (value is NSObject owner && key != "self")
                {
                    Action<string> observer = changed =>
                    {
                        if (changed == key)
                        {
                            Show();
                        }
                    };
                    owner.KeyChanged += observer;
                    _observed.Add((owner, observer));
                }
                value = Get(value, key);
            }

            switch (_name)
            {
                case "value" when _view is NSButton button:
                    button.State = value is true ? NSCellStateValue.On : NSCellStateValue.Off;
                    break;
                case "value" when _view is NSImageView imageView:
                    imageView.Image = value as NSImage;
                    break;
                case "value" when _view is NSControl control:
                    control.StringValue = value?.ToString() ?? string.Empty;
                    break;
                case "image" when _view is NSButton button:
                    button.Image = value as NSImage;
                    break;
                case "toolTip":
                    _view.ToolTip = value?.ToString();
                    break;
                case "hidden":
                    _view.Hidden = value is true;
                    break;
            }
        }

        void Write(object value)
        {
            var owner = _keys.Take(_keys.Length - 1).Aggregate((object)_root, Get);
            if (owner != null)
            {
                Property(owner, _keys.Last())?.SetValue(owner, value);
            }
        }

        static object Get(object owner, string key) => key == "self" ? owner : owner == null ? null : Property(owner, key)?.GetValue(owner);

        static PropertyInfo Property(object owner, string key)
        {
            return owner.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(p => p.GetCustomAttribute<ExportAttribute>()?.Selector == key);
        }
    }
}
