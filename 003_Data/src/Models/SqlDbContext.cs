/*
 * Entity Framework Core context for the offline database. It has one set per table and composite
 * keys for settings and favourites, and SysPropsRow finds or creates a setting row.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace Data.Models
{
    public class SqlDbContext : DbContext
    {
        public SqlDbContext(DbContextOptions<SqlDbContext> options) : base(options)
        {
        }

        public DbSet<SysProps> SysProps { get; set; }
        public DbSet<AuthUsers> AuthUsers { get; set; }
        public DbSet<MstNotifications> MstNotifications { get; set; }
        public DbSet<ElmerixDatas> ElmerixDatas { get; set; }
        public DbSet<ElmerixPictures> ElmerixPictures { get; set; }
        public DbSet<ElmerixFavs> ElmerixFavs { get; set; }

        /// <summary>
        /// The setting of this type and name, added (with RecordId 1, as seafarer.Setting adds
        /// them) when there is none yet.
        /// </summary>
        internal SysProps SysPropsRow(string type, string name)
        {
            // Find also sees tracked rows that are not saved yet, so calling SysPropsRow twice
            // before SaveChanges returns the same row.
            var row = SysProps.Find(type, name);
            if (row == null)
            {
                // The new row is only tracked, so the caller must call SaveChanges to store it.
                row = new SysProps { RecordId = 1L, Version = DateTime.UtcNow, Type = type, Name = name };
                SysProps.Add(row);
            }
            return row;
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Find(type, name) passes its values in this key order. A favourite is unique per user
            // and item.
            modelBuilder.Entity<SysProps>().HasKey(x => new { x.Type, x.Name });
            modelBuilder.Entity<ElmerixFavs>().HasKey(x => new { x.UserId, x.RecordId });
        }
    }
}
