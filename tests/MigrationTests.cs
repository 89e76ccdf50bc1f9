using System;
using System.Linq;
using System.Reflection;
using Brirelia.BuildingBlocks.UserPreferences.Store;
using Brirelia.BuildingBlocks.UserPreferences.Store.Migrations;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Brirelia.BuildingBlocks.UserPreferences.Store.Tests
{
    public class MigrationTests
    {
        [Fact]
        public void DesignTimeFactoryScriptsInitialCreateWithoutSchema()
        {
            var script = new UserPreferenceContextDesignTimeFactory().CreateDbContext(new string[0])
                .GetService<IMigrator>().GenerateScript();

            Assert.Contains("CREATE TABLE [user_preference] (", script);
            Assert.Contains("CREATE UNIQUE NONCLUSTERED INDEX [IX_user_preference_Key_UserId] ON [user_preference] ([Key], [UserId]);", script);
            Assert.DoesNotContain("[prefs]", script);
        }

        [Fact]
        public void ConfiguredSchemaIsStampedOnEveryInitialCreateOperation()
        {
            var assembly = MigrationsAssembly();
            var migration = assembly.CreateMigration(typeof(InitialCreate).GetTypeInfo(), "Microsoft.EntityFrameworkCore.SqlServer");

            var operations = migration.UpOperations.Concat(migration.DownOperations).ToList();
            Assert.Equal(3, operations.Count);
            Assert.All(operations, op => Assert.Equal("prefs", ((dynamic)op).Schema));
            Assert.Throws<ArgumentNullException>(() => assembly.CreateMigration(typeof(InitialCreate).GetTypeInfo(), null));
        }

        private static IMigrationsAssembly MigrationsAssembly()
        {
            var services = new ServiceCollection()
                .AddUserPreferenceStore(_ => new UserReferenceUser("user-1"), _ => new SqlConnection(), new DbContextSchema("prefs"))
                .BuildServiceProvider();
            return services.CreateScope().ServiceProvider.GetRequiredService<UserPreferenceContext>()
                .GetService<IMigrationsAssembly>();
        }
    }
}
