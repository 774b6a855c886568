// Stand-in (macOS frameworks): sends the P/Invoke calls that name macOS system libraries ("/System/Library/Frameworks/...",
// "/usr/lib/libobjc.dylib") to libmacos.so, the native stand-in built from native/macos.c, which answers "nothing".
// It is hooked in as soon as the stand-in assembly is loaded, i.e. when a method that uses any of its types is compiled.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace ObjCRuntime
{
    static class NativeStandIn
    {
        const string LibraryName = "libmacos.so";

        static IntPtr _library;

        [ModuleInitializer]
        internal static void Register()
        {
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += Resolve;
            var own = AssemblyLoadContext.GetLoadContext(typeof(NativeStandIn).Assembly);
            if (own != null && own != AssemblyLoadContext.Default)
            {
                own.ResolvingUnmanagedDll += Resolve;
            }
        }

        static IntPtr Resolve(Assembly assembly, string name)
        {
            if (!IsAppleLibrary(name))
            {
                return IntPtr.Zero;
            }

            if (_library == IntPtr.Zero)
            {
                var folder = Path.GetDirectoryName(typeof(NativeStandIn).Assembly.Location);
                var path = Path.Combine(string.IsNullOrEmpty(folder) ? AppContext.BaseDirectory : folder, LibraryName);
                if (!File.Exists(path))
                {
                    path = Path.Combine(AppContext.BaseDirectory, LibraryName);
                }
                _library = NativeLibrary.Load(path);
            }

            return _library;
        }

        static bool IsAppleLibrary(string name)
        {
            return name.StartsWith("/System/Library/", StringComparison.Ordinal)
                || name.StartsWith("/usr/lib/lib", StringComparison.Ordinal) && name.EndsWith(".dylib", StringComparison.Ordinal);
        }
    }
}
