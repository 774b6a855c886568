// Stand-in (macOS frameworks): Foundation.NSNumber, a boxed number or boolean (as read from a property list).
using System;
using System.Globalization;

namespace Foundation
{
    public class NSNumber : NSObject
    {
        readonly object _value;

        public NSNumber(bool value)
        {
            _value = value;
        }

        public NSNumber(long value)
        {
            _value = value;
        }

        public NSNumber(double value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value is bool b ? (b ? "1" : "0") : Convert.ToString(_value, CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj) => obj is NSNumber other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();
    }
}
