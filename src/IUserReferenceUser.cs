/*
 * Exposes a settable string Id for a referenced user.
 */
namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public interface IUserReferenceUser
    {
        string Id { get; set; }
    }
}
