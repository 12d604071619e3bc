using System.Threading.Tasks;

namespace VisMobileUpdate
{
    /// <summary>
    /// The platform's service that reads, removes and installs the updated app on the device.
    /// </summary>
    public interface IApkInstaller
    {
        Task<string> GetAppVersion(string packageName);
        Task UninstallAppIfExists(string packageName);
        Task DownloadAndInstallApkAsync(string apkUrl);
        Task<string> GetSettingsData();
        Task SetVisSettingsData(string visSettingsData);
    }
}
