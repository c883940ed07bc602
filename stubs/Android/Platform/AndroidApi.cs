// Stand-in for the parts of the Android API (Mono.Android) that the app's head calls.
using System;

namespace Android.App
{
    /// <summary>Marks an activity; the device starts the one with MainLauncher.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
    }

    public class Activity
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        internal void Create(Android.OS.Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }
}

namespace Android.OS
{
    /// <summary>The saved state handed to an activity; the device keeps none.</summary>
    public class Bundle
    {
    }
}

namespace Android.Util
{
    /// <summary>The device log (logcat), written to the console's error stream.</summary>
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine($"I/{tag}: {msg}");
            return 0;
        }

        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine($"E/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Runtime
{
    /// <summary>The device's resource ids are the generated ones; nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
