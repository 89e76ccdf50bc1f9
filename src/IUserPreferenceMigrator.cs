/*
 * Applies preference database migrations over a connection the caller supplies.
 */
using System.Data.Common;

namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public interface IUserPreferenceMigrator
    {
        void ApplyMigration(DbConnection dbConnection);
    }
}
