/*
 * Shows the signed-in user's dashboard. It has a profile card with name, id, email, mobile and
 * role badges, up to three navigation tiles, and a sync button. On its first appearance the page
 * reads the login and role list from AuthController, fills the profile, builds the tiles when a
 * dashboard app link exists and wires the sync tap handler; bInit stops later appearances from
 * repeating this. Choosing an option on the sync sheet runs onUpdate, which checks the network and
 * then runs a server version check, user and setting downloads and a data download in order under
 * a progress dialog. Logout clears the login and replaces this page with the login page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Data;
using Data.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Dashboard : ContentPage
	{
		/// <summary>
		/// These are the titles of the action sheet buttons, and the tap handler compares the
		/// chosen text against the same constants, so editing one keeps both in step.
		/// </summary>
		const string UPDATE_SYNCDATA = "Sync Data";
		const string UPDATE_SYNCRESET = "Sync and Reset Data";

        const int SEPARATORSIZE = 30;
        const int BUTTONSIZE = 50;

        /// <summary>
        /// Set at the end of the first OnAppearing pass and never cleared.
        /// </summary>
        bool bInit;

		public Dashboard()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Runs on every size change, such as a rotation, so the layout is adjusted again each
			// time.
			Helper.AdjustLayout(content, Helper.ContentType.SinglePage);
		}

		protected override void OnAppearing()
		{
			// Runs on every appearance, before the guard, so coming back from a pushed page
			// restores the status bar color.
			Helper.SetStatusBarColor();

			// Everything below runs only on the first appearance. Without this guard, each return
			// to the page would add another tap recognizer to btnReset and rebuild the profile and
			// tiles.
			if (bInit)
				return;

			betaTag.IsVisible = false;
			debugTag.IsVisible = false;

            base.OnAppearing();

            AuthUsers user = null;
            List<string> listType = null;
            // Both values are read before the controller is disposed, and the UI is filled
            // afterwards from these locals.
            using (var oAuth = new AuthController(App.Db))
            {
                user = oAuth.GetLogin();
                listType = oAuth.UserType();
            }

			InitUser(user, listType);

            InitApp();

			// Cancel, or any other result that matches neither constant, does nothing. Only the
			// two sync titles reach onUpdate, with reset false or true.
			btnReset.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(async () =>
				{
					var action = await DisplayActionSheet("Sync", "Cancel", null, UPDATE_SYNCDATA, UPDATE_SYNCRESET);
					if (action == UPDATE_SYNCDATA)
						await onUpdate(false);
					else if (action == UPDATE_SYNCRESET)
						await onUpdate(true);
				})
			});

			bInit = true;
		}

        private void InitApp()
        {
            MstAppLinksEx app_dashboard = null;
            using (var oAuth = new AuthController(App.Db))
            { 
                // Only a link whose RecordId is the negative of the Dashboard app value counts. If
                // there is none, or no user with a role, appLink is null and no tiles are shown.
                app_dashboard = oAuth.AppLink()?.Where(x => x.RecordId * -1 == (int)Data.Constant.Apps.Dashboard).FirstOrDefault();
            }

            // Counts notifications for the current user and the Dashboard app, keyed by AppId.
            // Because it filters on a single AppId, the dictionary holds at most one entry.
            var app_notif = App.Db.MstNotifications.Where(x => x.UserId == Helper.GetLoginUserId())
                         .Where(x =>x.AppId == (int)Data.Constant.Apps.Dashboard)
                         .GroupBy(x => x.AppId)
                         .Select(x => new { AppId = x.Key, Qty = x.Count() })
                         .ToDictionary(x => x.AppId, x => x.Qty);

            InitApp(app_dashboard, app_notif);
        }

        /// <summary>
        /// Clears appList first and then adds the Home, Favorite and Search tiles only when appLink
        /// is non-null. Each tile is a bordered frame that holds an icon and a label and has a tap
        /// handler that pushes a page.
        /// </summary>
        private void InitApp(MstAppLinksEx appLink, Dictionary<long, int> appNotification)
        {
            appList.Children.Clear();

            if ( appLink != null)
            {
                var homeFrame = new Frame
                {
                    CornerRadius = 5,
                    Padding = new Thickness(5, 1, 1, 1),
                    HasShadow = false,
                    BorderColor = Helper.GRAY20
                };

                var homeRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 1
                };

                homeRow.Children.Add(Helper.CreateIcon(FontAwesome.FAHome, BUTTONSIZE, Helper.SUCCESS, Color.Transparent));
                homeRow.Children.Add(Helper.CreateLabel("Home", Color.Black));
                homeFrame.Content = homeRow;

                homeFrame.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        await Navigation.PushAsync(new Mobile.elmerix.Item(-1), true);
                    })
                });

                appList.Children.Add(homeFrame);

                var favoriteFrame = new Frame
                {
                    CornerRadius = 5,
                    Padding = new Thickness(5, 1, 1, 1),
                    HasShadow = false,
                    BorderColor = Helper.GRAY20
                };

                var favoriteRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 1
                };

                favoriteRow.Children.Add(Helper.CreateIcon(FontAwesome.FAStar, BUTTONSIZE, Helper.WARNING, Color.Transparent));
                favoriteRow.Children.Add(Helper.CreateLabel("Favorite", Color.Black));
                favoriteFrame.Content = favoriteRow;

                favoriteFrame.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // The Favorite and Search tiles open the same page, and the boolean
                        // argument, true here and false below, is the only difference between
                        // them.
                        await Navigation.PushAsync(new Mobile.elmerix.Search(true), true);
                    })
                });

                appList.Children.Add(favoriteFrame);

                var searchFrame = new Frame
                {
                    CornerRadius = 5,
                    Padding = new Thickness(5, 1, 1, 1),
                    HasShadow = false,
                    BorderColor = Helper.GRAY20
                };

                var searchRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 1
                };

                searchRow.Children.Add(Helper.CreateIcon(FontAwesome.FASearch, BUTTONSIZE, Helper.PRIMARY, Color.Transparent));
                searchRow.Children.Add(Helper.CreateLabel("Search", Color.Black));
                searchFrame.Content = searchRow;
                 
                searchFrame.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        await Navigation.PushAsync(new Mobile.elmerix.Search(false), true);
                    })
                });

                appList.Children.Add(searchFrame);
            }
        }

        private void InitUser(AuthUsers user, List<string> userTypes)
		{
			// Cleared first so the role badges are not added twice if this runs again.
			userType.Children.Clear();

			if (user != null)
			{
				// Falls back to Name when DisplayName is null or empty.
				userName.Text = !String.IsNullOrEmpty(user.DisplayName) ? user.DisplayName : user.Name;
				userId.Text = user.RecordId.ToString();
				userEmail.Text = user.Email;
				userMobile.Text = user.MobileNumber;
				// The mobile row is hidden when the user has no number. If user is null, the
				// labels keep whatever they held before.
				userMobileFrame.IsVisible = !String.IsNullOrEmpty(user.MobileNumber);
			}

			if (userTypes != null && userTypes.Any())
			{
				foreach (var t in userTypes)
				{
					// Adds one badge per role. Only the exact string "Admin" gets the danger
					// color, and every other role gets the primary color.
					var l = Helper.CreateBadge2(t, Color.White, t == "Admin" ? Helper.DANGER : Helper.PRIMARY, 11, new Thickness(5, 2), 5);
					var fParent = new Frame
					{
						Padding = new Thickness(0, 0, 3, 4),
						BackgroundColor = Color.Transparent,
						HasShadow = false,
						Content = l
					};

					userType.Children.Add(fParent);
				}
			}

			appVersion.Text = Constant.Version.Application;
		}

		void onLogout(object sender, EventArgs e)
		{
			using (var ctlr = new AuthController(App.Db))
			{
				ctlr.Logout();

				// Logout runs before navigating. The login page is pushed, and then this page is
				// removed so the dashboard does not remain on the stack beneath it.
				Navigation.PushAsync(new LoginPage(), true);
				Navigation.RemovePage(this);
			}
		}

		async Task onUpdate(bool reset)
		{
			// Without internet access an alert is shown and no sync work starts.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				await DisplayAlert("Warning", "Internet connectivity is required to perform update. Please get online and try again.", "OK");
				return;
			}

			try
			{
				// Counts the sync stages for progress, 8 in total, or 9 when reset is true.
				int iSteps = 1 + // common.setting
							 1 + // client.setting
							 1 + // client.match.setting
							 4 + // elmerix.item
							 1;  // elmerix.menu setting

				if (reset)
					iSteps = iSteps + 1;

				// For example, 100/8 = 12.5 floors to 12, and with reset 100/9 floors to 11. Four
				// stages below each add this increment, and the bar is then set to 100 directly
				// when the sync completes.
				var increment = (int)Math.Floor(100.0 / iSteps);

				using (var dlg = UserDialogs.Instance.Progress("Synchronizing data.\nPlease wait..."))
				{
					// Waits one second after the progress dialog opens before any work starts.
					await Task.Delay(1000);

					dlg.PercentComplete = 0;

					var resp = new List<SyncResponse>();
					// The version check uses a connection from App.GetDb(), while the sync
					// controllers below use App.Db.
					using (var upt = new AuditUpdate(App.GetDb()))
					{
						dlg.Title = "Checking\n server version....";
						await upt.GetServerVersionAsync(Data.ConstantName.ServerUrl, Helper.GetLoginUserId(), Device.RuntimePlatform);
						await Task.Delay(200);
						dlg.PercentComplete = dlg.PercentComplete + increment;
					}

					using (var sync = new CommonSync(App.Db, Data.ConstantName.ServerUrl))
					{
						dlg.Title = "Downloading\n current user update....";
						// The responses from every download are gathered in resp.
						resp.AddRange(await sync.SyncUserAsync());
						await Task.Delay(200);
						dlg.PercentComplete = dlg.PercentComplete + increment;

						dlg.Title = "Downloading\n common setting....";
						// This is the only call that receives the reset choice; apart from it,
						// reset changes only the step count.
						resp.AddRange(await sync.DownloadSettingAsync(reset, true));
						await Task.Delay(200);
						dlg.PercentComplete = dlg.PercentComplete + increment;
					}

					using (var sync = new ElmerixSync(App.Db, Data.ConstantName.ServerUrl))
					{
						dlg.Title = "Downloading\n WCrew setting....";
						resp.AddRange(await sync.DownloadDataAsync());
						await Task.Delay(200);
						dlg.PercentComplete = dlg.PercentComplete + increment;
					}

					dlg.Title = "Update Completed.";
					dlg.PercentComplete = 100;
					await Task.Delay(2000);
				}
			}
			catch (Exception ex)
			{
				// An exception from any stage stops the remaining stages. The using block disposes
				// the progress dialog before this handler shows the error.
				await Helper.DisplayException(this, ex);
			}
		}
	}
}
