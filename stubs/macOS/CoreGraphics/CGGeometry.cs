// Stand-in (macOS frameworks): CoreGraphics' geometry, CGPoint, CGSize and CGRect (origin at the bottom left).
using System.Runtime.InteropServices;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public NFloat X;
        public NFloat Y;

        public CGPoint(NFloat x, NFloat y)
        {
            X = x;
            Y = y;
        }

        public CGPoint(double x, double y) : this((NFloat)x, (NFloat)y)
        {
        }

        public CGPoint(float x, float y) : this((NFloat)x, (NFloat)y)
        {
        }

        public static readonly CGPoint Empty;

        public bool IsEmpty => X == 0 && Y == 0;

        public static bool operator ==(CGPoint l, CGPoint r) => l.X == r.X && l.Y == r.Y;

        public static bool operator !=(CGPoint l, CGPoint r) => !(l == r);

        public override bool Equals(object obj) => obj is CGPoint p && p == this;

        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 31;

        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }

    public struct CGSize
    {
        public NFloat Width;
        public NFloat Height;

        public CGSize(NFloat width, NFloat height)
        {
            Width = width;
            Height = height;
        }

        public CGSize(double width, double height) : this((NFloat)width, (NFloat)height)
        {
        }

        public CGSize(float width, float height) : this((NFloat)width, (NFloat)height)
        {
        }

        public static readonly CGSize Empty;

        public bool IsEmpty => Width == 0 && Height == 0;

        public static bool operator ==(CGSize l, CGSize r) => l.Width == r.Width && l.Height == r.Height;

        public static bool operator !=(CGSize l, CGSize r) => !(l == r);

        public override bool Equals(object obj) => obj is CGSize s && s == this;

        public override int GetHashCode() => Width.GetHashCode() ^ Height.GetHashCode() * 31;

        public override string ToString() => $"{{Width={Width}, Height={Height}}}";
    }

    public struct CGRect
    {
        public CGPoint Location;
        public CGSize Size;

        public CGRect(CGPoint location, CGSize size)
        {
            Location = location;
            Size = size;
        }

        public CGRect(NFloat x, NFloat y, NFloat width, NFloat height) : this(new CGPoint(x, y), new CGSize(width, height))
        {
        }

        public CGRect(double x, double y, double width, double height) : this(new CGPoint(x, y), new CGSize(width, height))
        {
        }

        public CGRect(float x, float y, float width, float height) : this(new CGPoint(x, y), new CGSize(width, height))
        {
        }

        public static readonly CGRect Empty;

        public static readonly CGRect Infinite = new CGRect(-8.98846567431158E+307, -8.98846567431158E+307, double.MaxValue, double.MaxValue);

        public NFloat X { get => Location.X; set => Location.X = value; }

        public NFloat Y { get => Location.Y; set => Location.Y = value; }

        public NFloat Width { get => Size.Width; set => Size.Width = value; }

        public NFloat Height { get => Size.Height; set => Size.Height = value; }

        public NFloat Left => X;

        public NFloat Right => X + Width;

        public NFloat Top => Y;

        public NFloat Bottom => Y + Height;

        public bool IsEmpty => Width <= 0 || Height <= 0;

        public NFloat GetMaxX() => X + Width;

        public NFloat GetMaxY() => Y + Height;

        public bool Contains(CGPoint point) => point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;

        public bool Contains(NFloat x, NFloat y) => Contains(new CGPoint(x, y));

        public static bool operator ==(CGRect l, CGRect r) => l.Location == r.Location && l.Size == r.Size;

        public static bool operator !=(CGRect l, CGRect r) => !(l == r);

        public override bool Equals(object obj) => obj is CGRect r && r == this;

        public override int GetHashCode() => Location.GetHashCode() ^ Size.GetHashCode() * 31;

        public override string ToString() => $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
    }
}
