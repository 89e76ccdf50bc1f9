/*
 * Supplies the schema name that migration operations are rewritten to use.
 */
namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public interface IDbContextSchema
    {
        string Name { get; }
    }
}
