// The host's part, in place of a phone's platform: it starts the app's App class, shows its page as text,
// and passes the user's typed taps and answers to it.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VisMobileUpdate.Host
{
    public static class Program
    {
        static Program()
        {
            // Alerts are answered from the console, not by a dialog: every DisplayAlert message
            // goes to Answer.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Program), "Xamarin.SendAlert", (sender, alert) => Answer(alert));
        }

        public static void Main(string[] args)
        {
            var loop = new MainLoop();
            Page page = null;
            loop.Run(() => page = Start(args[0]));
            Show(page);
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                if (command.Trim() == "update")
                    loop.Run(() => ((IButtonController)Tree(page).OfType<Button>().First()).SendClicked());
                else if (command.Trim() == "close")
                    loop.Run(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
                Show(page);
            }
        }

        static Page Start(string phone)
        {
            clsCommon.UpdateServerUrl = Environment.GetEnvironmentVariable("VIS_UPDATE_SERVER") ?? clsCommon.UpdateServerUrl;
            DependencyService.RegisterSingleton<IApkInstaller>(new Phone(phone));
            var platform = new Platform();
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            var app = new App();
            var page = ((NavigationPage)app.MainPage).CurrentPage;
            app.MainPage.IsPlatformEnabled = page.IsPlatformEnabled = true;
            ((IPageController)page).SendAppearing();
            return page;
        }

        static void Answer(AlertArguments alert)
        {
            Console.WriteLine($"({alert.Title}) {alert.Message}");
            if (alert.Accept == null)
            {
                Console.WriteLine($"[{alert.Cancel}]");
                alert.SetResult(false);
                return;
            }
            Console.WriteLine($"[{alert.Accept}] [{alert.Cancel}]?");
            // Any reply other than the accept label (case aside), or end of input, counts as
            // cancel.
            alert.SetResult(string.Equals(Console.ReadLine()?.Trim(), alert.Accept, StringComparison.OrdinalIgnoreCase));
        }

        static void Show(Page page)
        {
            Console.WriteLine($"== {page.Title} ({page.FlowDirection}) " + string.Concat(page.ToolbarItems.Select(item => $"[{item.Text}]")));
            foreach (var text in Texts(page).Where(text => text != ""))
                Console.WriteLine(text);
            Console.WriteLine("Type update (the button) or close (the toolbar item):");
        }

        static IEnumerable<string> Texts(Element element) => element switch
        {
            Label label => new[] { label.Text },
            Button button => new[] { $"[{button.Text}]" },
            StackLayout row when row.Orientation == StackOrientation.Horizontal => new[] { string.Join(" ", row.Children.SelectMany(Texts)) },
            _ => ((IElementController)element).LogicalChildren.SelectMany(Texts)
        };

        static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
    }
}
