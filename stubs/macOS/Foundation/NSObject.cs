// Stand-in (macOS frameworks): Foundation.NSObject, the base of every object. Each object gets a handle under which
// Runtime.GetNSObject and NSString.FromHandle find it again; it keeps what is set on it and draws or sends nothing.
// Bindings made for the Objective-C runtime (ClassHandle, InitializeHandle) run against the native stand-in.
// DidChangeValue tells the nib's bindings that observe the key (AppKit/NSBinding.cs).
using System;
using System.Collections.Concurrent;
using System.Reflection;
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

        protected internal NSObject(IntPtr handle)
        {
            _handle = Register(this, handle);
        }

        protected internal NSObject(NativeHandle handle) : this((IntPtr)handle)
        {
        }

        public NativeHandle Handle => _handle;

        public virtual NativeHandle ClassHandle => Class.GetHandle(GetType().GetCustomAttribute<RegisterAttribute>(false)?.Name ?? GetType().Name);

        // The stand-in runtime sends a message to the super class with the object itself.
        public NativeHandle SuperHandle => _handle;

        public bool IsDirectBinding { get; protected set; } = true;

        public NSObject Self => this;

        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null:
                    // Null gives null here, whereas Xamarin's FromObject gives NSNull.Null.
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

        protected void InitializeHandle(NativeHandle handle, string initSelector)
        {
            if (handle == NativeHandle.Zero)
            {
                throw new Exception($"Could not initialize an instance of the type '{GetType()}': the native '{initSelector}' method returned nil.");
            }
            if (handle != _handle)
            {
                _objects.TryRemove(_handle, out _);
                _handle = Register(this, handle);
            }
        }

        public virtual void AwakeFromNib()
        {
        }

        // Key-value coding: a dictionary answers for its keys, any other object for its public properties.
        public virtual NSObject ValueForKey(NSString key)
        {
            var property = GetType().GetProperty(key.ToString(), BindingFlags.Public | BindingFlags.Instance);
            // An unknown key gives null here, whereas NSObject raises NSUnknownKeyException for it
            // through valueForUndefinedKey:.
            return property == null ? null : FromObject(property.GetValue(this));
        }

        public NSDictionary GetDictionaryOfValuesFromKeys(NSString[] keys)
        {
            var values = new NSDictionary();
            foreach (var key in keys)
            {
                values.Items[key] = ValueForKey(key);
            }
            return values;
        }

        public virtual void WillChangeValue(string forKey)
        {
        }

        internal event Action<string> KeyChanged;

        public virtual void DidChangeValue(string forKey)
        {
            KeyChanged?.Invoke(forKey);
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
            // Only the registry entry is dropped, so Runtime.GetNSObject no longer finds the
            // object and Handle keeps its value; Xamarin also releases the native object and sets
            // Handle to zero.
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
