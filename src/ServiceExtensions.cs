/*
 * Registers the preference store in a dependency-injection container with one call. The schema is
 * registered once as a singleton and flows into the context's model and into the migrations
 * history table, so both share one schema. The service and migrator are scoped. Each scope builds
 * its own context on a connection from the caller's factory, with SQL Server retries and the
 * schema-aware migrations assembly swapped in.
 */
using System;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;
using Brirelia.BuildingBlocks.UserPreferences.Store.Helpers;
using System.Reflection;

namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public static class ServiceExtensions
    {
        /// <summary>
        /// Null means no schema is forced: the context then skips HasDefaultSchema and the history
        /// table gets no explicit schema.
        /// </summary>
        public static readonly string _defaultSchema = null;

        public static IServiceCollection AddUserPreferenceStore(this IServiceCollection services, Func<IServiceProvider, UserReferenceUser> userFactory, Func<IServiceProvider, IDbConnection> connectionFactory, IDbContextSchema sqlServerSchema = null)
        {
            // Computed once at registration, so every scope shares it; for example, new
            // DbContextSchema("prefs") yields "prefs", and no argument yields null.
            var schema = sqlServerSchema?.Name ?? _defaultSchema;
            //foi colocado esse metodo antes dos outros para nao gerar problema com o services.AddScoped<IUserReferenceUser>
            services.AddSingleton<IDbContextSchema>(x =>
            {
                return sqlServerSchema != null ? sqlServerSchema : new DbContextSchema(_defaultSchema);
            });
            services.AddScoped<IUserPreferenceMigrator, UserPreferenceMigrator>();
            services.AddScoped<IUserPreferenceService, UserPreferenceService>();
            services.AddScoped<IUserReferenceUser, UserReferenceUser>(userFactory);
            services.AddDbContext<UserPreferenceContext>((serviceProvider, options) =>
            {
                options.UseSqlServer(connectionFactory(serviceProvider) as System.Data.Common.DbConnection,
                    sqlOptions =>
                    {
                        sqlOptions.MigrationsHistoryTable("_EFMigrationHistory", schema);
                        sqlOptions.MigrationsAssembly(typeof(UserPreferenceContext).GetTypeInfo().Assembly.GetName().Name);
                        // Retries a failed operation up to 3 times, waiting at most 5 seconds
                        // between tries, with no extra SQL error numbers treated as transient.
                        sqlOptions.EnableRetryOnFailure(3, TimeSpan.FromSeconds(5), null);
                    })
                .ReplaceService<IMigrationsAssembly, DbSchemaAwareMigrationAssembly>();
            }, ServiceLifetime.Scoped);
            return services;
        }
    }
}
