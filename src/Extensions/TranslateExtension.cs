using System;
using System.Globalization;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisMobileUpdate.Extensions
{
    /// <summary>
    /// {translator:Translate Text=KEY}: KEY's text in the app's resources for the current culture, else KEY.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        static readonly ResourceManager resources = new ResourceManager("VisMobileUpdate.Resources.AppResources", typeof(TranslateExtension).Assembly);

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return resources.GetString(Text, CultureInfo.CurrentCulture) ?? Text;
        }
    }
}
