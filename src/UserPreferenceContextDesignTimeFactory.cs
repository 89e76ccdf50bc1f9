/*
 * Lets EF design-time tools create the context to scaffold migrations. It uses a fixed local
 * connection and no schema, so the scaffolded model carries no default schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Migrations;
using Brirelia.BuildingBlocks.UserPreferences.Store.Helpers;

namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public class UserPreferenceContextDesignTimeFactory : IDesignTimeDbContextFactory<UserPreferenceContext>
    {
        public UserPreferenceContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<UserPreferenceContext>();
            // Uses the same IMigrationsAssembly replacement as the runtime registration and the
            // migrator.
            optionsBuilder.UseSqlServer("Server=localhost;Database=UserPreference;Trusted_Connection=True;")
                .ReplaceService<IMigrationsAssembly, DbSchemaAwareMigrationAssembly>();
            return new UserPreferenceContext(optionsBuilder.Options);
        }
    }
}
