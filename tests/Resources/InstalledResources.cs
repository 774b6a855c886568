/*
 * Prepares the resource folder for the resource tests by running the bash install script once per
 * test process. It then hands out new ResourceManagerMac instances that share one warning-level
 * log in the temp folder. The collection definition makes xUnit share one InstalledResources among
 * every class marked [Collection("Installed resources")].
 */
using System;
using System.Diagnostics;
using System.IO;
using Shared;
using Xunit;

namespace Tests.Resources
{
    /// <summary>
    /// Runs the install step (stubs/macOS/install-resources.sh) once, as the README and CI do, so that
    /// ResourceManagerMac finds the program's resource folder where it looks for it.
    /// </summary>
    public class InstalledResources
    {
        /// <summary>
        /// Lazy runs Install only once, even if the fixture is constructed more than once. In
        /// Lazy's default thread-safe mode, an exception is cached and rethrown on every later
        /// access.
        /// </summary>
        static readonly Lazy<bool> _installed = new Lazy<bool>(Install);

        public InstalledResources()
        {
            // Constructing the fixture forces the install, and this assertion fails the fixture
            // unless Install returned true.
            Assert.True(_installed.Value);
        }

        public ILog Log { get; } = new Log(Path.Combine(Path.GetTempPath(), "resources-tests"), LogLevel.Warning);

        public ResourceManagerMac.ResourceManagerMac NewResourceManager()
        {
            return new ResourceManagerMac.ResourceManagerMac(Log);
        }

        static bool Install()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until it finds a folder that holds the script.
            // At the file system root Parent is null, which ends the loop.
            while (folder != null && !File.Exists(Path.Combine(folder.FullName, "stubs", "macOS", "install-resources.sh")))
            {
                folder = folder.Parent;
            }
            Assert.NotNull(folder);

            var start = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(folder.FullName, "stubs", "macOS", "install-resources.sh"));
            using (var process = Process.Start(start))
            {
                // Standard error is read in the background while standard output is drained, so
                // neither pipe can fill up and stall the script. The error text becomes the
                // failure message when the exit code is not zero.
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, errors.Result);
            }
            return true;
        }
    }

    [CollectionDefinition("Installed resources")]
    public class InstalledResourcesCollection : ICollectionFixture<InstalledResources>
    {
    }
}
