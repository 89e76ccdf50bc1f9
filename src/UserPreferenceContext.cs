/*
 * Maps preference entries to one SQL Server table, optionally placed in a schema supplied through
 * DI. The schema must be present when the model is built, because OnModelCreating reads it there.
 * Queries run untracked, so callers must set entity state themselves to update or delete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public class UserPreferenceContext : DbContext
    {
        public IDbContextSchema Schema { get; }
        public DbSet<UserPreferenceEntry> UserPreferences { get; set; }
        public UserPreferenceContext(DbContextOptions<UserPreferenceContext> options, IDbContextSchema schema = default)
            : base(options)
        {
            Schema = schema;
            // Query results are detached, which is why the service sets Entry state explicitly
            // before every save.
            ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // A null or empty name leaves tables in the connection's default schema.
            if (Schema != null && !string.IsNullOrEmpty(Schema.Name)) builder.HasDefaultSchema(Schema.Name);

            builder.Entity<UserPreferenceEntry>(ConfigureUserPreferenceEntry);
        }

        private void ConfigureUserPreferenceEntry(EntityTypeBuilder<UserPreferenceEntry> builder)
        {
            builder.ToTable("user_preference");
            builder.HasKey(x => x.Id);
            builder.Property(x => x.Id).HasDefaultValueSql("newsequentialid()").IsRequired();
            builder.Property(x => x.Key).HasMaxLength(255).IsRequired();
            builder.Property(x => x.UserId).HasMaxLength(255).IsRequired();
            builder.Property(x => x.Data).IsRequired();
            builder.Property(x => x.CreatedDate).IsRequired();
            builder.Property(x => x.UpdatedDate).IsRequired(false);
            // Each user has at most one entry per key, so saving a duplicate pair fails. The index
            // is non-clustered because SQL Server allows one clustered index, which the primary
            // key takes by default.
            builder.HasIndex(x => new { x.Key, x.UserId }).IsUnique().IsClustered(false);
        }
    }
}
