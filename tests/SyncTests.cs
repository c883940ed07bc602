/*
 * Checks the sync clients and the Util helpers against a local test server, which the constructor
 * restarts with fresh seed data before each test. ElmerixSync downloads library data for the
 * account that OfflineAuth.SetLastOfflineSignIn records, so that call comes first, and each
 * DownloadDataAsync result names the table of every change. CommonSync gives nothing for a crew
 * account and throws when the server is down. Util returns false, null or an empty string instead
 * of throwing.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Data;
using Xunit;

namespace Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Expected to match the address the test server listens on, through the SERVER_URL
        /// variable it sets.
        /// </summary>
        readonly string url = ConstantName.ServerUrl;

        public SyncTests()
        {
            TestServer.Start();
        }

        [Fact]
        public async Task LibraryDownloadsChangesOnlyWithTheAccountsFavourites()
        {
            using (var db = TestDb.New())
            using (var sync = new ElmerixSync(db, url))
            {
                // User 1 is recorded as the last offline sign-in, since the download asks for that
                // account's favourites.
                OfflineAuth.SetLastOfflineSignIn(db, 1, "admin", "admin@wcrew.test", 6);
                var first = await sync.DownloadDataAsync();
                // Five library rows arrive: four top-level rows with ParentRecordId -1 and one
                // child of record 1. The three pictures and record 2 come without FileData.
                Assert.Equal(5, first.Count(x => x.table == "ElmerixDatas"));
                Assert.Equal(new long[] { -1, -1, -1, -1, 1 }, db.ElmerixDatas.AsQueryable().OrderBy(x => x.RecordId).Select(x => x.ParentRecordId).ToArray());
                Assert.Equal(3, db.ElmerixPictures.AsQueryable().Count());
                Assert.All(db.ElmerixPictures.AsQueryable().ToList(), x => Assert.Null(x.FileData));
                Assert.Null(db.ElmerixDatas.Find(2L).FileData);
                // User 1's favourites are records 2 and 5.
                Assert.Equal(new long[] { 2, 5 }, db.ElmerixFavs.AsQueryable().Where(x => x.UserId == 1).Select(x => x.RecordId).OrderBy(x => x).ToArray());

                // The next sync brings only the favourites, and one removed on the server goes.
                TestServer.Start(data => data.ElmerixFavs.RemoveAll(x => x.UserId == 1 && x.RecordId == 5));
                var second = await sync.DownloadDataAsync();
                // Only ElmerixFavs changes come back, so the five library rows stay as they were
                // while the local favourite 5 is deleted, leaving 2.
                Assert.DoesNotContain(second, x => x.table != "ElmerixFavs");
                Assert.Equal(5, db.ElmerixDatas.AsQueryable().Count());
                Assert.Equal(new long[] { 2 }, db.ElmerixFavs.AsQueryable().Select(x => x.RecordId).ToArray());
            }
        }

        [Fact]
        public async Task CrewAccountHasNoRecordToDownload()
        {
            using (var db = TestDb.New())
            using (var sync = new CommonSync(db, url))
            {
                // A crew account (negative id) has no row on this server to ask for.
                OfflineAuth.SetLastOfflineSignIn(db, -1001, "Santos, Juan", "juan@crew.test", 1);
                // SyncUserAsync gives an empty list for account -1001.
                Assert.Empty(await sync.SyncUserAsync());
            }
        }

        [Fact]
        public void MissingFileGivesNoData()
        {
            // Record 99 has no file on the server, so DownloadFromUrl returns false and sets the
            // out array to null.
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
                // With the server stopped, DownloadSettingAsync lets HttpRequestException through
                // and writes no SysProps row.
                await Assert.ThrowsAsync<HttpRequestException>(() => sync.DownloadSettingAsync(false, true));
                Assert.Empty(db.SysProps.AsQueryable());
            }
            // PostAsync gives an empty string instead of throwing when the server cannot be
            // reached.
            Assert.Equal("", await Util.PostAsync(url + "/api/elmerix/setup/resetadd", "email=a", "application/x-www-form-urlencoded"));
        }
    }
}
