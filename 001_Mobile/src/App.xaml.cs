/*
 * Sets up the app shell with a navigation bar, caches a platform logger from the dependency
 * service, and opens the local SQLite database through Entity Framework Core. The Db property
 * builds one shared context on first use and keeps it in a static field, while GetDb builds a new
 * context on every call from the same path and connection string. Both log through Log, which the
 * constructor sets, so an App instance must exist before either is used.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.EntityFrameworkCore;
using Data.Models;
using Data;
using Data.Utils;

namespace Mobile
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null while the file helper or the database path is unavailable, so each later read
        /// of Db tries to open the database again.
        /// </summary>
        private static SqlDbContext _db;
        private static ILogHelper _log;

        public App()
        {
            // InitLog runs before the main page is built, so code that runs while the page is set
            // up can already log.
            InitializeComponent();
            this.InitLog();
            MainPage = new NavigationPage(new MainPage()) {
                BarBackgroundColor = Color.FromHex("1d3e62"),
                BarTextColor = Color.White
            };
        }

        /// <summary>
        /// Keeps the first logger found, even when App is constructed more than once.
        /// </summary>
        private void InitLog()
        {
            if (_log == null)
            {
                _log = DependencyService.Get<ILogHelper>();
            }
        }

        static public ILogHelper Log
        {
            get
            {
                return _log;
            }
        }

        static public SqlDbContext Db
        {
            get
            {
                // On failure nothing is cached and null is returned, so callers of Db must handle
                // null.
                if (_db == null)
                {
                    IFileHelper fileHelper = DependencyService.Get<IFileHelper>(DependencyFetchTarget.GlobalInstance);
                    if (fileHelper != null)
                    {
                        string fileName = fileHelper.GetLocalFilePath(ConstantName.OfflineDbFileName, "wsmdb_blank.db");
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            string strConn = $"Filename={fileName}";
                            Log.Info("welsatra.mobile", "Openning database " + strConn);

                            var optionsBuilder = new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<SqlDbContext>();
                            optionsBuilder.UseSqlite(strConn);
                            _db = new SqlDbContext(optionsBuilder.Options);
                            // Creates the schema when the file has none; an existing database is
                            // left unchanged.
                            _db.Database.EnsureCreated();
                        }
                        else
                        {
                            Log.Error("welsatra.mobile", "Failed to get database path");
                        }
                    }
                    else
                    {
                        Log.Error("welsatra.mobile", "Failed to get filehelper");
                    }
                }
                return _db;
            }
        }

        /// <summary>
        /// The caller owns each returned context; it returns null without logging an error when the
        /// helper or the path is missing.
        /// </summary>
        public static SqlDbContext GetDb()
        {
            SqlDbContext ret = null;
            IFileHelper fileHelper = DependencyService.Get<IFileHelper>(DependencyFetchTarget.GlobalInstance);
            if (fileHelper != null)
            {
                string fileName = fileHelper.GetLocalFilePath(ConstantName.OfflineDbFileName, "wsmdb_blank.db");
                if (!string.IsNullOrEmpty(fileName))
                {
                    string strConn = $"Filename={fileName}";
                    Log.Info("welsatra.mobile", "Openning database " + strConn);

                    var optionsBuilder = new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<SqlDbContext>();
                    optionsBuilder.UseSqlite(strConn);
                    ret = new SqlDbContext(optionsBuilder.Options);
                    ret.Database.EnsureCreated();
                }
            }
            return ret;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("android=<android-app-secret>;" + "ios=<ios-app-secret>;",
                   typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
