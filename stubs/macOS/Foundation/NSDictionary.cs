// Stand-in (macOS frameworks): Foundation.NSDictionary and NSMutableDictionary, objects by key; an absent key gives null.
using System.Collections;
using System.Collections.Generic;

namespace Foundation
{
    public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
    {
        internal readonly Dictionary<NSObject, NSObject> Items = new Dictionary<NSObject, NSObject>();

        public NSDictionary()
        {
        }

        public NSDictionary(NSDictionary other)
        {
            foreach (var pair in other.Items)
            {
                Items[pair.Key] = pair.Value;
            }
        }

        public NSObject this[NSObject key] => key != null && Items.TryGetValue(key, out var value) ? value : null;

        public NSObject this[NSString key] => this[(NSObject)key];

        public NSObject this[string key] => this[(NSObject)new NSString(key)];

        public override NSObject ValueForKey(NSString key) => this[key];

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary()
        {
        }

        public NSMutableDictionary(NSDictionary other) : base(other)
        {
        }

        public new NSObject this[NSObject key]
        {
            get => base[key];
            set => Items[key] = value;
        }

        public new NSObject this[NSString key]
        {
            get => base[key];
            set => Items[key] = value;
        }

        public void Add(NSObject key, NSObject value)
        {
            Items[key] = value;
        }
    }
}
