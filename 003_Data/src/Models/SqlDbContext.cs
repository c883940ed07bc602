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

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SysProps>().HasKey(x => new { x.Type, x.Name });
            modelBuilder.Entity<ElmerixFavs>().HasKey(x => new { x.UserId, x.RecordId });
        }
    }
}
