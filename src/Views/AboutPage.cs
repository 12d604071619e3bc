/*
 * Compares the app version installed on the device with the one published on an update server. If
 * the two differ, it can replace the installed package with a downloaded APK. A platform service
 * from DependencyService supplies the installed version, the stored settings JSON, and the
 * uninstall, download and install steps. The published version is read from the version element of
 * a version.xml file fetched over HTTP. Both version labels are filled each time the page appears.
 * The check-version handler reads the settings before any update and writes them back afterwards.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using VisMobileUpdate.Model;
using VisMobileUpdate.ViewModels;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using System.Globalization;
using Newtonsoft.Json;

namespace VisMobileUpdate.Views
{
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Platform installer service, resolved in the constructor.
        /// </summary>
        protected IApkInstaller ApkFile;
        private string lang = "en";
        /// <summary>
        /// Set by ReadSettings when settings text is found and null until then; SaveSetting does
        /// nothing while it is null.
        /// </summary>
        private clsVisSettingsXML vis_Settings;
        /// <summary>
        /// Overwritten by OnCheckVersion before it is compared with publishedVer.
        /// </summary>
        private string currentVer = "1.0.0.1";
        /// <summary>
        /// Set by OnCheckVersion and by LoadXmlData from the server's version.xml.
        /// </summary>
        private string publishedVer = "1.0.0.1";
        public string ServerName { get; set; }
        public string ServerNameCmb { get; set; }
        public string ServerDataName { get; set; }
        public string SqlName { get; set; }
        public string SqlPassword { get; set; }
        public bool MyIntSecurity { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public AboutPage()
        {
            InitializeComponent();

            ApkFile = DependencyService.Get<IApkInstaller>();
            // Two-letter ISO code of the current culture, such as "ar" or "en"; only "ar" switches
            // the layout and the text.
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // Kept in clsCommon.IsArabic, which every message on this page checks to choose Arabic
            // or English text.
            clsCommon.IsArabic = lang == "ar" ? true : false;
            visAboutForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }
        /// <summary>
        /// The version lookups show their own errors in alerts and return "", so a failure leaves a
        /// label empty; anything else thrown here is ignored.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                await GetVersions();
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Copies the stored settings JSON into the page properties; a null or empty string leaves
        /// vis_Settings and the properties unchanged.
        /// </summary>
        public async Task ReadSettings()
        {
            string vis_SettingsStr = await DependencyService.Get<IApkInstaller>().GetSettingsData();
            if (!string.IsNullOrEmpty(vis_SettingsStr))
            {
                vis_Settings = JsonConvert.DeserializeObject<clsVisSettingsXML>(vis_SettingsStr);

                ServerName = vis_Settings.visServerName;
                ServerDataName = vis_Settings.visServerDataName;
                SqlName = vis_Settings.visSqlName;
                SqlPassword = vis_Settings.visSqlPassword;
                // Only the exact text "1" gives true; "0", "true" and null all give false.
                MyIntSecurity = vis_Settings.visIntSecurity == "1" ? true : false;
                UserName = vis_Settings.visUserName;
            }
        }
        /// <summary>
        /// Serializes vis_Settings itself, so the page properties filled by ReadSettings are not
        /// copied back before saving.
        /// </summary>
        private async Task SaveSetting()
        {
            if (vis_Settings == null) { return; }

            string vis_SettingsStr = JsonConvert.SerializeObject(vis_Settings);
            await DependencyService.Get<IApkInstaller>().SetVisSettingsData(vis_SettingsStr);


        }
        /// <summary>
        /// The server request for the published version starts only after the installed-version
        /// lookup has finished.
        /// </summary>
        private async Task GetVersions()
        {
            lblCurrentVer.Text = await GetMyVersion();
            lblPublishVer.Text = await GetPublishedVersion();
        }
        private async void OnCheckVersion(object sender, EventArgs e)
        {
            string packageName = "com.companyname.vismobile";
            string apkUrl = clsCommon.UpdateServerUrl + "visMobileApp.apk";
            try
            {
                await Task.Delay(400); UserDialogs.Instance.ShowLoading("Please wait...");

                currentVer = await GetMyVersion();
                publishedVer = await GetPublishedVersion();

                UserDialogs.Instance.HideLoading();

                // The settings are read here so that SaveSetting at the end writes the same values
                // back, whether an update ran or not.
                await ReadSettings();

                if (!string.IsNullOrEmpty(publishedVer) && currentVer != publishedVer)
                {
                    string msg = clsCommon.IsArabic ? "يوجد تحديث للتطبيق هل تريد التحديث؟" : "There is an update for the application. Do you want to update?";
                    var isProceed = await DisplayAlert("Visual", msg, "Yes", "No");
                    if (isProceed)
                    {
                        await Task.Delay(400); UserDialogs.Instance.ShowLoading(clsCommon.IsArabic ? "يرجى الانتظار... جاري التحديث" : "Please wait... Updating");

                        // The installed package is removed before the new APK is downloaded and
                        // installed; an exception from either step goes to the catch below.
                        await DependencyService.Get<IApkInstaller>().UninstallAppIfExists(packageName);
                        await DependencyService.Get<IApkInstaller>().DownloadAndInstallApkAsync(apkUrl);

                        UserDialogs.Instance.HideLoading();

                        await Application.Current.MainPage.DisplayAlert("Version", clsCommon.IsArabic ? "تم تحديث التطبيق" : "The app has been updated.", "Ok");

                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert("Version", clsCommon.IsArabic ? "لا يوجد تحديث جديد" : "There is no new update", "Ok");
                }

                // Runs after either branch, including when the user answers No.
                await SaveSetting();

            }
            catch (Exception ex)
            {
                // Reached by exceptions from ReadSettings, the install steps or SaveSetting; the
                // version lookups handle their own errors.
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert("Version", ex.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// Any exception from the platform lookup is shown in an alert and turned into "", which
        /// callers compare like any other version string.
        /// </summary>
        private async Task<string> GetMyVersion()
        {
            try
            {
                string packageName = "com.companyname.vismobile";
                var version = await DependencyService.Get<IApkInstaller>().GetAppVersion(packageName);


                return version;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Version", ex.Message, "Ok");
                return "";
            }
        }
        private async Task<string> GetPublishedVersion()
        {
            string XMLversion = "";
            string url = clsCommon.UpdateServerUrl + "version.xml";
            try
            {

                string xmlContent = await DownloadXmlFileAsync(url);
                if (!string.IsNullOrEmpty(xmlContent))
                {
                    XDocument doc = XDocument.Parse(xmlContent);
                    XMLversion = (string)doc.Root.Element("version");
                }


                return XMLversion;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Published version", ex.Message, "Ok");
                return "";
            }
        }
        /// <summary>
        /// Uses a new HttpClient for each call and disposes it. A non-success status throws from
        /// EnsureSuccessStatusCode; errors are logged and rethrown so that callers alert them.
        /// </summary>
        public async Task<string> DownloadXmlFileAsync(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();

                    return await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {

                    Console.WriteLine("Error downloading file: " + ex.Message);
                    throw;
                }
            }
        }


        /// <summary>
        /// Same fetch and parse as GetPublishedVersion, but it shows the result in an alert and
        /// stores it in publishedVer; an empty body changes neither.
        /// </summary>
        public async Task LoadXmlData()
        {
            string XMLversion = "";
            var _currentVersion = AppInfo.VersionString;
            var _currentBuild = AppInfo.BuildString;
            string url = clsCommon.UpdateServerUrl + "version.xml";
            try
            {
                await Task.Delay(400); UserDialogs.Instance.ShowLoading("Please wait...");

                string xmlContent = await DownloadXmlFileAsync(url);
                if (!string.IsNullOrEmpty(xmlContent))
                {
                    XDocument doc = XDocument.Parse(xmlContent);
                    XMLversion = (string)doc.Root.Element("version");

                    await Application.Current.MainPage.DisplayAlert("Version", XMLversion, "Ok");
                    publishedVer = XMLversion;
                }
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert("Version", ex.Message, "Ok");

            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }

        }
        /// <summary>
        /// Shows the updating indicator, and finally hides it; no download or install is started
        /// here.
        /// </summary>
        private async void OnUpdateVersion(object sender, EventArgs e)
        {
            try
            {
                await Task.Delay(400); UserDialogs.Instance.ShowLoading(clsCommon.IsArabic ? "يرجى الانتظار... جاري التحديث" : "Please wait... Updating");
            }
            catch (Exception er)
            {
                UserDialogs.Instance.HideLoading();

                await Application.Current.MainPage.DisplayAlert("Version", er.Message, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Refreshes only the installed-version label; errors are already alerted inside
        /// GetMyVersion.
        /// </summary>
        private async void OnCurrentVerClicked(object sender, EventArgs e)
        {
            lblCurrentVer.Text = await GetMyVersion();
        }

        /// <summary>
        /// Refreshes only the published-version label; a failed fetch leaves it empty.
        /// </summary>
        private async void OnPublishVerClicked(object sender, EventArgs e)
        {
            lblPublishVer.Text = await GetPublishedVersion();

        }
        void OnExitCommand(object sender, System.EventArgs e)
        {
            // The confirmation prompt and the process shutdown both run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                {
                    var msg = clsCommon.IsArabic ? "هل أنت تأكيد الخروج؟" : "Are you sure to exit?";
                    var isProceed = await DisplayAlert(clsCommon.IsArabic ? "خروج ؟" : "Exit page?", msg, "Yes", "No");
                    if (isProceed)
                    {
                        try
                        {
                            // Closes the main window, then kills the process, then calls
                            // Environment.Exit; the catch repeats the same three calls.
                            Process.GetCurrentProcess().CloseMainWindow();
                            Process.GetCurrentProcess().Kill();
                            System.Environment.Exit(0);
                        }
                        catch (Exception er)
                        {
                            Process.GetCurrentProcess().CloseMainWindow();
                            Process.GetCurrentProcess().Kill();
                            System.Environment.Exit(0);
                        }
                    }
                }
            });
        }
    }
}
