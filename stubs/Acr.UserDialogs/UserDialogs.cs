// Stands in for Acr.UserDialogs: the loading dialog (title and percent), shown on the host's screen as "[loading] ..."
// lines while it is open; UserDialogs.Open holds the one on top for the host's `screen`.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IProgressDialog Loading(string title);
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
    }

    public static class UserDialogs
    {
        private static readonly object gate = new object();

        public static IUserDialogs Instance { get; } = new Dialogs();

        /// <summary>The loading dialog on top of the screen, or null when none is open.</summary>
        public static IProgressDialog Open { get; internal set; }

        private class Dialogs : IUserDialogs
        {
            public IProgressDialog Loading(string title) => new ProgressDialog(title);
        }

        private class ProgressDialog : IProgressDialog
        {
            private readonly IProgressDialog below;
            private string title;
            private int percentComplete;

            public ProgressDialog(string title)
            {
                this.title = title;
                lock (gate)
                {
                    below = Open;
                    Open = this;
                }
                Console.WriteLine($"[loading] {this}");
            }

            public string Title
            {
                get => title;
                set { title = value; Console.WriteLine($"[loading] {this}"); }
            }

            public int PercentComplete
            {
                get => percentComplete;
                set { percentComplete = value; Console.WriteLine($"[loading] {this}"); }
            }

            public void Dispose()
            {
                lock (gate)
                    if (Open == this)
                        Open = below;
                Console.WriteLine($"[loading] closed: {title}");
            }

            public override string ToString() => percentComplete > 0 ? $"{title} ({percentComplete}%)" : title;
        }
    }
}
