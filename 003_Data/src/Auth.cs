using Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Data
{
    /// <summary>
    /// Sign-in, password change, roles and app links of the accounts kept on this device.
    /// </summary>
    public class Auth : IDisposable
    {
        private readonly SqlDbContext db;

        public Auth(SqlDbContext context)
        {
            db = context;
        }

        public void Dispose()
        {
        }

        public static byte[] EncryptPassword(string password)
        {
            using (var sha512 = SHA512.Create())
            {
                return sha512.ComputeHash(Encoding.ASCII.GetBytes(password));
            }
        }

        private static bool IsPassword(AuthUsers user, string password)
        {
            return user.Password != null && user.Password.SequenceEqual(EncryptPassword(password));
        }

        public AuthUsers Login(string email, string password)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                return null;

            return db.AuthUsers.Where(x => x.Email.ToLower() == email.ToLower()).ToList()
                .FirstOrDefault(x => IsPassword(x, password));
        }

        /// <summary>
        /// Returns "" when the password was changed, else the reason it was not.
        /// </summary>
        public string ChgPwd(long recordId, string oldPwd, string newPwd, string cfmPwd)
        {
            if (string.IsNullOrEmpty(oldPwd) || string.IsNullOrEmpty(newPwd) || string.IsNullOrEmpty(cfmPwd))
                return "Please provide the current password, the new password and its confirmation.";
            if (newPwd != cfmPwd)
                return "New password and confirm password must be identical.";

            var user = db.AuthUsers.Find(recordId);
            if (user == null || !IsPassword(user, oldPwd))
                return "Incorrect current password.";

            user.Password = EncryptPassword(newPwd);
            user.LastEdit = DateTime.UtcNow;
            db.SaveChanges();
            return "";
        }

        /// <summary>
        /// The names of the roles whose bit is set in userType, in the order of their bits.
        /// </summary>
        public List<string> GetUserType(int userType)
        {
            return db.SysProps.Where(x => x.Type == "UserType" && x.Nvalue != null).ToList()
                .Where(x => (x.Nvalue.Value & userType) != 0)
                .OrderBy(x => x.Nvalue)
                .Select(x => x.Name)
                .ToList();
        }

        /// <summary>
        /// The system apps listed in systemApp (every one when it is empty). No table holds other
        /// links, so other adds none.
        /// </summary>
        public List<MstAppLinksEx> GetAppLinks(string systemApp, bool system, bool other)
        {
            var ret = new List<MstAppLinksEx>();
            if (system)
            {
                var apps = Enum.GetValues(typeof(Constant.Apps)).Cast<Constant.Apps>();
                if (!string.IsNullOrWhiteSpace(systemApp))
                {
                    var ids = systemApp.Split(',').Select(x => x.Trim()).ToList();
                    apps = apps.Where(x => ids.Contains(((int)x).ToString()));
                }
                ret.AddRange(apps.Select(x => new MstAppLinksEx { RecordId = -(int)x }));
            }
            return ret;
        }
    }
}
