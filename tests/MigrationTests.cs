using System;
using System.Linq;
using System.Reflection;
using Brirelia.BuildingBlocks.UserPreferences.Store.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Brirelia.BuildingBlocks.UserPreferences.Store.Tests
{
    public class MigrationTests
    {
        [Fact]
        public void DesignTimeFactoryScriptsInitialCreateWithoutSchema()
        {
            // The factory needs no arguments. GenerateScript with no bounds scripts every
            // migration from an empty database.
            var script = new UserPreferenceContextDesignTimeFactory().CreateDbContext(new string[0])
                .GetService<IMigrator>().GenerateScript();

            Assert.Contains("CREATE TABLE [user_preference] (", script);
            Assert.Contains("CREATE UNIQUE NONCLUSTERED INDEX [IX_user_preference_Key_UserId] ON [user_preference] ([Key], [UserId]);", script);
            Assert.DoesNotContain("[prefs]", script);
        }

        [Fact]
        public void ConfiguredSchemaIsStampedOnEveryInitialCreateOperation()
        {
            using var store = new Store();
            using var scope = store.Services.CreateScope();
            var assembly = scope.ServiceProvider.GetRequiredService<UserPreferenceContext>().GetService<IMigrationsAssembly>();
            var migration = assembly.CreateMigration(typeof(InitialCreate).GetTypeInfo(), "Microsoft.EntityFrameworkCore.SqlServer");

            var operations = migration.UpOperations.Concat(migration.DownOperations).ToList();
            // Up and Down together hold exactly three operations, and each must carry "prefs". A
            // dynamic cast is needed because Schema is declared on each operation type, not on
            // MigrationOperation.
            Assert.Equal(3, operations.Count);
            Assert.All(operations, op => Assert.Equal("prefs", ((dynamic)op).Schema));
            // Building the migration without an active provider name is rejected.
            Assert.Throws<ArgumentNullException>(() => assembly.CreateMigration(typeof(InitialCreate).GetTypeInfo(), null));
        }

        [Fact]
        public void ApplyMigrationCreatesTheTablesInTheConfiguredSchemaOnce()
        {
            using var store = new Store().Migrated();
            // Migrating the same database a second time must change nothing. The history table
            // therefore still holds a single row.
            store.Migrated();

            Assert.Equal(1L, store.Scalar("SELECT COUNT(*) FROM [prefs].[_EFMigrationHistory];"));
            Assert.NotEqual(DBNull.Value, store.Scalar("SELECT OBJECT_ID(N'[prefs].[user_preference]');"));
            // With a schema configured, the default schema gets no table.
            Assert.Equal(DBNull.Value, store.Scalar("SELECT OBJECT_ID(N'[user_preference]');"));
        }

        [Fact]
        public void ApplyMigrationWithoutSchemaCreatesTheTablesInTheDefaultSchema()
        {
            // Without a schema, both the preference table and the migration history land in the
            // default schema.
            using var store = new Store(schema: null).Migrated();

            Assert.NotEqual(DBNull.Value, store.Scalar("SELECT OBJECT_ID(N'[user_preference]');"));
            Assert.NotEqual(DBNull.Value, store.Scalar("SELECT OBJECT_ID(N'[_EFMigrationHistory]');"));
        }
    }
}
