/*
 * Tests the dashboard a signed-in account sees: its account details and role colours, logging out,
 * syncing from the refresh icon, and AuthController used directly. Find walks the page's logical
 * tree to reach colours the text screen does not show. The sync test captures console output to
 * read the lines the progress dialogs write. It changes the server's data between syncs and
 * restarts on the kept data to see what was stored.
 */
using System;
using System.IO;
using System.Linq;
using Data;
using Mobile;
using StandIn;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>The dashboard's jobs, and AuthController's calls for other code.</summary>
    public class DashboardTests
    {
        /// <summary>
        /// Depth-first search in tree order that returns the first element matching, or null when
        /// none does; LogicalChildren is reached through IElementController.
        /// </summary>
        static Element Find(Element e, Func<Element, bool> match) =>
            match(e) ? e : ((IElementController)e).LogicalChildren.Select(x => Find(x, match)).FirstOrDefault(x => x != null);

        [Fact]
        public void DashboardShowsTheAccountAndLogsOut()
        {
            var screen = Phone.SignedIn();
            var shown = screen.Text;
            foreach (var part in new[] { "1 Ana Reyes", "admin@wcrew.test", "<f10b> +63 917 555 0101", "Version: 1.0.0", "[tap] <f015> Home", "[tap] <f005> Favorite", "[tap] <f002> Search" })
                Assert.Contains(part, shown);
            Screen.Ui.Invoke(() =>
            {
                var page = Application.Current.MainPage.Navigation.NavigationStack.Last();
                // The role label sits in a Frame whose background marks the role: Admin in DANGER,
                // Staff in PRIMARY.
                Assert.Equal(Helper.DANGER, ((Frame)Find(page, x => x is Label l && l.Text == "Admin").Parent).BackgroundColor);
                Assert.Equal(Helper.PRIMARY, ((Frame)Find(page, x => x is Label l && l.Text == "Staff").Parent).BackgroundColor);
            });

            screen.Step("btnLogout", "== Login ==");
            // After logout a restart on the kept data stops at Continue instead of opening the
            // dashboard, so logging out also drops the kept sign-in.
            Phone.Start(fresh: false).WaitFor("[button] Continue");
        }

        [Fact]
        public void AccountWithNoRoleSeesNoApps()
        {
            // The edit runs before the server starts, so account 2 arrives with no role bits and
            // the dashboard must still load without app tiles.
            var shown = Phone.SignedIn("staff@wcrew.test", "staff123", data => data.AuthUsers.Single(x => x.RecordId == 2).UserType = 0).Text;
            Assert.Contains("2 staff", shown);
            Assert.DoesNotContain("[crash]", shown);
            Assert.DoesNotContain("<f015> Home", shown);
        }

        [Fact]
        public void RefreshIconSyncsWithProgressAfterChecks()
        {
            var screen = Phone.SignedIn();
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                screen.Step("btnReset", "[sheet] Sync: [Cancel] [Sync Data] [Sync and Reset Data]");
                screen.Tap("Cancel");

                // The server restarts with a new name stamped now, newer than the last sync, and
                // with the Staff role property removed.
                TestServer.Start(data =>
                {
                    data.AuthUsers[0].DisplayName = "Ana Cruz";
                    data.AuthUsers[0].LastEdit = DateTime.UtcNow;
                    data.SysProps.RemoveAll(x => x.Name == "Staff");
                });
                screen.Step("btnReset", "[sheet] Sync");
                screen.Tap("Sync Data");
                // The sync is done when its progress dialog writes that it closed.
                Phone.Until(() => log.ToString().Contains("[progress closed]"), () => log.ToString());
                foreach (var stage in new[] { "Checking  server version....", "Downloading  current user update....", "Downloading  common setting....", "Downloading  WCrew setting....", "Update Completed. 100%" })
                    Assert.Contains("[progress] " + stage, log.ToString());
                var shown = Phone.Start(fresh: false).WaitFor("1 Ana Cruz");
                // A plain sync brings in the changed name but keeps the locally stored Staff row
                // that the server no longer has.
                Assert.Contains("Staff", shown);

                screen.Step("btnReset", "[sheet] Sync");
                screen.Tap("Sync and Reset Data");
                // Splitting on the closing marker gives three parts once two progress dialogs have
                // closed.
                Phone.Until(() => log.ToString().Split("[progress closed]").Length == 3, () => log.ToString());
                shown = Phone.Start(fresh: false).WaitFor("1 Ana Cruz");
                // Sync and Reset Data reloads the stored data, so Staff is gone.
                Assert.DoesNotContain("Staff", shown);

                Connectivity.NetworkAccess = NetworkAccess.None;
                screen.Step("btnReset", "[sheet] Sync");
                screen.Step("Sync Data", "[alert] Warning: Internet connectivity is required to perform update.");
                screen.Tap("OK");
                // Still three parts: without network access only the warning appears and no
                // progress dialog opens.
                Assert.Equal(3, log.ToString().Split("[progress closed]").Length);
            }
            finally
            {
                Console.SetOut(console);
                // Connectivity is shared by the whole test run, so it is put back for the other
                // tests.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void AuthControllerCallsForOtherCode()
        {
            var screen = Phone.SignedIn();
            Screen.Ui.Invoke(() =>
            {
                // AuthController works on the app's database from the UI thread, as app code
                // would.
                using (var ctl = new AuthController(App.Db))
                {
                    Assert.Equal("Incorrect current password.", ctl.ChgPwd("wrong", "newpass1", "newpass1").reason);
                    Assert.True(ctl.ChgPwd("admin123", "newpass1", "newpass1").success);
                    // Role names of the signed-in admin, Staff then Admin.
                    Assert.Equal(new[] { "Staff", "Admin" }, ctl.UserType());
                    Assert.Contains(ctl.AppLink(), x => x.RecordId == -(int)Constant.Apps.Dashboard);
                }
            });
            screen.Step("btnLogout", "== Login ==");
            screen.Fill("email", "admin@wcrew.test");
            screen.Fill("password", "newpass1");
            // The changed password then signs in through the login page.
            screen.Step("Login", "== Dashboard ==");
        }
    }
}
