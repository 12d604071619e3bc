/*
 * Builds the app from its XAML and opens AboutPage as the first page of a NavigationPage.
 */
using VisMobileUpdate.Views;
using Xamarin.Forms;

namespace VisMobileUpdate
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new AboutPage());
        }
    }
}
