/*
 * Builds the list of installed voices by scanning each subdirectory of the configured voices path
 * for .hdr files, searched recursively, and parsing each file as XML. Each parse reads fields
 * under NUANCE/HEADER/PARAMETERS into a NuanceVoiceInfo. Files that fail to parse or that IsValid
 * rejects are logged and skipped. A failure in one directory is caught so the other directories
 * still load, and when the voices path cannot be listed an empty list comes back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Shared;

namespace DorveRia
{
    public interface INuanceVoiceInfoReader
    {
        List<NuanceVoiceInfo> FetchVoiceInfos();
    }

    public class NuanceVoiceXmlInfoReader : INuanceVoiceInfoReader
    {
        private readonly IResourceManager _resourceManager;
        private readonly ILog _log;

        public NuanceVoiceXmlInfoReader(ILog log, IResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
            _log = log;
        }

        public List<NuanceVoiceInfo> FetchVoiceInfos()
        {
            var result = new List<NuanceVoiceInfo>();

            var voiceDirectories = GetNuanceVoiceDirectories();

            if(voiceDirectories == null || voiceDirectories.Length == 0)
            {
                _log.LogDebug(GetType(), "Could not find any nuance voices");
                return result;
            }
            foreach (var directory in voiceDirectories)
            {
                // Errors from one directory are logged and skipped, so the remaining directories
                // still contribute voices.
                try{
                    LoadVoice(directory, result);
                }
                catch(Exception){
                    _log.LogDebug(GetType(), "Could not load voice for directory " + directory);
                }

            }

            return result;
        }

        private void LoadVoice(string directory, List<NuanceVoiceInfo> voiceInfos)
        {
            if(string.IsNullOrEmpty(directory)) return;
            var voiceFiles = GetVoiceConfigFiles(directory);

            foreach (var voiceFile in voiceFiles)
            {
                var voiceInfo = GetVoiceInfo(voiceFile);
                if(voiceInfo != null) voiceInfos.Add(voiceInfo);
            }
        }

        private string[] GetNuanceVoiceDirectories()
        {
            try{
                // Only the top-level subdirectories are returned; each one is searched recursively
                // later. The three handled errors return null, which FetchVoiceInfos treats as no
                // voices.
                return Directory.GetDirectories(_resourceManager.GetNuanceVoicesPath());
            }
            catch(UnauthorizedAccessException e){
                _log.LogException(GetType(), "Access permission error in " + _resourceManager.GetNuanceVoicesPath(), e);
                return null;
            }
            catch(PathTooLongException e){
                _log.LogException(GetType(), "Path to long error in " + _resourceManager.GetNuanceVoicesPath(), e);
                return null;
            }
            catch(DirectoryNotFoundException e){
                _log.LogException(GetType(), "Directory not found " + _resourceManager.GetNuanceVoicesPath(), e);
                return null;
            }

        }

        private string[] GetVoiceConfigFiles(string directory)
        {
            try{
                return Directory.GetFiles(directory, "*.hdr", SearchOption.AllDirectories);
            }
            catch(UnauthorizedAccessException e){
                _log.LogException(GetType(), "Access permission error in " + directory, e);
                return null;
            }
            catch(PathTooLongException e){
                _log.LogException(GetType(), "Path to long error in " + directory, e);
                return null;
            }
        }

        private NuanceVoiceInfo GetVoiceInfo(string file)
        {
            if(string.IsNullOrEmpty(file)) return null;
            try{
                var nuanceVoice = ReadFile(file);
                // Normalises the tag "no-NO" to "nb-NO"; GetNuanceVoiceLanguage maps both "no" and
                // "nb" to the same code.
                if(nuanceVoice.LangCode == "no-NO") nuanceVoice.LangCode = "nb-NO";
                if (!nuanceVoice.IsValid())
                {
                    _log.LogCritical(GetType(), "Voice info loaded is not valiid");
                    return null;
                }
                return nuanceVoice;
            }
            catch(Exception e){
                _log.LogException(GetType(), "could not read voice info", e);
                return null;
            }

        }

        private NuanceVoiceInfo ReadFile(string filename)
        {
		    var xmlDoc = new XmlDocument();
            using (var reader = new XmlTextReader(filename))
            {
		        reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
                // With no resolver, the reader fetches no external DTDs or entities referenced by
                // the file.
                reader.XmlResolver = null;
		        reader.MoveToContent();
		        xmlDoc.Load(reader);
            }
            var node = xmlDoc.SelectSingleNode("NUANCE/HEADER/PARAMETERS");
            // TryParse is case-sensitive here, so an unknown or empty gender leaves the default
            // VoiceGender value.
            Enum.TryParse(FetchNodeValue(node,"gender"), out VoiceGender gender);
            // ID combines the lowercased langcode and voice, so langcode "ABC" and voice "Anna"
            // give "nv_abc_anna". Missing fields become empty, giving something like "nv__anna".
            // Every voice gets the same four features.
            var info = new NuanceVoiceInfo
            {
                Gender = gender,
                Name = FetchNodeValue(node,"voice"),
                LangCode = FetchNodeValue(node,"langietf"),
                ID = "nv_" + FetchNodeValue(node,"langcode").ToLower() + "_" + FetchNodeValue(node, "voice").ToLower(),
                Features = new List<VoiceFeature> { VoiceFeature.Text, VoiceFeature.LetterName, VoiceFeature.IndexFile, VoiceFeature.SpeedLevels }
            };

            return info;
        }

        /// <summary>
        /// Returns the value of the named element's first child node, normally its text. A missing
        /// element, a null parent or an element without children all give an empty string.
        /// </summary>
        private string FetchNodeValue(XmlNode parentNode, string nodeName)
        {
            try {
                return parentNode.SelectSingleNode(nodeName).ChildNodes[0].Value;
            }catch(Exception) {
                return string.Empty;
            }
        }
    }
}
