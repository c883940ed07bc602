using System.Threading.Tasks;
using Data;
using Mobile;
using seafarer;
using Auth = seafarer.Auth;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The crew account calls of seafarer.Auth against the server stand-in, and AuthController's
    /// sign-in that falls back on them.
    /// </summary>
    public class SeafarerAuthTests
    {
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
        public async Task LoginKeepsTheLastSignIn()
        {
            using (var db = TestDb.New())
            using (var auth = new Auth(db))
            {
                Assert.StartsWith("Invalid credential", await Refusal(auth.LoginAsync("juan@crew.test", "")));
                Assert.Equal("Invalid email or password.", await Refusal(auth.LoginAsync("juan@crew.test", "wrong")));
                Assert.Null(auth.GetLastLogin());

                Assert.True((await auth.LoginAsync("JUAN@crew.test", "crew1234")).success);
                var last = auth.GetLastLogin();
                Assert.Equal(1001, last.CrewId);
                Assert.Equal("Santos, Juan", last.Name);
                Assert.True(await auth.LoginAsync());
            }
        }

        [Fact]
        public async Task VerifyThenSignUpRegistersTheCrewMember()
        {
            using (var db = TestDb.New())
            using (var auth = new Auth(db))
            {
                Assert.Equal("Invalid crew ID.", await Refusal(auth.VerifyUserAsync("12a", "maria")));
                Assert.StartsWith("Please provide part of your name", await Refusal(auth.VerifyUserAsync("1002", "m")));
                Assert.Equal("Crew ID not found.", await Refusal(auth.VerifyUserAsync("4711", "maria")));
                Assert.Equal("Name does not match the crew record.", await Refusal(auth.VerifyUserAsync("1002", "juan")));
                Assert.Equal("Crew ID is already registered.", await Refusal(auth.VerifyUserAsync("1001", "juan")));
                Assert.True((await auth.VerifyUserAsync("1002", "MARIA")).success);

                Assert.Equal("Invalid crew ID.", await Refusal(auth.SignUpUserAsync("x", "maria@crew.test", "maria123")));
                Assert.StartsWith("Please provide a valid email", await Refusal(auth.SignUpUserAsync("1002", "", "maria123")));
                Assert.StartsWith("Please provide a valid password", await Refusal(auth.SignUpUserAsync("1002", "maria@crew.test", "short")));
                Assert.Equal("Crew ID is already registered.", await Refusal(auth.SignUpUserAsync("1001", "x@crew.test", "maria123")));
                Assert.Equal("Email is missing or already used.", await Refusal(auth.SignUpUserAsync("1002", "juan@crew.test", "maria123")));

                var signedUp = await auth.SignUpUserAsync("1002", "maria@crew.test", "maria123");
                Assert.True(signedUp.success);
                Assert.Equal("Cruz, Maria", signedUp.reason);
                Assert.True((await auth.LoginAsync("maria@crew.test", "maria123")).success);
                Assert.Equal("Crew ID is already registered.", await Refusal(auth.VerifyUserAsync("1002", "maria")));
            }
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

                Assert.StartsWith("Invalid credential", await Refusal(auth.ChangePasswordAsync("juan@crew.test", "crew1234", " ", " ")));
                Assert.StartsWith("New password and confirm", await Refusal(auth.ChangePasswordAsync("juan@crew.test", "crew1234", "new12345", "new54321")));
                Assert.Equal("Invalid email or password.", await Refusal(auth.ChangePasswordAsync("juan@crew.test", "wrong", "new12345", "new12345")));
                Assert.True((await auth.ChangePasswordAsync("juan@crew.test", "crew1234", "new12345", "new12345")).success);
                Assert.False((await auth.LoginAsync("juan@crew.test", "crew1234")).success);

                Assert.StartsWith("Password and confirm", await Refusal(auth.DeregisterAsync("juan@crew.test", "new12345", "other")));
                Assert.Equal("Invalid email or password.", await Refusal(auth.DeregisterAsync("juan@crew.test", "crew1234", "crew1234")));
                Assert.True((await auth.DeregisterAsync("juan@crew.test", "new12345", "new12345")).success);
                Assert.False((await auth.LoginAsync("juan@crew.test", "new12345")).success);
            }
        }

        [Fact]
        public async Task ServerDownIsReported()
        {
            TestServer.Stop();
            using (var db = TestDb.New())
            using (var auth = new Auth(db))
            {
                Assert.Equal("Failed to connect to server.", await Refusal(auth.LoginAsync("juan@crew.test", "crew1234")));
                Assert.Equal("Failed to connect to server.", await Refusal(auth.VerifyUserAsync("1002", "maria")));
            }
        }

        [Fact]
        public async Task ControllerSignsInLocalCrewAndAutomatically()
        {
            using (var db = TestDb.New())
            using (var ctl = new AuthController(db))
            {
                using (var sync = new CommonSync(db, ConstantName.ServerUrl))
                {
                    await sync.RequestTableAsync("AuthUsers", true);
                }
                Assert.False(ctl.AutoLogin());

                Assert.True(ctl.Login("admin@wcrew.test", "admin123").success);
                Assert.Equal(1, ctl.GetLogin().RecordId);
                Assert.True(ctl.AutoLogin());

                // Not a local account: the server is asked, and the crew account is kept as -CrewId.
                var crew = await Task.Run(() => ctl.Login("juan@crew.test", "crew1234"));
                Assert.True(crew.success);
                Assert.Equal(-1001, ctl.GetLogin().RecordId);
                Assert.Equal("Invalid email or password.", (await Task.Run(() => ctl.Login("admin@wcrew.test", "wrong"))).reason);

                ctl.Logout();
                Assert.False(ctl.AutoLogin());
                Assert.Null(ctl.GetLogin());
            }
        }
    }
}
