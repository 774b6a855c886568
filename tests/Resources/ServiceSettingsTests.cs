/*
 * Compares ResourceManagerMac's service lookups with the installed services.json. It covers the
 * URL for each listed service, the empty string returned for an unlisted service, the UseServices
 * list, and cloud URLs that take a {language} placeholder.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared;
using Xunit;

namespace Tests.Resources
{
    [Collection("Installed resources")]
    public class ServiceSettingsTests
    {
        readonly InstalledResources _resources;

        public ServiceSettingsTests(InstalledResources resources)
        {
            _resources = resources;
        }

        JObject SettingsFile(ResourceManagerMac.ResourceManagerMac rm)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(rm.SystemResourcePath(), "settings", "services.json")));
        }

        [Fact]
        public void ServiceUrlsComeFromTheSettingsFileAndPointAtThisMachine()
        {
            var rm = _resources.NewResourceManager();
            var urls = (JObject)SettingsFile(rm)["ServiceUrls"];

            Assert.NotEmpty(urls.Properties());
            foreach (var entry in urls.Properties())
            {
                var url = rm.GetServiceUrl(Enum.Parse<OnlineService>(entry.Name));
                Assert.Equal((string)entry.Value, url);
                Assert.Equal("127.0.0.1", new Uri(url).Host);
            }
        }

        [Fact]
        public void ServiceMissingFromTheSettingsFileHasNoUrl()
        {
            var rm = _resources.NewResourceManager();
            var listed = ((JObject)SettingsFile(rm)["ServiceUrls"]).Properties().Select(p => Enum.Parse<OnlineService>(p.Name)).ToList();
            // Picks the first OnlineService member not listed under ServiceUrls. If the file lists
            // every service, First throws and the test fails.
            var missing = Enum.GetValues<OnlineService>().First(s => !listed.Contains(s));

            Assert.Equal(string.Empty, rm.GetServiceUrl(missing));
        }

        [Fact]
        public void UseServiceFollowsTheSettingsFile()
        {
            var rm = _resources.NewResourceManager();
            // UseService must be true exactly for the services named in UseServices and false for
            // every other member.
            var used = SettingsFile(rm)["UseServices"].Select(name => Enum.Parse<OnlineService>((string)name)).ToList();

            Assert.NotEmpty(used);
            foreach (var service in Enum.GetValues<OnlineService>())
            {
                Assert.Equal(used.Contains(service), rm.UseService(service));
            }
        }

        [Fact]
        public void CloudUrlsTakeTheLanguage()
        {
            var rm = _resources.NewResourceManager();
            var file = SettingsFile(rm);

            // The placeholder is replaced by the given locale, for example da-DK in the Pdf URL
            // and nb-NO in the grammar URL.
            Assert.Equal(((string)file["CloudServiceUrls"]["Pdf"]).Replace("{language}", "da-DK"), rm.GetCloudServiceUrl(OnlineService.Pdf, "da-DK"));
            Assert.Equal(((string)file["CloudGrammarUrl"]).Replace("{language}", "nb-NO"), rm.GetCloudGrammarUrl("nb-NO"));
            // The MyWord URL must come back with no {language} placeholder left in it.
            Assert.DoesNotContain("{language}", rm.GetCloudServiceUrl(OnlineService.MyWord, "da-DK"));
        }
    }
}
