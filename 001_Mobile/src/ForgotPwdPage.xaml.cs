/*
 * Lets a user ask for a password reset for an email address, which the caller can prefill. Tapping
 * reset posts the escaped email as a form body to the server, reads the JSON reply, and shows its
 * reason in an alert. Any error is silently dropped.
 */
using System;
using Acr.UserDialogs;
using Data;
using Newtonsoft.Json;
using seafarer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mobile
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPwdPage : ContentPage
    {

        public ForgotPwdPage(string presetEmail)
        {
            InitializeComponent();
            // A null preset becomes an empty string, so the field never starts out null.
            email.Text = presetEmail ?? "";
        }

        protected override void OnAppearing()
        {
            Helper.SetStatusBarColor();
        }

        private void OnResetClickedAsync(object sender, EventArgs evt)
        {
            // The try/catch sits inside the lambda, so a failure while it runs (such as a reply that
            // is not JSON) is caught here.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    using (UserDialogs.Instance.Loading("Reset Password"))
                    {
                        var requestNewPassword = await Util.PostAsync(ConstantName.ServerUrl + "/api/elmerix/setup/resetadd", "email=" + Uri.EscapeDataString(email.Text ?? ""), "application/x-www-form-urlencoded");
                        var response = JsonConvert.DeserializeObject<SeafarerApiResponse>(requestNewPassword);
                        if (response != null)
                        {
                            await DisplayAlert("Reset Password", response.reason, "Close");
                        }
                    }
                }
                catch (Exception) { }
            });
        }



    }
}
