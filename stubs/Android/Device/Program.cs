// Stand-in for the Android device: starts the installed app's MainLauncher activity, as Android
// does, and passes each typed line to its screen. The app's data folder is DEVICE_DATA, else
// ~/.wcrew-device.
using System;
using System.IO;
using System.Reflection;
using StandIn;

string data = Path.GetFullPath(Environment.GetEnvironmentVariable("DEVICE_DATA")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".wcrew-device"));
Directory.CreateDirectory(data);
// Android gives each app its own data folder.
Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
Console.WriteLine($"App data folder: {data}");

var screen = Screen.Launch(Assembly.Load("Mobile.Droid"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    screen.Execute(line);
}
