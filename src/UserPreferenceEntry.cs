/*
 * One keyed piece of data per user; UpdatedDate stays null until UpdatePreferenceAsync sets it.
 */
using System;
namespace Brirelia.BuildingBlocks.UserPreferences.Store
{
    public class UserPreferenceEntry
    {
        public Guid Id { get; set; }
        public string Key { get; set; }
        public string UserId { get; set; }
        public string Data { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
