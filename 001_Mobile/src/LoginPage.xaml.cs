using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            // Hide NavigationBar for this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            // iOS StatusBar color.
            Helper.SetStatusBarColor(null, null);
        }

        void OnLoginClickedAsync(object sender, EventArgs evt)
        {
            // Start login process.
            msg.Text = "Verifying your login credential. Please wait...";
            // The verify step runs on the main thread so the loading dialog and the msg label
            // can be touched from inside it; the try/catch inside it sees its failures.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    using (Acr.UserDialogs.UserDialogs.Instance.Loading("Logging In", maskType: Acr.UserDialogs.MaskType.Black))
                    {
                        // Verify user credential.
                        AuthResult ret = null;
                        // The credential check runs on a worker thread so the loading dialog keeps
                        // animating while it runs.
                        await Task.Run(() =>
                        {
                            using (var AuthDb = new AuthController(App.Db))
                            {
                                ret = AuthDb.Login(email.Text, password.Text);
                            }
                        });

                        // A null result leaves the dialog closed and msg still showing the "Please
                        // wait" text, with no alert.
                        if (ret != null)
                        {
                            // Login fail.
                            if (!ret.success)
                            {
                                await DisplayAlert("Error", ret.reason, "Close");
                                msg.Text = "Enter your login credential.";
                                return;
                            }
                            // Login successful.
                            await Navigation.PushAsync(new Dashboard(), true);
                            // The page is removed after the push so Back from the Dashboard does
                            // not return to the sign-in page.
                            Navigation.RemovePage(this);
                        }
                    }
                }
                catch (Exception exc)
                {
                    msg.Text = "Enter your login credential.";
                    await Helper.DisplayException(this, exc);
                }
            });
        }

        async void OnSignupClickedAsync(object sender, EventArgs evt)
        {
            // Create signup page.
            var newPage = new SignUpVerifyUserPage(async (data) =>
            {
                // If data is submitted, login app.
                if ((data != null) && data.Submitted)
                {
                    // A successful signup logs in through AuthController, off the main thread as
                    // the Login button does, and no navigation follows here.
                    await Task.Run(() =>
                    {
                        using (var AuthDb = new AuthController(App.Db))
                        {
                            AuthDb.Login(data.Email, data.Password);
                        }
                    });
                }
            });

            // Goto SignupPage.
            await Navigation.PushAsync(newPage);
        }

        async void OnForgotPwdClickedAsync(object sender, EventArgs evt)
        {
            // The typed email is passed along so the reset page can start with it filled in.
            await Navigation.PushAsync(new ForgotPwdPage(email.Text));
        }
    }
}
