/*
 * Keeps the Common module's schema at version 1 through DbUpdate, and asks the server for its
 * version.
 */
using Data.Models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Data
{
    /// <summary>
    /// The common module's schema, and the server's version.
    /// </summary>
    public class AuditUpdate : DbUpdate
    {
        public AuditUpdate(SqlDbContext db, bool disposeDb = true) : base(db, disposeDb, "Common", 1)
        {
        }

        public async Task<string> GetServerVersionAsync(string url, long userId, string platform)
        {
            // A null platform is sent as empty, and the reply is read as a JSON string.
            var reply = await Util.GetStringAsync($"{url}/api/common/version?userId={userId}&platform={Uri.EscapeDataString(platform ?? "")}");
            return JsonConvert.DeserializeObject<string>(reply);
        }
    }
}
