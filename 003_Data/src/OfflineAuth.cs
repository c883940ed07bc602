using Data.Models;
using System;
using System.Linq;

namespace Data
{
    /// <summary>
    /// The account signed in on this device, kept in the SysProps row of Type "LastSignIn"
    /// (Name = name, Svalue = email, Nvalue = the AuthUsers id).
    /// </summary>
    public static class OfflineAuth
    {
        private const string LastSignIn = "LastSignIn";

        public static void SetLastOfflineSignIn(SqlDbContext db, long id, string name, string email, int userType)
        {
            var now = DateTime.UtcNow;
            string n = string.IsNullOrEmpty(name) ? LastSignIn : name;
            db.SysProps.RemoveRange(db.SysProps.Where(x => x.Type == LastSignIn && x.Name != n));
            var row = db.SysPropsRow(LastSignIn, n);
            row.LastEdit = now;
            row.Svalue = email;
            row.Nvalue = id;

            // A crew account signed in on the server has no row yet.
            if (db.AuthUsers.Find(id) == null)
            {
                db.AuthUsers.Add(new AuthUsers { RecordId = id, Name = name, Email = email, UserType = userType, LastEdit = now });
            }
            db.SaveChanges();
        }

        public static AuthUsers GetLastOfflineSignIn(SqlDbContext db)
        {
            var row = db.SysProps.FirstOrDefault(x => x.Type == LastSignIn && x.Nvalue != null);
            return row == null ? null : db.AuthUsers.Find(row.Nvalue.Value);
        }

        public static void OfflineSignOut(SqlDbContext db)
        {
            db.SysProps.RemoveRange(db.SysProps.Where(x => x.Type == LastSignIn));
            db.SaveChanges();
        }
    }
}
