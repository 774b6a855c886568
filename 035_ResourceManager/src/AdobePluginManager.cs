/*
 * Installs a plug-in folder for a host application by copying it recursively from the program's
 * own folder into the host's plug-in folder, and uninstalls it by deleting it from there. Each
 * platform subclass supplies the location of the plug-in folder. Install and Uninstall report
 * their outcome through InstallationFinished instead of throwing, and they log any exception.
 * GetPluginState reports installed, not installed or prerequisites missing, depending on whether
 * the plug-in folder and the host's folder exist.
 */
using System;
using System.IO;
using Shared;

namespace ResourceManager
{
    /// <summary>
    /// The plug-in for Adobe Acrobat: installed by copying it from the program's folder into Acrobat's plug-in
    /// folder (PluginSearchRootPath, given by the platform), uninstalled by removing it from there.
    /// </summary>
    public abstract class AdobePluginManager : IPluginManager
    {
        /// <summary>
        /// Used as the folder name both in the source and under the plug-in folder, so IsInstalled
        /// and Uninstall find what Install copied.
        /// </summary>
        protected const string pluginName = "IntoWords.acroplugin";
        private readonly ILog log;

        protected AdobePluginManager(ILog log)
        {
            this.log = log;
        }

        public abstract string PluginSearchRootPath();

        public virtual string PluginSourcePath()
        {
            return Path.Combine(AppContext.BaseDirectory, pluginName);
        }

        public bool IsInstalled
        {
            get
            {
                try
                {
                    // The plug-in is a folder, so only a directory counts. An error while building
                    // the path is logged and read as not installed.
                    return Directory.Exists(Path.Combine(PluginSearchRootPath(), pluginName));
                }
                catch (Exception e)
                {
                    log.LogStandard(GetType(), $"IsInstalled failed {e.Message}");
                    return false;
                }
            }
        }

        public string Name => Programs.Adobe.ToString();

        public PluginState GetPluginState()
        {
            if (IsInstalled)
            {
                return PluginState.IsInstalled;
            }

            // Acrobat keeps its plug-in folder in its own folder; without it Acrobat is not there
            var acrobatFolder = Directory.GetParent(PluginSearchRootPath().TrimEnd('/', '\\'));
            // Trailing separators are removed first because the parent of "A/B/" is "A/B" itself,
            // while the parent of "A/B" is "A". A null parent, as for a root path, counts as
            // missing.
            return acrobatFolder != null && acrobatFolder.Exists ? PluginState.NotInstalled : PluginState.PreRequisitesMissing;
        }

        public event EventHandler<InstallationStatus> InstallationFinished;

        public virtual Programs SourceProgram()
        {
            return Programs.Adobe;
        }

        public virtual void Install(bool silent)
        {
            log.LogDebug(GetType(), "Called");
            try
            {
                // Existing files are overwritten. If copying fails midway, the files already
                // copied stay in place and the event reports failure.
                CopyFolder(PluginSourcePath(), Path.Combine(PluginSearchRootPath(), pluginName));
                InstallationFinished?.Invoke(this, InstallationStatus.Installation_Succes);
            }
            catch (Exception e)
            {
                log.LogException(GetType(), "Installing the Adobe plug-in failed", e);
                InstallationFinished?.Invoke(this, InstallationStatus.Installation_Failed);
            }
        }

        public virtual void Uninstall()
        {
            log.LogDebug(GetType(), "Called");
            try
            {
                // Recursive delete. A missing folder throws and is reported as
                // Uninstallation_Failed.
                Directory.Delete(Path.Combine(PluginSearchRootPath(), pluginName), true);
                InstallationFinished?.Invoke(this, InstallationStatus.Uninstallation_Success);
            }
            catch (Exception e)
            {
                log.LogException(GetType(), "Uninstalling the Adobe plug-in failed", e);
                InstallationFinished?.Invoke(this, InstallationStatus.Uninstallation_Failed);
            }
        }

        private static void CopyFolder(string source, string target)
        {
            // A missing source fails before the target folder is created, so no empty plug-in
            // folder is left behind.
            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException($"No plug-in at {source}");
            }

            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (var folder in Directory.GetDirectories(source))
            {
                // Subfolders are copied depth-first under the same names.
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }
}
