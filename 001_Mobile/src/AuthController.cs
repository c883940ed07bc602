/*
 * Signs a user in by trying three routes in order: a stored auto-login record, local credentials
 * checked by Data.Auth, and then the seafarer server through seafarer.Auth. Each successful local
 * or server sign-in is written through OfflineAuth, and GetLogin reads that record back. ChgPwd,
 * UserType and AppLink all depend on it and give up when no one is signed in. The database context
 * comes from the caller and is not disposed here.
 */
using Data;
using Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mobile
{
    public class AuthResult
    {
        public bool success { get; set; }
        public string reason { get; set; }
    }

    public class AuthController : IDisposable
    {
        /// <summary>
        /// The caller owns this context; Dispose leaves it open.
        /// </summary>
        private readonly SqlDbContext db;

        public AuthController(SqlDbContext context)
        {
            db = context;
        }

        public void Dispose()
        {
        }

        public string Version(string id)
        {
            return Data.Constant.Version.Application;
        }

        public AuthResult Login(string email, string password)
        {
            AuthResult ret = new AuthResult { success = false, reason = "Failed to login." };
            // Auto-login only refreshes LastEdit on an existing LastSignIn row; with no row the
            // default failure reason is returned.
            if (ConstantName.AutoLoginName == email)
            {
                var loginType = db.SysProps.Where(x => x.Type == "LastSignIn").FirstOrDefault();
                if (loginType != null)
                {
                    loginType.LastEdit = DateTime.UtcNow;
                    db.SaveChanges();
                    ret.success = true;
                    ret.reason = "";
                }
            }
            else
            {
                AuthUsers user = null;
                using (var localAuth = new Data.Auth(db))
                {
                    user = localAuth.Login(email, password);
                }
                if (user != null)
                {
                    OfflineAuth.SetLastOfflineSignIn(db, user.RecordId, user.Name, user.Email, user.UserType);
                    ret.success = true;
                    ret.reason = "";
                }
                else
                {
                    // Reached only when the local check returns no user; it blocks the calling
                    // thread until the server call finishes.
                    using (var seafarerAuth = new seafarer.Auth(db))
                    {
                        var result = seafarerAuth.LoginAsync(email, password).GetAwaiter().GetResult();
                        if (result != null)
                        {
                            ret.success = result.success;
                            ret.reason = result.reason;
                            if (ret.success)
                            {
                                var x = seafarerAuth.GetLastLogin();
                                // The crew id is stored negated, so crew 1234 is recorded as
                                // -1234, with user type 1.
                                OfflineAuth.SetLastOfflineSignIn(db, x.CrewId * -1, x.Name, x.Email, 1);
                            }
                        }
                    }
                }
            }
            return ret;
        }
        public bool AutoLogin()
        {
            // Sends a null password, so it only takes the auto-login branch of Login.
            return this.Login(ConstantName.AutoLoginName, null).success;
        }

        public void Logout()
        {
            OfflineAuth.OfflineSignOut(db);
        }

        public AuthResult ChgPwd(string oldPwd, string newPwd, string cfmPwd)
        {
            AuthResult ret = new AuthResult { success = false, reason = "" };
            var user = this.GetLogin();
            if (user == null)
            {
                ret.reason = "Failed to retrieve user details.";
            }
            else
            {
                using (var localAuth = new Data.Auth(db))
                {
                    ret.reason = localAuth.ChgPwd(user.RecordId, oldPwd, newPwd, cfmPwd);
                    // Data.Auth reports success as an empty reason and failure as a message.
                    if (string.IsNullOrEmpty(ret.reason))
                    {
                        ret.success = true;
                    }
                }
            }
            return ret;
        }

        public AuthUsers GetLogin()
        {
            return OfflineAuth.GetLastOfflineSignIn(db);
        }

        public List<string> UserType()
        {
            List<string> ret = null;
            var user = this.GetLogin();
            if (user != null)
            {
                // A user type of zero or less gives null; seafarer sign-ins are stored with type 1
                // and pass this check.
                if (user.UserType > 0)
                {
                    using (var localAuth = new Data.Auth(db))
                    {
                        ret = localAuth.GetUserType(user.UserType);
                    }
                }
            }
            return ret;
        }

        public List<MstAppLinksEx> AppLink()
        {
            List<MstAppLinksEx> ret = null;
            var user = this.GetLogin();
            if (user != null)
            {
                if (user.UserType > 0)
                {
                    using (var localAuth = new Data.Auth(db))
                    {
                        // Like UserType, it returns null when no one is signed in or the user type
                        // is not positive.
                        ret = localAuth.GetAppLinks(user.SystemApp, true, false);
                    }
                }
            }
            return ret;
        }
    }
}
