/*
 * Collects the engine paths and settings from the resource manager once, at construction. It
 * derives the full executable path and the input and output subfolders of the work folder. The
 * cleanup interval and purge age default to 2 and 30 minutes.
 */
using Shared;
using System.IO;

namespace DorveRia
{
    public class NuanceVoiceConfig
    {
        public int CleanUpInterval { get; set; } = 2; // Minutes
        /// <summary>
        /// Files older than this many minutes are deleted by the directory cleaner.
        /// </summary>
        public int PurgeTimeMinutes { get; internal set; } = 30;

        public NuanceVoiceConfig(IResourceManager resourceManager)
        {
            RootPath = resourceManager.GetNuanceRootPath();
            NuanceProgramPath = resourceManager.GetNuanceProgramPath();
            WorkFolder = resourceManager.GetNuanceWorkFolder();
            VoicesPath = resourceManager.GetNuanceVoicesPath();
            NuanceExecutable = resourceManager.GetNuanceExecutable();

            // Computed once here, so setting NuanceProgramPath or NuanceExecutable later does not
            // change it.
            NuanceFullPathExecutable = Path.Combine(NuanceProgramPath, NuanceExecutable);

            UseUnicodeForIndexFile = resourceManager.UseUnicodeForNuanceIndexFile();
        }

        public string RootPath { get; set; }

        public string NuanceProgramPath { get; set; }

        public string NuanceExecutable { get; set; }

        public string NuanceFullPathExecutable { get; internal set; }

        public string WorkFolder { get; set; }

        public string VoicesPath { get; set; }

        /// <summary>
        /// An empty WorkFolder yields an empty path here instead of a path relative to the current
        /// directory.
        /// </summary>
        public string InputFolder => string.IsNullOrEmpty(WorkFolder) ? string.Empty : Path.Combine(WorkFolder, "input");

        public string OutputFolder => string.IsNullOrEmpty(WorkFolder) ? string.Empty : Path.Combine(WorkFolder, "output");

        public bool UseUnicodeForIndexFile { get; set; }

        public bool ExecutableExists()
        {
            return File.Exists(NuanceFullPathExecutable);
        }
    }
}
