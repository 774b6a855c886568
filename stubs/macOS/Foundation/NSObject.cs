// Stand-in (macOS frameworks): Foundation.NSObject, the base of every object. Each object gets a handle under which
// Runtime.GetNSObject and NSString.FromHandle find it again; it keeps what is set on it and draws or sends nothing.
using System;
using System.Collections.Concurrent;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
    public class NSObject : IDisposable
    {
        static readonly ConcurrentDictionary<IntPtr, WeakReference<NSObject>> _objects = new ConcurrentDictionary<IntPtr, WeakReference<NSObject>>();
        static long _lastHandle = 0x1000;

        NativeHandle _handle;

        public NSObject()
        {
            _handle = Register(this, IntPtr.Zero);
        }

        protected NSObject(NSObjectFlag x) : this()
        {
        }

        protected NSObject(IntPtr handle)
        {
            _handle = Register(this, handle);
        }

        protected NSObject(NativeHandle handle) : this((IntPtr)handle)
        {
        }

        public NativeHandle Handle => _handle;

        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null:
                    return null;
                case NSObject o:
                    return o;
                case string s:
                    return new NSString(s);
                case bool b:
                    return new NSNumber(b);
                case float or double or decimal:
                    return new NSNumber(Convert.ToDouble(obj));
                case sbyte or byte or short or ushort or int or uint or long or ulong or nint or nuint:
                    return new NSNumber(Convert.ToInt64(obj));
                default:
                    throw new ArgumentException($"Can not box {obj.GetType()} into an NSObject");
            }
        }

        public void InvokeOnMainThread(Action action)
        {
            MainThread.Send(action);
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _objects.TryRemove(_handle, out _);
        }

        internal static NSObject Lookup(IntPtr handle)
        {
            return handle != IntPtr.Zero && _objects.TryGetValue(handle, out var reference) && reference.TryGetTarget(out var obj) ? obj : null;
        }

        static IntPtr Register(NSObject obj, IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                handle = new IntPtr(Interlocked.Add(ref _lastHandle, 16));
            }
            _objects[handle] = new WeakReference<NSObject>(obj);
            return handle;
        }
    }

    public sealed class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = null;

        NSObjectFlag()
        {
        }
    }
}
