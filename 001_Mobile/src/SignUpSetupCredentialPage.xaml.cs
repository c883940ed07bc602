/*
 * Final sign-up step: takes an email and password for a crew id handed in by the caller, checks
 * the fields, and asks Auth to create the account on a background thread. On success it saves the
 * last sign-in, passes the credentials to the caller's callback, and goes back to the root page.
 * On failure it shows the reason the server sent.
 */
using Acr.UserDialogs;
using seafarer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile {

    public partial class SignUpSetupCredentialPage : ContentPage {

        /// <summary>
        /// Callback supplied by the previous page; it runs only after a successful sign-up.
        /// </summary>
        Action<SignUpValue> OnSubmit = null;
        /// <summary>
        /// Holds -1 until the constructor stores the crew id that the previous step verified.
        /// </summary>
        long CrewId = -1;

        public SignUpSetupCredentialPage(Action<SignUpValue> OnSubmit, long CrewId) {

            this.OnSubmit = OnSubmit;
            this.CrewId = CrewId;

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
        }

        protected override void OnAppearing() {
            Helper.SetStatusBarColor(null, null);
        }

        async void OnSaveClickedAsync(object sender, EventArgs evt) {

            List<string> IncompleteFields = new List<string>();

            // Checks run in order: missing fields first, then the callback, then whether the
            // passwords match. So two empty password boxes are reported as incomplete, not as a
            // mismatch. For example, with only Email filled, the alert lists Password and Confirm
            // Password.
            if (string.IsNullOrEmpty(Email.Text)) { IncompleteFields.Add("Email"); }
            if (string.IsNullOrEmpty(Password.Text)) { IncompleteFields.Add("Password"); }
            if (string.IsNullOrEmpty(ConfirmPassword.Text)) { IncompleteFields.Add("Confirm Password"); }

            if (IncompleteFields.Any()) {
                await Application.Current.MainPage.DisplayAlert(
                                "Sign Up", "Please complete the following fields:\n• " + string.Join("\n• ", IncompleteFields), "Dismiss");
                return;
            }

            if (OnSubmit == null) {
                await Application.Current.MainPage.DisplayAlert(
                                "Sign Up", "Application error. Invalid callback function.", "Dismiss");
                return;
            }

            if (Password.Text != ConfirmPassword.Text) {
                await Application.Current.MainPage.DisplayAlert(
                                "Sign Up", "Incorrect password. Password and Confirm Password must be identical.", "Dismiss");
                return;
            }

            // The loading dialog is shown on the main thread while the network call runs on a pool
            // thread through Task.Run.
            Device.BeginInvokeOnMainThread(async () => {

                using (UserDialogs.Instance.Loading("Signing Up User")) {
                    SeafarerApiResponse ret = null;

                    await Task.Run(async () => {
                        using (Auth auth = new Auth(App.Db))
                            ret = await auth.SignUpUserAsync(CrewId.ToString(), Email.Text, Password.Text);
                    });

                    // A null response shows no alert; the loading dialog closes when the using
                    // block ends.
                    if (ret != null) {
                        Device.BeginInvokeOnMainThread(async () => {
                            UserDialogs.Instance.HideLoading();

                            if (ret.success == false) {
                                await Application.Current.MainPage.DisplayAlert(
                                        "Credential Setup Failed", ret.reason, "Dismiss");
                            } else {
                                // On success, the response's reason text is stored as the user's
                                // name.
                                using (Auth auth = new Auth(App.Db))      // save last login data
                                    auth.SetLastLogin(new LastSignInData() {
                                        CrewId = CrewId,
                                        Email = Email.Text,
                                        Name = ret.reason
                                    });

                                OnSubmit
                                    .Invoke(new SignUpValue() {
                                        Submitted = true,
                                        CrewId = CrewId,
                                        Email = Email.Text,
                                        Password = Password.Text
                                    });
                                // Returns to the root of the navigation stack after the callback
                                // has run.
                                await Application.Current.MainPage.Navigation.PopToRootAsync();
                            }
                        });
                    }
                }
            });
        }
    }
}
