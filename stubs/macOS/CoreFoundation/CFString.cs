// Stand-in (macOS frameworks): CoreFoundation.CFString, strings handed to and from native code as handles of
// NSString objects.
using System.Collections.Concurrent;
using Foundation;
using ObjCRuntime;

namespace CoreFoundation
{
    public static class CFString
    {
        static readonly ConcurrentDictionary<NativeHandle, NSString> _native = new ConcurrentDictionary<NativeHandle, NSString>();

        public static NativeHandle CreateNative(string value)
        {
            if (value == null)
            {
                return NativeHandle.Zero;
            }
            var str = new NSString(value);
            _native[str.Handle] = str;
            return str.Handle;
        }

        public static void ReleaseNative(NativeHandle handle)
        {
            // Handles not made by CreateNative are ignored here, whereas the platform releases any
            // non-zero handle.
            if (_native.TryRemove(handle, out var str))
            {
                str.Dispose();
            }
        }

        public static string FromHandle(NativeHandle handle) => NSString.FromHandle(handle);
    }
}
