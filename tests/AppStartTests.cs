using StandIn;
using Xunit;

namespace Tests
{
    public class AppStartTests
    {
        [Fact]
        public void FirstLaunchUpdatesThenKeptSignInOpensDashboard()
        {
            var screen = Phone.Installed();
            var shown = screen.Text;
            Assert.Contains("1 Common", shown);
            Assert.Contains("1 RaldaVik", shown);
            Assert.Contains("[progress 1.0]", shown);

            screen.Step("Continue", "== Login ==");
            screen.Fill("email", "admin@wcrew.test");
            screen.Fill("password", "admin123");
            screen.Step("Login", "== Dashboard ==");

            // Started again: no update (it would stop at an error with the server down).
            TestServer.Stop();
            // With fresh set to false the data folder is kept, so the stored sign-in and data
            // survive the restart.
            screen = Phone.Start(fresh: false);
            shown = screen.WaitFor("== Dashboard ==");
            Assert.Contains("Ana Reyes", shown);
            Assert.DoesNotContain("[alert]", shown);
        }

        /// <summary>
        /// The launch update fails at once, so WaitFor sees the connection error alert instead of
        /// timing out after twenty seconds.
        /// </summary>
        static Screen StartWithServerDown()
        {
            TestServer.Stop();
            var screen = Phone.Start();
            screen.WaitFor("[alert] Error: Connection refused");
            return screen;
        }

        [Fact]
        public void ServerDownShowsTheErrorAndContinueStillWorks()
        {
            var screen = StartWithServerDown();
            // Closing the alert must still leave Continue on the page, and tapping it reaches the
            // login page.
            screen.Step("Close", "[button] Continue");
            screen.Step("Continue", "== Login ==");
        }

        [Fact]
        public void ExceptionDetailsOpenTheErrorPage()
        {
            var screen = StartWithServerDown();
            var shown = screen.Step("Details", "System.Net.Http.HttpRequestException: Connection refused");
            Assert.Contains("at Mobile.MainPage.UpdateDbAsync()", shown);
            // Back leaves the error page for the main page, which still offers Continue.
            screen.Back();
            screen.WaitFor("[button] Continue");
        }
    }
}
