// Stand-in (macOS frameworks): Foundation.NSArray and NSMutableArray, ordered lists of objects; NSSet, an unordered
// one; NSIndexPath, the section and item of an element of a collection view.
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSArray : NSObject
    {
        internal readonly List<NSObject> Items = new List<NSObject>();

        /// <summary>
        /// Count is nint in this stub, while the platform's NSArray.Count is nuint.
        /// </summary>
        public nint Count => Items.Count;
    }

    public class NSMutableArray : NSArray
    {
        public void Add(NSObject obj)
        {
            Items.Add(obj);
        }

        public void Insert(NSObject obj, nint index)
        {
            Items.Insert((int)index, obj);
        }

        public void RemoveObject(nint index)
        {
            Items.RemoveAt((int)index);
        }
    }

    public class NSSet : NSObject
    {
        internal readonly List<NSObject> Items = new List<NSObject>();

        public NSSet(params NSObject[] objs)
        {
            foreach (var obj in objs)
            {
                if (!Items.Contains(obj))
                {
                    Items.Add(obj);
                }
            }
        }

        public T[] ToArray<T>() where T : NSObject => Items.Cast<T>().ToArray();
    }

    public class NSSet<T> : NSSet where T : NSObject
    {
        public NSSet(params T[] objs) : base(objs)
        {
        }
    }

    public class NSIndexPath : NSObject
    {
        NSIndexPath(nint item, nint section)
        {
            Item = item;
            Section = section;
        }

        public nint Item { get; }

        public nint Section { get; }

        public static NSIndexPath FromItemSection(nint item, nint section) => new NSIndexPath(item, section);

        public nuint[] GetIndexes() => new[] { (nuint)Section, (nuint)Item };

        public override bool Equals(object obj) => obj is NSIndexPath other && other.Item == Item && other.Section == Section;

        public override int GetHashCode() => (int)(Section * 397 ^ Item);
    }
}
