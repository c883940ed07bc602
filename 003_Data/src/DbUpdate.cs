using Data.Models;
using System;
using System.Linq;

namespace Data
{
    /// <summary>
    /// Brings the schema of one module up to its current version, kept in the SysProps row of
    /// Type "DbVersion" and Name = the module. Dispose also disposes the context when disposeDb.
    /// </summary>
    public abstract class DbUpdate : IDisposable
    {
        private const string DbVersion = "DbVersion";

        protected readonly SqlDbContext db;
        private readonly bool disposeDb;
        private readonly string module;
        private readonly long version;

        protected DbUpdate(SqlDbContext db, bool disposeDb, string module, long version)
        {
            this.db = db;
            this.disposeDb = disposeDb;
            this.module = module;
            this.version = version;
        }

        public void Dispose()
        {
            if (disposeDb)
                db.Dispose();
        }

        public long GetDbVersion()
        {
            return db.SysProps.Where(x => x.Type == DbVersion && x.Name == module).Select(x => x.Nvalue).FirstOrDefault() ?? 0;
        }

        public void UpdateDb()
        {
            // Version 1 is the schema that EnsureCreated makes; later versions add their steps here.
            if (GetDbVersion() >= version)
                return;

            var row = db.SysPropsRow(DbVersion, module);
            row.LastEdit = DateTime.UtcNow;
            row.Nvalue = version;
            db.SaveChanges();
        }
    }
}
