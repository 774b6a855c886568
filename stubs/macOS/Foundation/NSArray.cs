// Stand-in (macOS frameworks): Foundation.NSArray, an ordered list of objects (as read from a property list).
using System.Collections.Generic;

namespace Foundation
{
    public class NSArray : NSObject
    {
        internal readonly List<NSObject> Items = new List<NSObject>();
    }
}
