using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Data;
using Data.Models;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class SyncTests
    {
        readonly string url = ConstantName.ServerUrl;

        public SyncTests()
        {
            TestServer.Start();
        }

        async Task<SqlDbContext> SignedInDbAsync()
        {
            var db = TestDb.New();
            using (var sync = new CommonSync(db, url))
            {
                await sync.DownloadSettingAsync(false, true);
                await sync.RequestTableAsync("AuthUsers", true);
            }
            OfflineAuth.SetLastOfflineSignIn(db, 1, "admin", "admin@wcrew.test", 6);
            return db;
        }

        [Fact]
        public async Task AccountsAndRolesDownloadedThenLocalSignInWorks()
        {
            using (var db = await SignedInDbAsync())
            using (var auth = new Auth(db))
            {
                Assert.Equal(2, auth.Login("STAFF@wcrew.test", "staff123")?.RecordId);
                Assert.Equal(new[] { "Staff", "Admin" }, auth.GetUserType(6));
            }
        }

        [Fact]
        public async Task LibraryDownloadsChangesOnlyWithTheAccountsFavourites()
        {
            using (var db = await SignedInDbAsync())
            using (var sync = new ElmerixSync(db, url))
            {
                var first = await sync.DownloadDataAsync();
                Assert.Equal(5, first.Count(x => x.table == "ElmerixDatas"));
                Assert.Equal(new long[] { -1, -1, -1, -1, 1 }, db.ElmerixDatas.AsQueryable().OrderBy(x => x.RecordId).Select(x => x.ParentRecordId).ToArray());
                Assert.Equal(3, db.ElmerixPictures.AsQueryable().Count());
                Assert.All(db.ElmerixPictures.AsQueryable().ToList(), x => Assert.Null(x.FileData));
                Assert.Null(db.ElmerixDatas.Find(2L).FileData);
                Assert.Equal(new long[] { 2, 5 }, db.ElmerixFavs.AsQueryable().Where(x => x.UserId == 1).Select(x => x.RecordId).OrderBy(x => x).ToArray());

                var second = await sync.DownloadDataAsync();
                Assert.DoesNotContain(second, x => x.table != "ElmerixFavs");
                Assert.Equal(5, db.ElmerixDatas.AsQueryable().Count());
                Assert.Equal(2, db.ElmerixFavs.AsQueryable().Count());
            }
        }

        [Fact]
        public async Task ResetRemovesLocalSettingsOfTheTypesReceived()
        {
            using (var db = TestDb.New())
            using (var sync = new CommonSync(db, url))
            {
                db.SysProps.Add(new SysProps { RecordId = 1, Type = "UserType", Name = "Cadet", Nvalue = 8 });
                db.SysProps.Add(new SysProps { RecordId = 1, Type = "Other", Name = "Kept" });
                db.SaveChanges();

                await sync.DownloadSettingAsync(false, true);
                Assert.NotNull(db.SysProps.Find("UserType", "Cadet"));

                await sync.DownloadSettingAsync(true, true);
                Assert.Null(db.SysProps.Find("UserType", "Cadet"));
                Assert.NotNull(db.SysProps.Find("UserType", "Admin"));
                Assert.NotNull(db.SysProps.Find("Other", "Kept"));
            }
        }

        [Fact]
        public async Task RecordDownloadsBringOneRowWhole()
        {
            var request = new SyncDownloadRequest { table = "ElmerixDatas.record", id = 4 };
            var reply = await Util.PostAsync(url + "/api/Elmerix/setup/syncdown", JsonConvert.SerializeObject(request), "application/json");
            var web = JsonConvert.DeserializeObject<ElmerixDatas>(JsonConvert.DeserializeObject<List<SyncResponse>>(reply).Single().data);
            Assert.Contains("Notice Board", System.Text.Encoding.UTF8.GetString(web.FileData));

            using (var db = await SignedInDbAsync())
            using (var sync = new CommonSync(db, url))
            {
                db.AuthUsers.Find(1L).DisplayName = "Old";
                db.SaveChanges();
                Assert.Equal("AuthUsers.record", (await sync.SyncUserAsync()).Single().table);
                Assert.Equal("Ana Reyes", db.AuthUsers.Find(1L).DisplayName);

                // A crew account (negative id) has no row on this server to ask for.
                OfflineAuth.SetLastOfflineSignIn(db, -1001, "Santos, Juan", "juan@crew.test", 1);
                Assert.Empty(await sync.SyncUserAsync());
            }
        }

        [Fact]
        public void FilesDownloadByIdAndKind()
        {
            Assert.True(Util.DownloadFromUrl(Util.GetFileUrl(url, new FileData { RecordID = 1, Source = Constant.SysAppId.Elmerix, Data = false }), out byte[] picture));
            Assert.True(picture.Length > 100);
            Assert.True(Util.DownloadFromUrl(Util.GetFileUrl(url, new FileData { RecordID = 2, Source = Constant.SysAppId.Elmerix, Data = true }), out byte[] document));
            Assert.Contains("Crew Handbook", Util.GetDocumentText("a.html", document));
            Assert.False(Util.DownloadFromUrl(Util.GetFileUrl(url, new FileData { RecordID = 99, Source = Constant.SysAppId.Elmerix, Data = true }), out byte[] none));
            Assert.Null(none);
        }

        [Fact]
        public async Task UnreachableServerThrowsForSyncAndGivesEmptyPost()
        {
            TestServer.Stop();
            using (var db = TestDb.New())
            using (var sync = new CommonSync(db, url))
            {
                await Assert.ThrowsAsync<HttpRequestException>(() => sync.DownloadSettingAsync(false, true));
                Assert.Empty(db.SysProps.AsQueryable());
            }
            Assert.Equal("", await Util.PostAsync(url + "/api/elmerix/setup/resetadd", "email=a", "application/x-www-form-urlencoded"));
        }
    }
}
