// Stand-in for the Acr.UserDialogs package: the loading and progress dialogs the app opens, shown
// on the console.
using System;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Only Black is defined in this stub; the package's MaskType also offers other backgrounds.
    /// </summary>
    public enum MaskType
    {
        Black
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, MaskType? maskType = null);
        IProgressDialog Progress(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        static IUserDialogs instance;

        // The package takes the Android activity; the console dialogs need nothing from it.
        public static void Init(object activity)
        {
            instance = new ConsoleDialogs();
        }

        public static IUserDialogs Instance
        {
            get { return instance ?? throw new InvalidOperationException("Call UserDialogs.Init(activity) in the first activity before using UserDialogs.Instance."); }
        }
    }

    class ConsoleDialogs : IUserDialogs
    {
        ProgressDialog loading;

        /// <summary>
        /// The mask type is ignored here and nothing is drawn, while the package uses it to shade
        /// the screen behind the loading dialog.
        /// </summary>
        public IProgressDialog Loading(string title = null, MaskType? maskType = null)
        {
            loading?.Dispose();
            return loading = new ProgressDialog("loading", title);
        }

        public IProgressDialog Progress(string title = null)
        {
            return new ProgressDialog("progress", title);
        }

        public void HideLoading()
        {
            loading?.Dispose();
        }
    }

    class ProgressDialog : IProgressDialog
    {
        readonly string kind;
        string title;
        int percent;
        bool open = true;

        public ProgressDialog(string kind, string title)
        {
            this.kind = kind;
            this.title = title;
            Show();
        }

        public string Title
        {
            get { return title; }
            set { title = value; Show(); }
        }

        public int PercentComplete
        {
            get { return percent; }
            set { percent = Math.Max(0, Math.Min(100, value)); Show(); }
        }

        void Show()
        {
            if (open)
                Console.WriteLine($"[{kind}] {title?.Replace("\n", " ")}" + (kind == "progress" ? $" {percent}%" : ""));
        }

        public void Dispose()
        {
            if (open)
                Console.WriteLine($"[{kind} closed]");
            open = false;
        }
    }
}
