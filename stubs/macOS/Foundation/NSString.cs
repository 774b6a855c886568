// Stand-in (macOS frameworks): Foundation.NSString, an immutable string that compares by value; its size when drawn
// is estimated from the font's point size (the stand-in has no fonts).
using System;
using AppKit;
using CoreGraphics;

namespace Foundation
{
    public class NSString : NSObject
    {
        readonly string _value;

        public NSString() : this(string.Empty)
        {
        }

        public NSString(string str)
        {
            _value = str ?? throw new ArgumentNullException(nameof(str));
        }

        public static string FromHandle(IntPtr handle)
        {
            return Lookup(handle)?.ToString();
        }

        public CGSize StringSize(NSStringAttributes attributes) => NSFont.Measure(_value, attributes?.Font);

        public CGSize StringSize(NSDictionary attributes) => NSFont.Measure(_value, attributes?[NSStringAttributeKey.Font] as NSFont);

        public static implicit operator string(NSString str) => str?._value;

        public static implicit operator NSString(string str) => str == null ? null : new NSString(str);

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is NSString other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }
}
