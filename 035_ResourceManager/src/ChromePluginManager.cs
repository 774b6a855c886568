/*
 * Manages a Chrome extension identified by a fixed ID. It detects the extension by searching for a
 * directory with that ID below a search root, and both installs and uninstalls by launching the
 * application with the extension's store page. Completion is reported through
 * InstallationFinished, which is raised as soon as the process is started.
 */
using System;
using System.Diagnostics;
using System.IO;
using Shared;

namespace ResourceManager
{
    public partial class ChromePluginManager : IPluginManager
    {
        /// <summary>
        /// The ID is both the directory name that IsInstalled searches for and the last segment of
        /// the store address.
        /// </summary>
        protected const string pluginID= "ehgclcimenklkdoppmdonobijicadncj";
        protected const string url = "https://chrome.google.com/webstore/detail/cd-ord-plugin/"+pluginID;
        private ILog log;

        public ChromePluginManager(ILog log)
        {
            this.log = log;
        }

        public bool IsInstalled
        {
            get
            {
                log.LogDebug(GetType(), "Callled");
                // Starts empty so that a failed search yields false instead of throwing.
                var dirs = new string[0];
                try
                {
                    // The search is recursive, so a directory with this name anywhere below the
                    // root counts as installed.
                    dirs = Directory.GetDirectories(ExtensionSearchRootPath(),pluginID,
                        SearchOption.AllDirectories);
                }
                catch (Exception e)
                {
                    log.LogStandard(GetType(), $"IsInstalled failed {e.Message}");
                }

                return dirs.Length != 0;
            }
        }

        public string Name => Programs.Chrome.ToString();

        public event EventHandler<InstallationStatus> InstallationFinished;

        public virtual void Install(bool silent)
        {
            log.LogDebug(GetType(), "Callled");
            Process.Start(ApplicationPath(), url);
            // Reports Completed right after launching, without waiting for the process to exit.
            TriggerInstallationFinished(InstallationStatus.Completed);
        }

        public virtual Programs SourceProgram()
        {
            return Programs.Chrome;
        }

        public virtual void Uninstall()
        {
            log.LogDebug(GetType(), "Callled");
            // Opens the same store page as Install.
            Process.Start(ApplicationPath(), url);
            TriggerInstallationFinished(InstallationStatus.Completed);
        }

        public void TriggerInstallationFinished(InstallationStatus status)
        {
            // The null-conditional call makes raising the event with no subscribers do nothing.
            InstallationFinished?.Invoke(this, status);
        }
    }
}
