/*
 * Drives the app end to end through Program.Main: each test feeds commands as console input,
 * captures console output, and checks what the page said and what is left installed in the phone
 * folder. The constructor copies the sample phone and update files into fresh temporary folders,
 * so a test can delete or overwrite them without touching the samples. Run then serves the update
 * copy with python's http.server on a free loopback port, points the app at it through
 * VIS_UPDATE_SERVER, and sets the culture before starting. Dispose kills that server.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using VisMobileUpdate.Host;
using Xunit;

namespace VisMobileUpdate.Tests
{
    // Each test starts the app as the start program does, on a copy of the sample phone,
    // with a copy of the sample update server's files served on 127.0.0.1.
    public class AboutPageTests : IDisposable
    {
        /// <summary>
        /// Climbs four folders from the test output folder to the stubs folder that holds the
        /// sample phone and update files.
        /// </summary>
        static readonly string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));
        readonly string phone = Directory.CreateTempSubdirectory().FullName;
        readonly string updates = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Set only when Run starts a server, so it can still be null in Dispose.
        /// </summary>
        Process server;

        public AboutPageTests()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(stubs, "phone")))
                File.Copy(file, Path.Combine(phone, Path.GetFileName(file)));
            foreach (var file in Directory.GetFiles(Path.Combine(stubs, "updates")))
                File.Copy(file, Path.Combine(updates, Path.GetFileName(file)));
        }

        public void Dispose() => server?.Kill();

        string Run(string typed, string culture = "en-US", bool serverUp = true)
        {
            // Binding to port 0 makes the OS pick a free port; the listener is stopped at once so
            // the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            if (serverUp)
            {
                // Redirecting stderr keeps http.server's per-request log off the test's console.
                server = Process.Start(new ProcessStartInfo("python3", $"-m http.server --bind 127.0.0.1 {port} --directory {updates}") { RedirectStandardError = true });
                // Polls until the server accepts a connection; once 50 retries 100 ms apart (about
                // 5 s) have failed, the next SocketException is not caught and fails the test.
                for (var tries = 0; ; tries++)
                    try { new TcpClient("127.0.0.1", port).Dispose(); break; }
                    catch (SocketException) when (tries < 50) { Thread.Sleep(100); }
            }
            // Set even with no server, so the app then gets a URL whose port nothing listens on,
            // which gives the unreachable-server case.
            Environment.SetEnvironmentVariable("VIS_UPDATE_SERVER", $"http://127.0.0.1:{port}/");
            // Main runs on this thread, so the app's text lookups use this culture.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            var output = new StringWriter();
            // Input ends after the typed text, so Main's ReadLine returns null and Main returns
            // once every command is handled.
            Console.SetIn(new StringReader(typed));
            Console.SetOut(output);
            Program.Main(new[] { phone });
            return output.ToString();
        }

        string Installed()
        {
            // Phone keeps an installed app as its package name plus .apk holding the manifest, so
            // this gives that package's versionName, or null when it is not installed.
            var apk = Path.Combine(phone, "com.companyname.vismobile.apk");
            return File.Exists(apk) ? (string)XElement.Load(apk).Attribute("versionName") : null;
        }

        [Theory]
        [InlineData("en-US", "== About (LeftToRight) [Close]", "Current version: 1.0.0.1", "Published version: 1.0.0.2", "[Check and update]")]
        [InlineData("ar-SA", "== About (RightToLeft) [إغلاق]", "الإصدار الحالي: 1.0.0.1", "الإصدار المنشور: 1.0.0.2", "[التحقق والتحديث]")]
        public void Start_ShowsTheVersionsInTheCulturesLanguage(string culture, string heading, string current, string published, string button)
        {
            // No commands typed, so only the start page is shown.
            var shown = Run("", culture);

            Assert.Contains(heading, shown);
            Assert.Contains(current, shown);
            Assert.Contains(published, shown);
            Assert.Contains(button, shown);
        }

        [Fact]
        public void Close_AnsweredNo_LeavesThePageAsItWas()
        {
            // Splitting on the exit prompt must give exactly two parts, so the prompt appeared
            // once; the page shown after answering No must match the text that ended the start
            // page.
            var shown = Run("close\nNo\n", "fr-FR").Split("(Exit page?) Are you sure to exit?\n[Yes] [No]?\n");

            Assert.Equal(2, shown.Length);
            Assert.StartsWith("== About", shown[1]);
            Assert.EndsWith(shown[1], shown[0]);
        }

        [Fact]
        public void CheckAndUpdate_AnsweredYes_InstallsThePublishedApkAndKeepsTheSettings()
        {
            // The second update checks that the newly installed version leaves nothing more to
            // update.
            var shown = Run("update\nYes\nupdate\n");

            Assert.Contains("(Visual) There is an update for the application. Do you want to update?", shown);
            Assert.Contains("(Version) The app has been updated.", shown);
            // The text before the last Ok-only alert must end with the no-update message from the
            // second update.
            Assert.EndsWith("(Version) There is no new update", shown.Substring(0, shown.LastIndexOf("\n[Ok]")));
            Assert.Equal("1.0.0.2", Installed());
            // The settings file must hold exactly this JSON, in clsVisSettingsXML's property
            // order, after the update.
            Assert.Equal("{\"visServerName\":\"VisServer\",\"visServerDataName\":\"VisData\",\"visSqlName\":\"sa\",\"visSqlPassword\":\"secret\",\"visIntSecurity\":\"0\",\"visUserName\":\"admin\"}",
                File.ReadAllText(Path.Combine(phone, "settings.json")));
        }

        [Fact]
        public void CheckAndUpdate_AnsweredNo_InstallsNothing()
        {
            Run("update\nNo\n");

            Assert.Equal("1.0.0.1", Installed());
        }

        /// <summary>
        /// installedAfter null means the app is left uninstalled, as in the last row, where the
        /// published APK is missing and the download gets 404.
        /// </summary>
        [Theory]
        [InlineData("unreachable server", "update\n", "(Published version) Connection refused", "(Version) There is no new update", "1.0.0.1")]
        [InlineData("version.xml", "", "(Published version) Data at the root level is invalid.", "Published version: \n", "1.0.0.1")]
        [InlineData("com.companyname.vismobile.apk", "update\nYes\n", "(Version) com.companyname.vismobile is not installed", "(Version) The app has been updated.", "1.0.0.2")]
        [InlineData("visMobileApp.apk", "update\nYes\n", "(Version) Response status code does not indicate success: 404", "", null)]
        public void ErrorPaths(string broken, string typed, string said, string thenSaid, string installedAfter)
        {
            // Deleting the name from both copies breaks whichever side has it, since File.Delete
            // ignores a missing file; "unreachable server" matches no file and instead keeps the
            // server down.
            File.Delete(Path.Combine(phone, broken));
            File.Delete(Path.Combine(updates, broken));
            // version.xml is rewritten as bare text, not XML, so the published version cannot be
            // parsed.
            if (broken == "version.xml") File.WriteAllText(Path.Combine(updates, broken), "1.0.0.2");

            var shown = Run(typed, serverUp: broken != "unreachable server");

            Assert.Contains(said, shown);
            Assert.Contains(thenSaid, shown);
            Assert.Equal(installedAfter, Installed());
        }
    }
}
