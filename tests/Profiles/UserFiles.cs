using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Shared;

namespace Tests.ProfilesTests
{
    /// <summary>
    /// Empties what the user has stored in the user's resource folder (profiles, settings, own terms lists), so that a
    /// test starts from the installed program as a new user would.
    /// </summary>
    public static class UserFiles
    {
        public static void Clear(IResourceManager rm)
        {
            foreach (var folder in new[] { "profiles/user", "topics" })
            {
                var path = Path.Combine(rm.UserResourcePath(), folder);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            foreach (var file in new[] { "settings.json", "settings.xml" })
            {
                var path = Path.Combine(rm.UserResourcePath(), "settings", file);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }
    }

    /// <summary>
    /// Adds services to those the installed service settings say are used online (UseServices), as an installation
    /// that keeps them online would have it, and puts the file back on dispose.
    /// </summary>
    public sealed class ServicesInUse : IDisposable
    {
        readonly string _path;
        readonly string _before;

        public ServicesInUse(IResourceManager rm, params string[] services)
        {
            _path = Path.Combine(rm.SystemResourcePath(), "settings", "services.json");
            _before = File.ReadAllText(_path);
            var settings = JObject.Parse(_before);
            foreach (var service in services)
            {
                ((JArray)settings["UseServices"]).Add(service);
            }
            File.WriteAllText(_path, settings.ToString());
        }

        public void Dispose()
        {
            File.WriteAllText(_path, _before);
        }
    }
}
