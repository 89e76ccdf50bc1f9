using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;

namespace Brirelia.BuildingBlocks.UserPreferences.Store.Tests
{
    /// <summary>
    /// The store registered as a caller registers it, over the SQL Server stand-in on a database
    /// file of its own. EF keeps the first model it builds for the context, so every context that
    /// a test resolves carries the schema "prefs"; a store without one only runs the migrator,
    /// which does not build that model.
    /// </summary>
    internal sealed class Store : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("user-preference-tests-").FullName;

        public Store(string schema = "prefs")
        {
            Services = new ServiceCollection()
                .AddUserPreferenceStore(_ => new UserReferenceUser("user-1"), _ => Connection(), schema == null ? null : new DbContextSchema(schema))
                .BuildServiceProvider();
        }

        public ServiceProvider Services { get; }

        public SqlServerStandInConnection Connection() => new SqlServerStandInConnection(Path.Combine(_folder, "store.db"));

        public Store Migrated()
        {
            using var scope = Services.CreateScope();
            scope.ServiceProvider.GetRequiredService<IUserPreferenceMigrator>().ApplyMigration(Connection());
            return this;
        }

        /// <summary>Runs a job in a scope of its own, as one request of a web application.</summary>
        public async Task<T> Run<T>(Func<IUserPreferenceService, Task<T>> job)
        {
            using var scope = Services.CreateScope();
            return await job(scope.ServiceProvider.GetRequiredService<IUserPreferenceService>());
        }

        public Task Run(Func<IUserPreferenceService, Task> job) => Run(async store => { await job(store); return 0; });

        public object Scalar(string sql)
        {
            using var connection = Connection();
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        public static UserPreferenceEntry Entry(string key, string data = "data", string userId = "user-1")
            => new UserPreferenceEntry { Key = key, UserId = userId, Data = data, CreatedDate = new DateTime(2026, 12, 1) };

        public void Dispose()
        {
            Services.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
