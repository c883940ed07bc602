using System;
using System.IO;
using Data.Utils;
using Xamarin.Forms;

[assembly: Dependency(typeof(Mobile.Droid.FileHelper))]
namespace Mobile.Droid
{
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// The file's path in the app's local data folder.
        /// </summary>
        public string GetLocalFilePath(string fileName, string blankFileName)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return Path.Combine(folder, fileName);
        }
    }
}
