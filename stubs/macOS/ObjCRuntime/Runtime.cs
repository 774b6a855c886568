// Stand-in (macOS frameworks): ObjCRuntime.Runtime, finds the managed object that stands behind a handle.
using System;
using Foundation;

namespace ObjCRuntime
{
    public static class Runtime
    {
        public static T GetNSObject<T>(IntPtr handle) where T : NSObject
        {
            return NSObject.Lookup(handle) as T;
        }
    }
}
