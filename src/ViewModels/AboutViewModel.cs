/*
 * Holds a page title that starts as "About" and can be reassigned.
 */
namespace VisMobileUpdate.ViewModels
{
    public class AboutViewModel
    {
        public string Title { get; set; } = "About";
    }
}
