using System;
using System.IO;
using System.Threading;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the app on the stand-in device through its MainLauncher activity, as a new process
    /// would: on a new empty data folder, or on the last one.
    /// </summary>
    static class Phone
    {
        public static Screen Start(bool fresh = true)
        {
            if (fresh)
            {
                string folder = Path.Combine(Path.GetTempPath(), "wcrew-tests", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            }
            // A new process opens its own database.
            var db = typeof(Mobile.App).GetField("_db", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Screen.Ui.Invoke(() => ((IDisposable)db.GetValue(null))?.Dispose());
            db.SetValue(null, null);
            return Screen.Launch(typeof(Mobile.Droid.MainActivity).Assembly);
        }

        /// <summary>A fresh install against fresh server data (changed by edit), its first-launch update done.</summary>
        public static Screen Installed(Action<Server.SeedData> edit = null)
        {
            TestServer.Start(edit);
            var screen = Start();
            screen.WaitFor("[button] Continue");
            return screen;
        }

        /// <summary>A fresh install, signed in through the login page.</summary>
        public static Screen SignedIn(string email = "admin@wcrew.test", string password = "admin123", Action<Server.SeedData> edit = null)
        {
            var screen = Installed(edit);
            screen.Step("Continue", "== Login ==");
            screen.Fill("email", email);
            screen.Fill("password", password);
            screen.Step("Login", "== Dashboard ==");
            return screen;
        }

        /// <summary>Waits until the screen shows the text; fails with what it shows.</summary>
        public static string WaitFor(this Screen screen, string text)
        {
            string shown = null;
            Until(() => (shown = screen.Text).Contains(text), () => $"Waited for \"{text}\"; the screen shows:\n{shown}");
            return shown;
        }

        public static void Until(Func<bool> done, Func<string> failure)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < until, failure());
                Thread.Sleep(50);
            }
        }

        /// <summary>Taps once the screen offers it, then waits until the screen shows the text.</summary>
        public static string Step(this Screen screen, string tap, string then)
        {
            Until(() =>
            {
                try { screen.Tap(tap); return true; }
                catch (InvalidOperationException) { return false; }
            }, () => $"Nothing to tap: {tap}; the screen shows:\n{screen.Text}");
            return screen.WaitFor(then);
        }

        /// <summary>Opens a page on top of the app, as a caller of it would.</summary>
        public static T Open<T>(Func<T> create) where T : Xamarin.Forms.Page
        {
            T page = null;
            Screen.Ui.Invoke(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page = create()));
            return page;
        }
    }
}
