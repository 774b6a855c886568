// Stand-in (macOS frameworks): ObjCRuntime.Selector and Class, the names of messages and classes. As in Apple's
// runtime, a handle points at the name as a C string, which the native stand-in (native/macos.c) can read. Also the
// bindings' BindingImpl attribute and ThrowHelper, and the sending of a message to an exported method.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace ObjCRuntime
{
    public class Selector
    {
        static readonly ConcurrentDictionary<string, IntPtr> _names = new ConcurrentDictionary<string, IntPtr>();

        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static NativeHandle GetHandle(string name) => Intern(name);

        internal static IntPtr Intern(string name) => _names.GetOrAdd(name, n => Marshal.StringToCoTaskMemUTF8(n));
    }

    public class Class
    {
        public static NativeHandle GetHandle(string name) => Selector.Intern(name);
    }

    [Flags]
    public enum BindingImplOptions
    {
        GeneratedCode = 1,
        Optimizable = 2
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class BindingImplAttribute : Attribute
    {
        public BindingImplAttribute(BindingImplOptions options)
        {
        }
    }

    public static class ThrowHelper
    {
        public static void ThrowArgumentNullException(string argumentName)
        {
            throw new ArgumentNullException(argumentName);
        }
    }
}

namespace ObjCRuntime
{
    using System.Linq;
    using System.Reflection;
    using Foundation;

    // Sends a message as the Objective-C runtime would: to the method of the target that is exported with the selector.
    static class ExportedMethods
    {
        internal static object Send(object target, string selector, params object[] arguments)
        {
            var method = target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.GetCustomAttribute<ExportAttribute>()?.Selector == selector);
            return method?.Invoke(target, arguments.Take(method.GetParameters().Length).ToArray());
        }
    }
}
