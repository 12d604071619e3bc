using Xamarin.Forms;

namespace VisMobileUpdate
{
    /// <summary>
    /// Static holder, so one language flag is shared app-wide.
    /// </summary>
    public class clsCommon
    {
        /// <summary>
        /// Defaults to false, so non-Arabic until explicitly set.
        /// </summary>
        public static bool IsArabic { get; set; }

        /// <summary>
        /// The update server's folder, which holds version.xml and visMobileApp.apk.
        /// </summary>
        public static string UpdateServerUrl { get; set; } = "https://updates.example/VisMobile/";
    }
}
