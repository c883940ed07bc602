using Data.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Data
{
    /// <summary>
    /// Downloads tables from a module of the server and upserts their rows by key. The time of each
    /// table's last download is kept in the SysProps row of Type "LastSync" and Name = the table.
    /// </summary>
    public abstract class DataSync : IDisposable
    {
        private const string LastSync = "LastSync";

        protected readonly SqlDbContext db;
        private readonly string url;

        protected DataSync(SqlDbContext db, string serverUrl, string module)
        {
            this.db = db;
            url = $"{serverUrl}/api/{module}/setup/syncdown";
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Downloads the rows of table ("Name" or "Name.record" with id) changed since its last
        /// download, or every row when all. beforeSave sees the rows before they are upserted.
        /// Throws when the server can't be reached.
        /// </summary>
        protected async Task<List<SyncResponse>> DownloadAsync(string table, bool all, long? id = null, Action<List<object>> beforeSave = null)
        {
            var started = DateTime.UtcNow;
            var since = all ? null : db.SysProps.Find(LastSync, table)?.LastEdit;
            var request = new SyncDownloadRequest { table = table, since = since, id = id };

            var reply = await Util.SendAsync(url, JsonConvert.SerializeObject(request), "application/json");
            var items = JsonConvert.DeserializeObject<List<SyncResponse>>(reply) ?? new List<SyncResponse>();

            var entity = db.Model.GetEntityTypes().First(x => x.ClrType.Name == table.Split('.')[0]);
            var key = entity.FindPrimaryKey().Properties;
            var rows = items.Select(x => JsonConvert.DeserializeObject(x.data, entity.ClrType)).ToList();
            beforeSave?.Invoke(rows);

            foreach (var row in rows)
            {
                var existing = db.Find(entity.ClrType, key.Select(x => x.PropertyInfo.GetValue(row)).ToArray());
                if (existing == null)
                    db.Add(row);
                else
                    db.Entry(existing).CurrentValues.SetValues(row);
            }

            db.SysPropsRow(LastSync, table).LastEdit = started;
            db.SaveChanges();
            return items;
        }
    }

    public class CommonSync : DataSync
    {
        public CommonSync(SqlDbContext db, string url) : base(db, url, "common")
        {
        }

        /// <summary>
        /// The signed-in account's own row, for an account of this server (id > 0).
        /// </summary>
        public async Task<List<SyncResponse>> SyncUserAsync()
        {
            var user = OfflineAuth.GetLastOfflineSignIn(db);
            if (user == null || user.RecordId <= 0)
                return new List<SyncResponse>();
            return await DownloadAsync("AuthUsers.record", true, user.RecordId);
        }

        /// <summary>
        /// The server's settings; reset first removes the local rows of the types received.
        /// </summary>
        public Task<List<SyncResponse>> DownloadSettingAsync(bool reset, bool all)
        {
            return DownloadAsync("SysProps", all, null, !reset ? (Action<List<object>>)null : rows =>
            {
                var types = rows.Cast<SysProps>().Select(x => x.Type).Distinct().ToList();
                db.SysProps.RemoveRange(db.SysProps.Where(x => types.Contains(x.Type)));
                db.SaveChanges();
            });
        }

        public Task<List<SyncResponse>> RequestTableAsync(string table, bool all)
        {
            return DownloadAsync(table, all);
        }
    }

    public class ElmerixSync : DataSync
    {
        public ElmerixSync(SqlDbContext db, string url) : base(db, url, "Elmerix")
        {
        }

        /// <summary>
        /// The library's items and pictures (without their bytes) and the signed-in account's
        /// favourites, which replace the ones kept.
        /// </summary>
        public async Task<List<SyncResponse>> DownloadDataAsync()
        {
            var ret = new List<SyncResponse>();
            ret.AddRange(await DownloadAsync("ElmerixDatas", false));
            ret.AddRange(await DownloadAsync("ElmerixPictures", false));

            var user = OfflineAuth.GetLastOfflineSignIn(db);
            if (user != null)
            {
                ret.AddRange(await DownloadAsync("ElmerixFavs", true, user.RecordId, rows =>
                {
                    db.ElmerixFavs.RemoveRange(db.ElmerixFavs.Where(x => x.UserId == user.RecordId));
                    db.SaveChanges();
                }));
            }
            return ret;
        }
    }
}
