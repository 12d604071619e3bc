// Stand-in for the Acr.UserDialogs package, which no registry here serves: only what AboutPage calls.
// The phone's loading box is a line on the console.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title);
        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        public void ShowLoading(string title) => Console.WriteLine("[loading] " + title);

        public void HideLoading() { }
    }
}
