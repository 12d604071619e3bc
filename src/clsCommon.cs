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
    }
}
