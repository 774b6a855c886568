/*
 * Part of the browser extension manager. It finds the browser's user-data folder and program path
 * for each operating system and derives the plug-in state from them: installed when IsInstalled
 * holds, not installed when the user-data folder exists, otherwise prerequisites missing.
 */
using System;
using System.IO;
using Shared;

namespace ResourceManager
{
    /// <summary>
    /// Where Chrome keeps its extensions and where its program is, on the platform the program runs on;
    /// without Chrome's folder the extension can not be installed.
    /// </summary>
    public partial class ChromePluginManager
    {
        public PluginState GetPluginState()
        {
            if (IsInstalled)
            {
                return PluginState.IsInstalled;
            }

            return Directory.Exists(ExtensionSearchRootPath()) ? PluginState.NotInstalled : PluginState.PreRequisitesMissing;
        }

        protected virtual string ExtensionSearchRootPath()
        {
            if (OperatingSystem.IsWindows())
            {
                // Windows keeps the user data under local application data, macOS under the user's
                // Application Support, and any other system under ~/.config.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data");
            }

            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (OperatingSystem.IsMacOS())
            {
                return Path.Combine(home, "Library", "Application Support", "Google", "Chrome");
            }

            return Path.Combine(home, ".config", "google-chrome");
        }

        protected virtual string ApplicationPath()
        {
            if (OperatingSystem.IsWindows())
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Google", "Chrome", "Application", "chrome.exe");
            }

            if (OperatingSystem.IsMacOS())
            {
                return "/Applications/Google Chrome.app/Contents/MacOS/Google Chrome";
            }

            // On other systems only a bare program name is returned, which a process start looks
            // up on the search path.
            return "google-chrome";
        }
    }
}
