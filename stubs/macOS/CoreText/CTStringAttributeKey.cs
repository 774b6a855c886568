// Stand-in (macOS frameworks): CoreText.CTStringAttributeKey, the names of CoreText's text attributes.
using Foundation;

namespace CoreText
{
    public static class CTStringAttributeKey
    {
        public static NSString ForegroundColor { get; } = new NSString("CTForegroundColor");
    }
}
