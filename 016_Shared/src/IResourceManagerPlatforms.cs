/*
 * Platform extensions of IResourceManager. The Windows one adds registry save, delete and boolean
 * load, by default in the current user hive. The macOS one adds two folder paths.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared
{
	public interface IResourceManagerWin : IResourceManager
	{
		bool TrySaveToRegistry(string key, object value, bool useCurrentUserHive = true);
		bool TryDeleteRegistryKey(string key, bool useCurrentUserHive = true);
		bool? TryLoadRegistryBool(string key, bool useCurrentUserHive = true, bool? defaultValue = null);
	}

	public interface IResourceManagerMac : IResourceManager
	{
		string GetInstallInfoFolder();
		string GetPackageDownloadPath();
	}
}
