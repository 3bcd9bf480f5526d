// Stand-in for Acr.UserDialogs (not served here): the loading indicator prints a line.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ConsoleUserDialogs();

        class ConsoleUserDialogs : IUserDialogs
        {
            public void ShowLoading(string title = null) => Console.WriteLine($"[loading] {title ?? "Chargement..."}");
            public void HideLoading() => Console.WriteLine("[loading] fin");
        }
    }
}
