/*
 * Runs a startup update on construction, then either auto-logs in or waits for the user to
 * continue to the login page. Any first launch of this app version, or a stored "UpdatePending"
 * setting, starts the update sequence: two local database updates on worker threads, then three
 * server sync steps. Each step shows its text in loadresult, and AddResult moves the progress bar
 * and may add a version badge. If any step throws, UpdateDbAsync returns false and the pending
 * setting stays stored, so the next launch retries. Afterwards AutoLoginAsync decides between
 * pushing Dashboard, which replaces this page, and showing the loaddone area.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Mobile
{
    public partial class MainPage : ContentPage
    {
        private bool bInit = false;
        /// <summary>
        /// Milliseconds to wait after each progress step, passed on to Task.Delay in AddResult.
        /// </summary>
        private const int addResultDelay = 10;

        public MainPage()
        {
            InitializeComponent();

            // Hide NavigationBar for this page.
            NavigationPage.SetHasNavigationBar(this, false);

            // Save current app version.
            VersionTracking.Track();

            // Start update.
            UpdateAsync();
        }

        protected override void OnAppearing()
        {
            // iOS Status bar color.
            Helper.SetStatusBarColor(null, null);

            // The status bar color is set on every appearance, but the base call and the flag only
            // run the first time.
            if (bInit)
                return;

            base.OnAppearing();

            bInit = true;
        }

        // Update DB and perform AutoLogin.
        private async void UpdateAsync()
        {
            // The database update and server sync run on the first launch of each app version,
            // and again on each later launch until one has finished. Other launches go straight
            // to auto-login.
            if (VersionTracking.IsFirstLaunchForCurrentVersion || seafarer.Setting.Get(App.Db, "UpdatePending", null) != null)
            {
                // Update DB.
                if (await UpdateDbAsync())
                    seafarer.Setting.Remove(App.Db, "UpdatePending", null);
                else
                    seafarer.Setting.Set(App.Db, "UpdatePending", null, null, null);
            }
            else
            {
                // Update completed.
                loadresult.Text = "Update completed.";
            }

            // AutoLogin.
            if (await AutoLoginAsync())
            {
                // Goto dashboard.
                await Navigation.PushAsync(new Dashboard(), true);
                Navigation.RemovePage(this);
            }
            else
            {
                // Manual login.
                loaddone.IsVisible = true;
            }
        }

        // Update DB.
        private async Task<bool> UpdateDbAsync()
        {
            // Starts each run with no badges in the result list.
            loadresultex.Children.Clear();

            bool ret = false;
            try
            {
                await Task.Delay(1000);

                progressVal.Progress = 0.0;
                string version = "";

                // Update common.
                loadresult.Text = "Update common database.";
                using (var upt = new Data.AuditUpdate(App.Db, false))
                {
                    // The update and the version read run on a worker thread. The await finishes
                    // before the using block disposes upt, and before AddResult reads the captured
                    // version.
                    await Task.Run(() =>
                    {
                        upt.UpdateDb();
                        version = upt.GetDbVersion().ToString();
                    });
                }
                // Progress values must rise in order: common 0.1, RaldaVik 0.2, user sync 0.6,
                // settings 0.7, logins 0.9, done 1.0.
                await AddResult(version, "Common", 0.1, addResultDelay);

                // Update RaldaVik.
                loadresult.Text = "Update RaldaVik database.";
                version = "";

                using (var upt = new Data.ElmerixUpdate(App.Db, false))
                {
                    await Task.Run(() =>
                    {
                        upt.UpdateDb();
                        version = upt.GetDbVersion().ToString();
                    });
                }
                await AddResult(version, "RaldaVik", 0.2, addResultDelay);

                // Sync.
                using (var sync = new Data.CommonSync(App.Db, Data.ConstantName.ServerUrl))
                {
                    // Sync user setting and prompt update.
                    loadresult.Text = "Sync user setting and permission.";
                    await sync.SyncUserAsync();
                    // A null module adds no badge, so the sync steps only move the progress bar.
                    await AddResult("", null, 0.6, addResultDelay);

                    // Fetch setting.
                    loadresult.Text = "Sync database setting.";
                    await sync.DownloadSettingAsync(false, true);
                    await AddResult("", null, 0.7, addResultDelay);

                    // Sync AuthUsers.
                    loadresult.Text = "Sync user logins.";
                    await sync.RequestTableAsync("AuthUsers", true);
                    await AddResult("", null, 0.9, addResultDelay);
                }

                // Update completd.
                loadresult.Text = "Update completed.";
                await AddResult("", null, 1.0, addResultDelay);

                // Reached only when every step finished without an exception. Any throw leaves ret
                // false, so UpdateAsync keeps the update pending for the next launch.
                ret = true;
            }
            catch (Exception exc)
            {
                var errMsg = Data.Util.GetExceptionMessage(exc);
                await Helper.DisplayException(this, exc);
                // The error text stays in the status label after the dialog closes, in place of
                // the step that failed.
                loadresult.Text = errMsg;
            }

            return ret;
        }

        // Show update result.
        private async Task AddResult(string version, string module, double pcent, int delay)
        {
            // For example, AddResult("3", "Common", 0.1, 10) adds a badge "3" next to the label
            // "Common", animates the bar to 0.1 over 500 ms, then waits 10 ms.
            if (!String.IsNullOrEmpty(module))
            {
                var parent = loadresultex.Children;
                var body = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };
                // A null version shows an empty badge.
                body.Children.Add(Helper.CreateBadge(version ?? "", Color.White, Helper.DANGER));
                body.Children.Add(Helper.CreateLabel(module));
                parent.Add(body);
            }
            // The bar animates from its current value, so the targets passed in are expected to
            // rise.
            await progressVal.ProgressTo(pcent, 500, Easing.Linear);

            // Delay after result added.
            if (delay > 0)
            {
                await Task.Delay(delay);
            }
        }

        private void OnContinueClicked(object sender, EventArgs e)
        {
            // The Continue button replaces this page with LoginPage, so going back does not return
            // here.
            Navigation.PushAsync(new LoginPage(), true);
            Navigation.RemovePage(this);
        }

        // Auto login card user.
        private async Task<bool> AutoLoginAsync()
        {
            bool ret = false;
            try
            {
                using (var authDb = new AuthController(App.Db))
                {
                    ret = authDb.AutoLogin();
                }
            }
            catch (Exception exc)
            {
                // An exception is shown to the user and counts as a failed auto-login, which leads
                // to the manual login path.
                await Helper.DisplayException(this, exc);
            }

            return ret;
        }
    }
}
