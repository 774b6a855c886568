// Stand-in (macOS frameworks): Foundation.NSDictionary, objects by key; an absent key gives null.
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

        public NSObject this[NSObject key] => key != null && Items.TryGetValue(key, out var value) ? value : null;

        public NSObject this[string key] => this[(NSObject)new NSString(key)];

        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
