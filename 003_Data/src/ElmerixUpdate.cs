using Data.Models;

namespace Data
{
    /// <summary>
    /// The document library's schema.
    /// </summary>
    public class ElmerixUpdate : DbUpdate
    {
        public ElmerixUpdate(SqlDbContext db, bool disposeDb) : base(db, disposeDb, "Elmerix", 1)
        {
        }
    }
}
