using Data.Models;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Tests
{
    /// <summary>
    /// A fresh database in memory, made as the app makes its own (EnsureCreated).
    /// </summary>
    static class TestDb
    {
        public static SqlDbContext New()
        {
            var conn = new SqliteConnection("Filename=:memory:");
            conn.Open();
            var db = new SqlDbContext(new DbContextOptionsBuilder<SqlDbContext>().UseSqlite(conn).Options);
            db.Database.EnsureCreated();
            return db;
        }
    }
}
