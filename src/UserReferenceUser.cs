/*
 * Carries the current user's id, built per scope by the registered factory.
 */
namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public class UserReferenceUser : IUserReferenceUser
    {
        public UserReferenceUser(string id)
        {
            Id = id;
        }
        public string Id { get; set; }
    }
}
