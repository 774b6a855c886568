// Stand-in (macOS frameworks): ObjCRuntime.Runtime, finds the managed object that stands behind a handle; NMath,
// math on NFloat values.
using System;
using Foundation;

namespace ObjCRuntime
{
    public static class Runtime
    {
        // The native stand-in has the _stret entry points on every machine, as Apple's runtime has them off ARM64.
        public static bool IsARM64CallingConvention => false;

        public static T GetNSObject<T>(IntPtr handle) where T : NSObject
        {
            return NSObject.Lookup(handle) as T;
        }

        // A handle the stand-in doesn't know gets a new object of that type around it.
        public static T GetINativeObject<T>(IntPtr handle, bool owns) where T : NSObject
        {
            return GetNSObject<T>(handle) ?? (T)Activator.CreateInstance(typeof(T), handle);
        }
    }
}

namespace ObjCRuntime
{
    using System.Runtime.InteropServices;

    // Math on NFloat values, as the bindings offer it.
    public static class NMath
    {
        public static NFloat Abs(NFloat value) => NFloat.Abs(value);

        public static NFloat Max(NFloat val1, NFloat val2) => NFloat.Max(val1, val2);

        public static NFloat Min(NFloat val1, NFloat val2) => NFloat.Min(val1, val2);
    }
}
