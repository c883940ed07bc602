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
                Assert.Equal(1, auth.Login("ana@crew.TEST", "secret1")?.RecordId);
                Assert.Null(auth.Login("ana@crew.test", "wrong"));
                Assert.Null(auth.Login("nobody@crew.test", "secret1"));
                Assert.Null(auth.Login("ana@crew.test", null));
            }
        }

        [Fact]
        public void ChgPwdRefusesThenKeepsTheNewPassword()
        {
            using (var db = SeededDb())
            using (var auth = new Auth(db))
            {
                Assert.NotEqual("", auth.ChgPwd(1, "", "newpass", "newpass"));
                Assert.NotEqual("", auth.ChgPwd(1, "secret1", "newpass", "other"));
                Assert.NotEqual("", auth.ChgPwd(1, "wrong", "newpass", "newpass"));
                Assert.Equal(1, auth.Login("ana@crew.test", "secret1")?.RecordId);

                Assert.Equal("", auth.ChgPwd(1, "secret1", "newpass", "newpass"));
                Assert.Null(auth.Login("ana@crew.test", "secret1"));
                Assert.Equal(1, auth.Login("ana@crew.test", "newpass")?.RecordId);
            }
        }

        [Fact]
        public void LastSignInIsKeptReadAndCleared()
        {
            using (var db = SeededDb())
            {
                Assert.Null(OfflineAuth.GetLastOfflineSignIn(db));

                OfflineAuth.SetLastOfflineSignIn(db, 1, "ana", "Ana@Crew.test", 5);
                Assert.Equal(1, OfflineAuth.GetLastOfflineSignIn(db).RecordId);

                // A crew account signed in on the server gets its own row, and replaces the last one.
                OfflineAuth.SetLastOfflineSignIn(db, -1001, "Santos, Juan", "juan@crew.test", 1);
                var crew = OfflineAuth.GetLastOfflineSignIn(db);
                Assert.Equal(-1001, crew.RecordId);
                Assert.Equal("juan@crew.test", crew.Email);
                Assert.Equal(1, crew.UserType);
                Assert.Null(crew.Password);
                Assert.Single(db.SysProps.AsQueryable().Where(x => x.Type == "LastSignIn"));

                OfflineAuth.OfflineSignOut(db);
                Assert.Null(OfflineAuth.GetLastOfflineSignIn(db));
            }
        }

        [Fact]
        public void UserTypeNamesFollowRoleBitsInBitOrder()
        {
            using (var db = SeededDb())
            using (var auth = new Auth(db))
            {
                Assert.Equal(new[] { "Crew", "Admin" }, auth.GetUserType(5));
                Assert.Equal(new[] { "Staff" }, auth.GetUserType(2));
                Assert.Empty(auth.GetUserType(8));
            }
        }

        [Fact]
        public void AppLinksComeFromSystemApp()
        {
            using (var db = TestDb.New())
            using (var auth = new Auth(db))
            {
                var every = auth.GetAppLinks("", true, false);
                Assert.Equal(Enum.GetValues(typeof(Constant.Apps)).Length, every.Count);
                Assert.Contains(every, x => x.RecordId == -1 && x.Name == "Dashboard");

                Assert.Equal(-1, auth.GetAppLinks(" 1 ", true, false).Single().RecordId);
                Assert.Empty(auth.GetAppLinks("7", true, false));
                Assert.Empty(auth.GetAppLinks("", false, true));
            }
        }

        [Fact]
        public void UpdateDbRecordsTheSchemaVersion()
        {
            using (var db = TestDb.New())
            {
                using (var upt = new AuditUpdate(db, false))
                {
                    Assert.Equal(0, upt.GetDbVersion());
                    upt.UpdateDb();
                    upt.UpdateDb();
                    Assert.Equal(1, upt.GetDbVersion());
                }
                using (var upt = new ElmerixUpdate(db, false))
                {
                    Assert.Equal(0, upt.GetDbVersion());
                    upt.UpdateDb();
                    Assert.Equal(1, upt.GetDbVersion());
                }
                Assert.Equal(2, db.SysProps.AsQueryable().Count(x => x.Type == "DbVersion"));
            }
        }

        [Fact]
        public void DocumentTextOfHtmlAndTextOnly()
        {
            var html = Encoding.UTF8.GetBytes("<html><head><style>p{color:red}</style></head><body><p>Fire &amp; drill</p>\n<b>Muster</b> station</body></html>");
            Assert.Equal("Fire & drill Muster station", Util.GetDocumentText("a/b.HTML", html));
            Assert.Equal("line one\nline two", Util.GetDocumentText("notes.txt", Encoding.UTF8.GetBytes("line one\nline two")));
            Assert.Equal("", Util.GetDocumentText("scan.pdf", html));
        }
    }
}
