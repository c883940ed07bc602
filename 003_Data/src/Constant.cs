/*
 * Shared constants: the application version, the app ids, and the library item types whose numbers
 * ElmerixDatas.ItemType stores.
 */
namespace Data
{
    public static class Constant
    {
        public static class Version
        {
            public const string Application = "1.0.0";
        }

        public enum Apps
        {
            Dashboard = 1
        }

        public enum SysAppId
        {
            Elmerix = 1
        }

        public enum ItemType
        {
            Folder = 0,
            Document = 1,
            Link = 2,
            Web = 3
        }
    }
}
