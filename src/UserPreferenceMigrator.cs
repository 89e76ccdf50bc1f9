/*
 * Brings the preference table up to date on a connection the caller supplies, apart from the
 * DI-built context. It rebuilds the registration's SQL Server options from the injected schema. It
 * then passes that schema into a fresh context, so the model and history table agree before
 * pending migrations are applied.
 */
using System;
using System.Data.Common;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Brirelia.BuildingBlocks.UserPreferences.Store.Helpers;

namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public class UserPreferenceMigrator : IUserPreferenceMigrator
    {
        private readonly IDbContextSchema _schema;

        public UserPreferenceMigrator(IDbContextSchema schema)
        {
            _schema = schema;
        }

        public void ApplyMigration(DbConnection dbConnection)
        {
            var optionsBuilder = new DbContextOptionsBuilder<UserPreferenceContext>();
            optionsBuilder.UseSqlServer(dbConnection,
                options =>
                {
                    options.MigrationsHistoryTable("_EFMigrationHistory", _schema.Name);
                    options.MigrationsAssembly(typeof(UserPreferenceContext).GetTypeInfo().Assembly.GetName().Name);
                    options.EnableRetryOnFailure(3, TimeSpan.FromSeconds(5), null);
                })
            .ReplaceService<IMigrationsAssembly, DbSchemaAwareMigrationAssembly>();
            // The schema is passed explicitly because this context is built by hand, not resolved
            // from DI.
            using var context = new UserPreferenceContext(optionsBuilder.Options, new DbContextSchema(_schema.Name));
            // Applies only migrations not yet recorded in the history table named above.
            context.Database.Migrate();
        }
    }
}
