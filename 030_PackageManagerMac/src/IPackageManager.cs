using PackageManagerMac;
using Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PackageManagerMac
{
    public interface IPackageManager
    {
        /// <summary>
        /// Get list of packages (install state and uptodate state is updated if checkInstallState is set)
        /// </summary>
        /// <returns></returns>
        Task<List<LanguagePackageInfo>> GetPackages(PlatForm platForm, bool checkInstallState = false);

        /// <summary>
        /// Downlod a package 
        /// </summary>
        /// <param name="installInfo"></param>
        /// <returns></returns>
        Task DownLoadPackage(InstallInfo installInfo, Action<Double> progress, CancellationToken token);

        /// <summary>
        /// Install/Upgrade a package
        /// </summary>
        /// <param name="installInfo"></param>
        /// <returns></returns>
        Task<ErrorTypes> InstallPackage(InstallInfo installInfo);
    }
}
