// Stand-in (macOS frameworks): Foundation.NSRange, a location and a length.
namespace Foundation
{
    public struct NSRange
    {
        public nint Location;
        public nint Length;

        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }
    }
}
