using System;
using System.Diagnostics;
using System.IO;

namespace Shared
{
    /// <summary>
    /// Information about the operating system the program runs on.
    /// </summary>
    public static class SystemInformation
    {
        /// <summary>
        /// The shell that runs scripts.
        /// </summary>
        public static string Shell()
        {
            return File.Exists("/bin/bash") ? "/bin/bash" : "/bin/sh";
        }

        /// <summary>
        /// Makes a script executable (chmod +x).
        /// </summary>
        /// <param name="scriptPath">Path to the script.</param>
        public static void MakeScriptExecutable(string scriptPath)
        {
            var startInfo = new ProcessStartInfo("chmod")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            startInfo.ArgumentList.Add("+x");
            startInfo.ArgumentList.Add(scriptPath);

            using (var process = Process.Start(startInfo))
            {
                process?.WaitForExit();
            }
        }

        /// <summary>
        /// Tells if the program runs on macOS of at least the given version.
        /// </summary>
        /// <param name="version">The version, e.g. "13.0.0".</param>
        public static bool IsMacOperatingSystemAtLeastVersion(string version)
        {
            if (!Version.TryParse(version, out var minimum))
            {
                return false;
            }

            return OperatingSystem.IsMacOSVersionAtLeast(minimum.Major, Math.Max(minimum.Minor, 0), Math.Max(minimum.Build, 0));
        }

        /// <summary>
        /// The name of the operating system: "macOS", "Windows" or "Linux".
        /// </summary>
        public static string OSName()
        {
            if (OperatingSystem.IsMacOS())
            {
                return "macOS";
            }

            if (OperatingSystem.IsWindows())
            {
                return "Windows";
            }

            if (OperatingSystem.IsLinux())
            {
                return "Linux";
            }

            return Environment.OSVersion.Platform.ToString();
        }
    }
}
