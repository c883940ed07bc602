namespace Data.Utils
{
    /// <summary>
    /// The platform's log, implemented by each app head.
    /// </summary>
    public interface ILogHelper
    {
        void Info(string tag, string msg);
        void Error(string tag, string msg);
    }
}
