// Stand-in (macOS frameworks): Foundation.NSUserDefaults, the settings store. Values persist in
// ~/Library/Preferences/<bundle identifier>.plist; every change is written at once and a change made by another
// process is read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Foundation
{
    public class NSUserDefaults : NSObject
    {
        static readonly Lazy<NSUserDefaults> _standard = new Lazy<NSUserDefaults>(() =>
        {
            var name = NSBundle.MainBundle.BundleIdentifier ?? Assembly.GetEntryAssembly()?.GetName().Name ?? "NSGlobalDomain";
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return new NSUserDefaults(Path.Combine(home, "Library", "Preferences", name + ".plist"));
        });

        readonly object _lock = new object();
        readonly string _path;
        Dictionary<string, NSObject> _values = new Dictionary<string, NSObject>();
        DateTime _readStamp = DateTime.MinValue;

        NSUserDefaults(string path)
        {
            _path = path;
        }

        public static NSUserDefaults StandardUserDefaults => _standard.Value;

        public void SetString(string value, string defaultName)
        {
            Change(values => values[defaultName] = new NSString(value));
        }

        public void SetBool(bool value, string defaultName)
        {
            Change(values => values[defaultName] = new NSNumber(value));
        }

        public void RemoveObject(string defaultName)
        {
            Change(values => values.Remove(defaultName));
        }

        public string StringForKey(string defaultName)
        {
            // Any stored value gives its ToString here, an array or dictionary too, whereas
            // stringForKey: gives nil for those.
            return Get(defaultName)?.ToString();
        }

        public nint IntForKey(string defaultName)
        {
            var text = Get(defaultName)?.ToString() ?? string.Empty;
            // Like NSString.integerValue: leading blanks, a sign and the digits that follow; anything else gives 0.
            var i = 0;
            while (i < text.Length && char.IsWhiteSpace(text[i]))
            {
                i++;
            }
            var negative = i < text.Length && text[i] == '-';
            if (i < text.Length && (text[i] == '-' || text[i] == '+'))
            {
                i++;
            }
            long value = 0;
            while (i < text.Length && text[i] >= '0' && text[i] <= '9')
            {
                value = unchecked(value * 10 + (text[i] - '0'));
                i++;
            }
            return (nint)(negative ? -value : value);
        }

        public bool BoolForKey(string defaultName)
        {
            // Like NSString.boolValue: Y, y, T, t or a digit 1-9 after leading blanks, zeros and a sign.
            var text = (Get(defaultName)?.ToString() ?? string.Empty).TrimStart(' ', '\t', '+', '-', '0');
            return text.Length > 0 && "YyTt123456789".IndexOf(text[0]) >= 0;
        }

        NSObject Get(string defaultName)
        {
            lock (_lock)
            {
                Refresh();
                return _values.TryGetValue(defaultName, out var value) ? value : null;
            }
        }

        void Change(Action<Dictionary<string, NSObject>> change)
        {
            lock (_lock)
            {
                Refresh();
                change(_values);
                PropertyList.WriteDictionary(_path, _values);
                _readStamp = File.GetLastWriteTimeUtc(_path);
            }
        }

        void Refresh()
        {
            if (!File.Exists(_path))
            {
                return;
            }
            var stamp = File.GetLastWriteTimeUtc(_path);
            if (stamp == _readStamp)
            {
                return;
            }
            var values = new Dictionary<string, NSObject>();
            foreach (var pair in PropertyList.ReadDictionary(_path))
            {
                values[pair.Key.ToString()] = pair.Value;
            }
            _values = values;
            _readStamp = stamp;
        }
    }
}
