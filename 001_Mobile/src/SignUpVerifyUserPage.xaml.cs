/*
 * First sign-up step: sends the entered crew id and name to Auth for verification on a background
 * thread. If the server accepts them, it opens the credential page with the same callback and the
 * crew id as a number. Otherwise it shows the reason the server sent.
 */
using Acr.UserDialogs;
using seafarer;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile {

    public partial class SignUpVerifyUserPage : ContentPage {

        /// <summary>
        /// Not used on this page except to pass on to the credential page.
        /// </summary>
        Action<SignUpValue> OnSubmit = null;

        public SignUpVerifyUserPage(Action<SignUpValue> OnSubmit) {
            this.OnSubmit = OnSubmit;

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
        }

        protected override void OnAppearing() {
            Helper.SetStatusBarColor(null, null);
        }

        async void OnVerifyClickedAsync(object sender, EventArgs evt) {

            try {
                Device.BeginInvokeOnMainThread(async () => {

                    using (UserDialogs.Instance.Loading("Verifying User")) {
                        SeafarerApiResponse ret = null;

                        // Awaiting Task.Run keeps the loading dialog open until the verify call
                        // finishes.
                        await Task.Run(async () => {
                            using (Auth auth = new Auth(App.Db))
                                ret = await auth.VerifyUserAsync(CrewId.Text, Name.Text);
                        });

                        if (ret != null) {
                            Device.BeginInvokeOnMainThread(async () => {
                                UserDialogs.Instance.HideLoading();

                                if (ret.success == false) {
                                    await DisplayAlert(
                                        "User Verification Failed", ret.reason, "Dismiss");
                                } else {
                                    // long.Parse turns the crew id text into the number the
                                    // credential page stores, and the callback goes along so the
                                    // final step can report back.
                                    await Navigation.PushAsync(
                                        new SignUpSetupCredentialPage(OnSubmit, long.Parse(CrewId.Text)));
                                }
                            });
                        }
                    }
                });
            } catch (Exception e) {
                // Reports exceptions caught by this try through the shared helper.
                await Helper.DisplayException(this, e, null);
            }
        }
    }
}
