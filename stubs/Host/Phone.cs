// Stand-in for the phone that holds the updated app, in place of the platform's IApkInstaller: a folder.
// An installed app is <packageName>.apk in it, and a stand-in APK is just its manifest:
// <manifest package="…" versionName="…" />. The updated app's settings are settings.json in it.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace VisMobileUpdate.Host
{
    class Phone : IApkInstaller
    {
        readonly string folder;

        public Phone(string folder) => this.folder = folder;

        string Apk(string packageName) => Path.Combine(folder, packageName + ".apk");
        string Settings => Path.Combine(folder, "settings.json");

        public Task<string> GetAppVersion(string packageName)
        {
            if (!File.Exists(Apk(packageName))) throw new InvalidOperationException(packageName + " is not installed");
            return Task.FromResult((string)XElement.Load(Apk(packageName)).Attribute("versionName"));
        }

        public Task UninstallAppIfExists(string packageName)
        {
            File.Delete(Apk(packageName));
            return Task.CompletedTask;
        }

        public async Task DownloadAndInstallApkAsync(string apkUrl)
        {
            using (var client = new HttpClient())
            {
                var apk = await client.GetStringAsync(apkUrl);
                await File.WriteAllTextAsync(Apk((string)XElement.Parse(apk).Attribute("package")), apk);
            }
        }

        public Task<string> GetSettingsData() => Task.FromResult(File.Exists(Settings) ? File.ReadAllText(Settings) : "");

        public Task SetVisSettingsData(string visSettingsData) => File.WriteAllTextAsync(Settings, visSettingsData);
    }
}
