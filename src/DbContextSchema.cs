/*
 * Holds a fixed schema name, possibly null, read by context and migrator.
 */
namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public class DbContextSchema : IDbContextSchema
    {
        public DbContextSchema(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
