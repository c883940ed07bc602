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

        /// <summary>Waits until the screen shows the text; fails with what it shows.</summary>
        public static string WaitFor(this Screen screen, string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            string shown;
            while (!(shown = screen.Text).Contains(text))
            {
                Assert.True(DateTime.UtcNow < until, $"Waited for \"{text}\"; the screen shows:\n{shown}");
                Thread.Sleep(50);
            }
            return shown;
        }
    }
}
