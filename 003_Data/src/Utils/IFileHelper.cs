namespace Data.Utils
{
    /// <summary>
    /// Where the app keeps its files, implemented by each app head.
    /// </summary>
    public interface IFileHelper
    {
        string GetLocalFilePath(string fileName, string blankFileName);
    }
}
