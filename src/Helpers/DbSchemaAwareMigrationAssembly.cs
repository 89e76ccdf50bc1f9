/*
 * Redirects every schema-bearing migration operation to the schema configured on the running
 * UserPreferenceContext. EF Core asks this migrations assembly to build each migration. For a
 * migration from this assembly run by that context, CreateMigration creates the instance itself,
 * sets its provider, and passes both the Up and Down operation lists through SetupSchema.
 * SetupSchema stamps the schema name onto each operation in place. Any other migration or context
 * goes through the base class unchanged.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Brirelia.BuildingBlocks.UserPreferences.Store.Helpers
{
    public class DbSchemaAwareMigrationAssembly : MigrationsAssembly
    {
        /// <summary>
        /// Captured once at construction and checked by type on each migration, so the schema is
        /// read from the context that is running the migrations.
        /// </summary>
        private readonly DbContext _context;
        public DbSchemaAwareMigrationAssembly(
            ICurrentDbContext currentContext,
            IDbContextOptions options,
            IMigrationsIdGenerator idGenerator,
            IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
            : base(currentContext, options, idGenerator, logger)
        {
            _context = currentContext.Context;
        }

        public override Migration CreateMigration(TypeInfo migrationClass, string activeProvider)
        {
            // A null provider is rejected before either path runs, including the fallback to the
            // base class.
            if (activeProvider == null)
            {
                throw new ArgumentNullException("activeProvider");
            }

            // Assemblies are compared by simple name only; a migration type from a differently
            // named assembly skips the schema rewrite entirely.
            if (Assembly.GetName().Name == migrationClass.Assembly.GetName().Name)
            {
                // Any other context type gets the base class's migration, with schemas left
                // exactly as the migration declared them.
                if (_context is UserPreferenceContext userPreferenceContext)
                {
                    var migration = (Migration)Activator.CreateInstance(migrationClass.AsType());
                    // Set before the operation lists are first read, because the builders behind
                    // Up and Down receive the active provider.
                    migration.ActiveProvider = activeProvider;
                    SetupSchema(migration.UpOperations, userPreferenceContext.Schema);
                    // Down is rewritten too, so rolling back targets the same schema that Up
                    // created objects in.
                    SetupSchema(migration.DownOperations, userPreferenceContext.Schema);

                    return migration;
                }
            }

            return base.CreateMigration(migrationClass, activeProvider);
        }

        /// <summary>
        /// Each operation is changed in place, and the result is the same for every listed type.
        /// For example, with Name "prefs" a CreateTableOperation gets Schema "prefs". With a null
        /// schema every Schema becomes null, which overrides any schema the migration named itself.
        /// Operation types not listed here, such as raw SQL, pass through untouched.
        /// </summary>
        private static void SetupSchema(IReadOnlyList<MigrationOperation> operations, IDbContextSchema schema)
        {
            foreach (var op in operations)
            {
                switch (op)
                {
                    case AddColumnOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case AddForeignKeyOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case AddPrimaryKeyOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case AddUniqueConstraintOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case AlterColumnOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case AlterSequenceOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case AlterTableOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case CreateIndexOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case CreateSequenceOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case CreateTableOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case DeleteDataOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case DropColumnOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case DropForeignKeyOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case DropIndexOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case DropPrimaryKeyOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case DropSequenceOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case DropTableOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case DropUniqueConstraintOperation o:
                        o.Schema = schema?.Name;
                        break;
                    // This operation holds its target schema in Name rather than Schema, so the
                    // schema is ensured under the configured name.
                    case EnsureSchemaOperation o:
                        o.Name = schema?.Name;
                        break;
                    case InsertDataOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case RenameColumnOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case RenameIndexOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case RenameSequenceOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case RenameTableOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case RestartSequenceOperation o:
                        o.Schema = schema?.Name;
                        break;
                    case UpdateDataOperation o:
                        o.Schema = schema?.Name;
                        break;
                }
            }
        }
    }
}
