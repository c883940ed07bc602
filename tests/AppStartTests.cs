using Xunit;

namespace Tests
{
    public class AppStartTests
    {
        [Fact]
        public void FirstLaunchUpdatesThenKeptSignInOpensDashboard()
        {
            TestServer.Start();
            var screen = Phone.Start();
            var shown = screen.WaitFor("[button] Continue");
            Assert.Contains("1 Common", shown);
            Assert.Contains("1 RaldaVik", shown);
            Assert.Contains("[progress 1.0]", shown);

            screen.Tap("Continue");
            screen.WaitFor("== Login ==");
            screen.Fill("email", "admin@wcrew.test");
            screen.Fill("password", "admin123");
            screen.Tap("Login");
            screen.WaitFor("== Dashboard ==");

            // Started again: no update (it would stop at an error with the server down).
            TestServer.Stop();
            screen = Phone.Start(fresh: false);
            shown = screen.WaitFor("== Dashboard ==");
            Assert.Contains("Ana Reyes", shown);
            Assert.DoesNotContain("[alert]", shown);
        }
    }
}
