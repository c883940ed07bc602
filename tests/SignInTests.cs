/*
 * Drives the app's login page on the device through Phone and StandIn.Screen, each test starting
 * from a freshly installed app opened to the login page. The tests fill named entries and press
 * buttons, then check the alert or page text that follows: local and crew sign-in, crew sign-up
 * with its verification and credential rules, and the forgot-password form. After sign-up, the
 * test reads the app's offline SQLite file directly to know when the account has been kept.
 */
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Tests
{
    /// <summary>The login page's jobs on the stand-in device against the server stand-in.</summary>
    public class SignInTests
    {
        /// <summary>
        /// Taps Continue past the first page and returns once the login heading is shown.
        /// </summary>
        static StandIn.Screen LoginPage()
        {
            var screen = Phone.Installed();
            screen.Step("Continue", "== Login ==");
            return screen;
        }

        [Fact]
        public void LocalAccountSignsInAfterTheSync()
        {
            var screen = LoginPage();
            screen.Fill("email", "staff@wcrew.test");
            screen.Fill("password", "wrong");
            // A wrong password for a local account gives the shared invalid email or password
            // alert; closing it leaves the login page with its prompt.
            screen.Step("Login", "[alert] Error: Invalid email or password.");
            screen.Step("Close", "Enter your login credential.");
            Assert.Contains("== Login ==", screen.Text);

            // Only the password is refilled; the email typed earlier is expected to remain.
            screen.Fill("password", "staff123");
            var shown = screen.Step("Login", "== Dashboard ==");
            Assert.Contains("2 staff", shown);
        }

        [Fact]
        public void CrewAccountSignsInOnTheServer()
        {
            var screen = LoginPage();
            screen.Fill("email", "juan@crew.test");
            // With no password filled in, the login is refused with the invalid credential alert.
            screen.Step("Login", "[alert] Error: Invalid credential. Please provide valid email and password to login.");
            screen.Tap("Close");

            screen.Fill("password", "crew1234");
            var shown = screen.Step("Login", "== Dashboard ==");
            // Crew accounts show with their crew id negated, here crew 1001 as -1001, and with the
            // Crew role.
            Assert.Contains("-1001 Santos, Juan", shown);
            Assert.Contains("Crew", shown);
            Assert.DoesNotContain("<f10b>", shown);
        }

        [Fact]
        public void CrewMemberSignsUpThenSignsIn()
        {
            var screen = LoginPage();
            screen.Step("Sign Up", "[entry CrewId]");
            // 10o2 holds a letter o, so verification rejects it as an invalid crew ID before the
            // name is looked at.
            screen.Fill("CrewId", "10o2");
            screen.Fill("Name", "maria");
            screen.Step("Verify", "User Verification Failed: Invalid crew ID.");
            screen.Tap("Dismiss");
            screen.Fill("CrewId", "1002");
            screen.Fill("Name", "m");
            // A one-letter name fails the two-character minimum on the name part.
            screen.Step("Verify", "User Verification Failed: Please provide part of your name (at least 2 characters)");
            screen.Tap("Dismiss");
            // MARIA passes where "m" failed, so the name check does not depend on letter case.
            screen.Fill("Name", "MARIA");
            screen.Step("Verify", "[entry ConfirmPassword]");

            screen.Fill("Email", "maria@crew.test");
            // With only Email filled in, Save lists each empty field on its own bullet line.
            screen.Step("Save", "Please complete the following fields:\n• Password\n• Confirm Password");
            screen.Tap("Dismiss");
            screen.Fill("Password", "mar");
            screen.Fill("ConfirmPassword", "maria");
            // The mismatch is reported first; once both read "mar", the three characters fall
            // short of the six-character minimum.
            screen.Step("Save", "Password and Confirm Password must be identical.");
            screen.Tap("Dismiss");
            screen.Fill("ConfirmPassword", "mar");
            screen.Step("Save", "Credential Setup Failed: Please provide a valid password (at least 6 characters).");
            screen.Tap("Dismiss");
            screen.Fill("Password", "maria123");
            screen.Fill("ConfirmPassword", "maria123");
            // Saving returns to the login page while the sign-in is still finishing.
            screen.Step("Save", "== Login ==");

            // The sign-in goes on after the page pops; once it has kept the account, the next
            // start opens the new account's Dashboard.
            string file = new Mobile.Droid.FileHelper().GetLocalFilePath(Data.ConstantName.OfflineDbFileName, null);
            // Waits until the offline file holds AuthUsers row -1002 (crew id 1002 negated),
            // failing with the given message otherwise.
            Phone.Until(() =>
            {
                // A separate context opened on the same SQLite file reads what the app has
                // written.
                using (var db = new Data.Models.SqlDbContext(new DbContextOptionsBuilder<Data.Models.SqlDbContext>().UseSqlite($"Filename={file}").Options))
                    return db.AuthUsers.Find(-1002L) != null;
            }, () => "The sign-up did not sign in.");
            // Starting the app again goes straight to the kept account's dashboard, which shows
            // -1002 Cruz, Maria with Crew on its own line.
            var shown = Phone.Start(false).WaitFor("== Dashboard ==");
            Assert.Contains("-1002 Cruz, Maria", shown);
            Assert.Contains("\nCrew\n", shown);
        }

        [Fact]
        public void ForgotPasswordShowsTheServersAnswer()
        {
            var screen = LoginPage();
            screen.Fill("email", "juan@crew.test");
            // Forgot Password opens the reset form with the email already typed in.
            screen.Step("Forgot Password", "[entry email] juan@crew.test");
            screen.Step("Reset Password", "[alert] Reset Password: A password reset link has been sent to juan@crew.test.");
            screen.Tap("Close");
            screen.Fill("email", "nobody@crew.test");
            // The alert repeats the server's refusal text as given.
            screen.Step("Reset Password", "[alert] Reset Password: Email is not registered.");
        }
    }
}
