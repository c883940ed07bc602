/*
 * Sets up the launcher activity, initialises the dialog library and Xamarin.Forms with this
 * activity, and then loads the shared App, which needs Forms already initialised.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Mobile.Droid
{
    [Activity(MainLauncher = true, Theme = "@style/MainTheme")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Acr.UserDialogs.UserDialogs.Init(this);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
