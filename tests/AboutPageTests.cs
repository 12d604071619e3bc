using System;
using System.Globalization;
using System.IO;
using VisMobileUpdate.Host;
using Xunit;

namespace VisMobileUpdate.Tests
{
    public class AboutPageTests
    {
        static string Run(string culture, string typed)
        {
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            var output = new StringWriter();
            Console.SetIn(new StringReader(typed));
            Console.SetOut(output);
            Program.Main(new string[0]);
            return output.ToString();
        }

        [Theory]
        [InlineData("en-US", "== About (LeftToRight) [Close]", "Current version:", "[Check and update]")]
        [InlineData("ar-SA", "== About (RightToLeft) [إغلاق]", "الإصدار الحالي:", "[التحقق والتحديث]")]
        public void Start_ShowsTheAboutPageInTheCulturesLanguage(string culture, string heading, string label, string button)
        {
            var shown = Run(culture, "");

            Assert.Contains(heading, shown);
            Assert.Contains(label, shown);
            Assert.Contains(button, shown);
        }

        [Fact]
        public void Close_AnsweredNo_LeavesThePageAsItWas()
        {
            var shown = Run("en-US", "close\nNo\n").Split("(Exit page?) Are you sure to exit?\n[Yes] [No]?\n");

            Assert.Equal(2, shown.Length);
            Assert.StartsWith("== About", shown[1]);
            Assert.EndsWith(shown[1], shown[0]);
        }
    }
}
