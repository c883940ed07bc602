/*
 * Tests the data layer on an empty TestDb database: Auth's sign-in, password change, role names
 * and app links, OfflineAuth's stored last sign-in, and Util.GetDocumentText. SeededDb adds one
 * account with role bits 5 and three UserType properties whose Nvalue is a role bit.
 */
using System;
using System.Linq;
using System.Text;
using Data;
using Data.Models;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        static SqlDbContext SeededDb()
        {
            var db = TestDb.New();
            // UserType 5 has the bits 1 and 4 set, which GetUserType maps to Crew and Admin.
            db.AuthUsers.Add(new AuthUsers { RecordId = 1, Name = "ana", Email = "Ana@Crew.test", UserType = 5, SystemApp = "", Password = Auth.EncryptPassword("secret1") });
            db.SysProps.AddRange(
                new SysProps { RecordId = 1, Type = "UserType", Name = "Admin", Nvalue = 4 },
                new SysProps { RecordId = 1, Type = "UserType", Name = "Crew", Nvalue = 1 },
                new SysProps { RecordId = 1, Type = "UserType", Name = "Staff", Nvalue = 2 });
            db.SaveChanges();
            return db;
        }

        [Fact]
        public void LocalSignInChecksEmailWithoutCaseAndPassword()
        {
            using (var db = SeededDb())
            using (var auth = new Auth(db))
            {
                // The email is matched ignoring case, and the stored password is compared with the
                // encrypted one.
                Assert.Equal(1, auth.Login("ana@crew.TEST", "secret1")?.RecordId);
                Assert.Null(auth.Login("ana@crew.test", "wrong"));
                Assert.Null(auth.Login("nobody@crew.test", "secret1"));
                // A null password is refused rather than matched.
                Assert.Null(auth.Login("ana@crew.test", null));
            }
        }

        [Fact]
        public void ChgPwdRefusesThenKeepsTheNewPassword()
        {
            using (var db = SeededDb())
            using (var auth = new Auth(db))
            {
                // The checks run in this order and return a message: missing fields, differing
                // confirmation, then wrong current password.
                Assert.Equal("Please provide the current password, the new password and its confirmation.", auth.ChgPwd(1, "", "newpass", "newpass"));
                Assert.Equal("New password and confirm password must be identical.", auth.ChgPwd(1, "secret1", "newpass", "other"));
                Assert.Equal("Incorrect current password.", auth.ChgPwd(1, "wrong", "newpass", "newpass"));
                // A refused change leaves the old password working.
                Assert.Equal(1, auth.Login("ana@crew.test", "secret1")?.RecordId);

                // An empty message means the change was made; from then on only the new password
                // signs in.
                Assert.Equal("", auth.ChgPwd(1, "secret1", "newpass", "newpass"));
                Assert.Null(auth.Login("ana@crew.test", "secret1"));
                Assert.Equal(1, auth.Login("ana@crew.test", "newpass")?.RecordId);
            }
        }

        [Fact]
        public void OnlyOneLastSignInIsKept()
        {
            using (var db = SeededDb())
            {
                OfflineAuth.SetLastOfflineSignIn(db, 1, "ana", "Ana@Crew.test", 5);
                // The second call replaces the first, so exactly one LastSignIn row remains and it
                // holds the negative id of the later sign-in.
                OfflineAuth.SetLastOfflineSignIn(db, -1001, "Santos, Juan", "juan@crew.test", 1);
                Assert.Single(db.SysProps.AsQueryable().Where(x => x.Type == "LastSignIn"));
                Assert.Equal(-1001, OfflineAuth.GetLastOfflineSignIn(db).RecordId);
            }
        }

        [Fact]
        public void UserTypeNamesFollowRoleBitsInBitOrder()
        {
            using (var db = SeededDb())
            using (var auth = new Auth(db))
            {
                // 5 is 1 plus 4, giving Crew then Admin in bit order, though Admin was inserted
                // first.
                Assert.Equal(new[] { "Crew", "Admin" }, auth.GetUserType(5));
                Assert.Equal(new[] { "Staff" }, auth.GetUserType(2));
                // Bit 8 matches no role row, so the list is empty.
                Assert.Empty(auth.GetUserType(8));
            }
        }

        [Fact]
        public void AppLinksComeFromSystemApp()
        {
            using (var db = TestDb.New())
            using (var auth = new Auth(db))
            {
                // An empty SystemApp with these flags lists every Constant.Apps value, as negative
                // RecordIds in enum order.
                var every = auth.GetAppLinks("", true, false);
                Assert.Equal(Enum.GetValues(typeof(Constant.Apps)).Cast<int>().Select(x => -(long)x), every.Select(x => x.RecordId));

                // The spaces around 1 are ignored, giving app 1 as RecordId -1; 7 names no app and
                // gives none.
                Assert.Equal(-1, auth.GetAppLinks(" 1 ", true, false).Single().RecordId);
                Assert.Empty(auth.GetAppLinks("7", true, false));
                // With the two flags reversed an empty SystemApp gives no links.
                Assert.Empty(auth.GetAppLinks("", false, true));
            }
        }

        [Fact]
        public void DocumentTextOfHtmlAndTextOnly()
        {
            var html = Encoding.UTF8.GetBytes("<html><head><style>p{color:red}</style></head><body><p>Fire &amp; drill</p>\n<b>Muster</b> station</body></html>");
            // For .HTML, checked ignoring case, style text is dropped, entities are decoded, tags
            // removed and the newline folded into single spaces.
            Assert.Equal("Fire & drill Muster station", Util.GetDocumentText("a/b.HTML", html));
            // Plain text comes back unchanged, newline included; any other extension gives an
            // empty string.
            Assert.Equal("line one\nline two", Util.GetDocumentText("notes.txt", Encoding.UTF8.GetBytes("line one\nline two")));
            Assert.Equal("", Util.GetDocumentText("scan.pdf", html));
        }
    }
}
