/*
 * Reads the external program, voice and work folder paths from the resource manager once, at
 * construction. It derives "input" and "output" subfolders of the work folder. Both are empty when
 * WorkFolder is empty, and DeleteFile then refuses every path, so no speech is generated.
 */
using System.IO;
using Shared;

namespace ReaderWin.Nuance;

public class NuanceVoiceConfig
{

    public string RootPath { get; set; }
    public string NuanceProgramPath { get; set; }
   
    public string WorkFolder { get; set; }
    public string VoicesPath { get; set; }
  
    public string InputFolder => !string.IsNullOrEmpty(this.WorkFolder)
        ? Path.Combine(this.WorkFolder, "input")
        : string.Empty;

    /// <summary>
    /// Holds the .raw, .wav and .idx files named after each request Id; InputFolder holds the text
    /// files.
    /// </summary>
    public string OutputFolder => !string.IsNullOrEmpty(this.WorkFolder)
        ? Path.Combine(this.WorkFolder, "output")
        : string.Empty;

    public int CleanUpInterval { get; set; } = 2;
    public int PurgeTimeMinutes { get; internal set; } = 30;

    public NuanceVoiceConfig(IResourceManager resourceManager)
    {
        RootPath = resourceManager.GetNuanceRootPath();
        NuanceProgramPath = resourceManager.GetNuanceProgramPath();
        WorkFolder = resourceManager.GetNuanceWorkFolder();
        VoicesPath = resourceManager.GetNuanceVoicesPath();
    }
}
