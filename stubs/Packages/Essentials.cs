// Stand-in for the platform part of Xamarin.Essentials that the app calls: VersionTracking, kept in a
// file in the app's local data folder, and Connectivity, read from the machine's network interfaces.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        static NetworkAccess? access;

        /// <summary>
        /// Internet while a network interface other than loopback is up; a test may set it.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get { return access ?? (NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None); }
            set { access = value; }
        }
    }

    public static class VersionTracking
    {
        static readonly string CurrentVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0";

        /// <summary>
        /// Whether the last Track found this version for the first time.
        /// </summary>
        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        /// <summary>
        /// Records this launch's version in the app's local data folder.
        /// </summary>
        public static void Track()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string file = Path.Combine(folder, "VersionTracking.txt");
            IsFirstLaunchForCurrentVersion = !File.Exists(file) || !File.ReadAllLines(file).Contains(CurrentVersion);
            if (IsFirstLaunchForCurrentVersion)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllLines(file, new[] { CurrentVersion });
            }
        }
    }
}
