/*
 * Stores per-user preference entries: delete or fetch one by key and user id, list a user's
 * entries, add one or many, and update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public interface IUserPreferenceService
    {
        Task DeletePreferenceAsync(string key, string userId);

        Task AddPreferenceAsync(UserPreferenceEntry userPreference);

        /// <summary>
        /// Array overload for adding several entries in one call.
        /// </summary>
        Task AddPreferenceAsync(UserPreferenceEntry[] userPreferences);

        Task UpdatePreferenceAsync(UserPreferenceEntry userPreference);

        Task<List<UserPreferenceEntry>> GetPreferences(string userId);

        Task<UserPreferenceEntry> GetPreference(string key, string userId);
    }
}
