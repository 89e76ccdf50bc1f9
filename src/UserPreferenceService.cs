/*
 * Provides per-user create, read, update and delete on preference entries through the scoped
 * context, saving after every change. Delete and update set entity state directly because query
 * results are untracked. Reads return detached entries that can be passed back to
 * UpdatePreferenceAsync. Key and user id together identify an entry.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public class UserPreferenceService : IUserPreferenceService
    {
        private readonly UserPreferenceContext _context;

        public UserPreferenceService(UserPreferenceContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Does nothing and raises no error when no entry matches the key and user.
        /// </summary>
        public async Task DeletePreferenceAsync(string key, string userId)
        {
            var preference = await _context
                .UserPreferences
                .FirstOrDefaultAsync(x => x.Key == key && x.UserId == userId)
                .ConfigureAwait(false);
            if (preference != null)
            {
                // Marking the detached entity Deleted attaches it, so the save issues a delete by
                // Id.
                _context.Entry(preference).State = EntityState.Deleted;
                await _context.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Adding a key already stored for the same user violates the unique index and fails on
        /// save.
        /// </summary>
        public async Task AddPreferenceAsync(UserPreferenceEntry userPreference)
        {
            await _context.UserPreferences.AddAsync(userPreference).ConfigureAwait(false);
            await _context.SaveChangesAsync();
        }

        public async Task AddPreferenceAsync(UserPreferenceEntry[] userPreferences)
        {
            // All entries go through one SaveChanges, so a duplicate in the batch stores none of
            // them.
            await _context.UserPreferences.AddRangeAsync(userPreferences).ConfigureAwait(false);
            await _context.SaveChangesAsync();
        }

        public Task UpdatePreferenceAsync(UserPreferenceEntry userPreference)
        {
            // Stamps local time, not UTC.
            userPreference.UpdatedDate = System.DateTime.Now;
            // Modified marks every column, so the whole entry is written back, including
            // CreatedDate and Data. Callers must pass a complete entry, such as one read with
            // GetPreference.
            _context.Entry(userPreference).State = EntityState.Modified;
            return _context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns an empty list when the user has no entries.
        /// </summary>
        public Task<List<UserPreferenceEntry>> GetPreferences(string userId)
        {
            return _context.UserPreferences
                .Where(x => x.UserId == userId).ToListAsync();
        }

        /// <summary>
        /// Returns null when the user has no entry under the key.
        /// </summary>
        public Task<UserPreferenceEntry> GetPreference(string key, string userId)
        {
            return _context.UserPreferences
                .FirstOrDefaultAsync(x => x.Key == key && x.UserId == userId);
        }
    }
}
