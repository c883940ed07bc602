/*
 * Exercises the crew account calls of seafarer.Auth (reset, change password, deregister, login and
 * verify) against a local test server, which the constructor restarts before each test. Refusal
 * awaits a call, asserts that it failed and returns its reason, so each check can compare the
 * message text. The first test acts on one account in a fixed order. Each step relies on the
 * password the step before it left, so reordering the steps breaks the later asserts.
 */
using System.Threading.Tasks;
using seafarer;
using Auth = seafarer.Auth;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The crew account calls of seafarer.Auth against the server stand-in.
    /// </summary>
    public class SeafarerAuthTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this restarts the server with unedited
        /// seed data every time; without it, a password change or deregistration in one test would
        /// carry into the next.
        /// </summary>
        public SeafarerAuthTests()
        {
            TestServer.Start();
        }

        static async Task<string> Refusal(Task<SeafarerApiResponse> call)
        {
            var ret = await call;
            Assert.False(ret.success);
            return ret.reason;
        }

        [Fact]
        public async Task ResetChangeAndDeregisterCheckTheAccount()
        {
            using (var db = TestDb.New())
            using (var auth = new Auth(db))
            {
                Assert.StartsWith("Invalid email", await Refusal(auth.ResetAsync("")));
                Assert.Equal("Email is not registered.", await Refusal(auth.ResetAsync("nobody@crew.test")));
                Assert.True((await auth.ResetAsync("juan@crew.test")).success);

                // Blank new passwords are refused even though the current password given is
                // correct.
                Assert.StartsWith("Invalid credential", await Refusal(auth.ChangePasswordAsync("juan@crew.test", "crew1234", " ", " ")));
                Assert.StartsWith("New password and confirm", await Refusal(auth.ChangePasswordAsync("juan@crew.test", "crew1234", "new12345", "new54321")));
                Assert.Equal("Invalid email or password.", await Refusal(auth.ChangePasswordAsync("juan@crew.test", "wrong", "new12345", "new12345")));
                Assert.True((await auth.ChangePasswordAsync("juan@crew.test", "crew1234", "new12345", "new12345")).success);
                // The old password no longer signs in, which shows the change reached the server's
                // account.
                Assert.False((await auth.LoginAsync("juan@crew.test", "crew1234")).success);

                Assert.StartsWith("Password and confirm", await Refusal(auth.DeregisterAsync("juan@crew.test", "new12345", "other")));
                // After the change only new12345 is valid, so deregistering with the original
                // password is refused.
                Assert.Equal("Invalid email or password.", await Refusal(auth.DeregisterAsync("juan@crew.test", "crew1234", "crew1234")));
                Assert.True((await auth.DeregisterAsync("juan@crew.test", "new12345", "new12345")).success);
                // Once deregistered, the account refuses even its last valid password.
                Assert.False((await auth.LoginAsync("juan@crew.test", "new12345")).success);
            }
        }

        [Fact]
        public async Task ServerDownIsReported()
        {
            // The server is stopped before Auth is made, so every call meets a closed port; both
            // login and crew verification must turn that into the same refusal message instead of
            // throwing.
            TestServer.Stop();
            using (var db = TestDb.New())
            using (var auth = new Auth(db))
            {
                Assert.Equal("Failed to connect to server.", await Refusal(auth.LoginAsync("juan@crew.test", "crew1234")));
                Assert.Equal("Failed to connect to server.", await Refusal(auth.VerifyUserAsync("1002", "maria")));
            }
        }
    }
}
