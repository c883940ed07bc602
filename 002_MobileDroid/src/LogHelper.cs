/*
 * Writes Info and Error messages to Android's log under the given tag, as the registered
 * ILogHelper dependency.
 */
using Android.Util;
using Data.Utils;
using Xamarin.Forms;

[assembly: Dependency(typeof(Mobile.Droid.LogHelper))]
namespace Mobile.Droid
{
    public class LogHelper : ILogHelper
    {
        public void Info(string tag, string msg)
        {
            Log.Info(tag, msg);
        }

        public void Error(string tag, string msg)
        {
            Log.Error(tag, msg);
        }
    }
}
