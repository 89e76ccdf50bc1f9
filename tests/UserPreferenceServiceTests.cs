using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Brirelia.BuildingBlocks.UserPreferences.Store.Tests.Store;

namespace Brirelia.BuildingBlocks.UserPreferences.Store.Tests
{
    public class UserPreferenceServiceTests
    {
        [Fact]
        public void AddUserPreferenceStoreRegistersTheStore()
        {
            using var store = new Store();
            using var first = store.Services.CreateScope();
            using var second = store.Services.CreateScope();
            var provider = first.ServiceProvider;

            Assert.IsType<UserPreferenceService>(provider.GetRequiredService<IUserPreferenceService>());
            Assert.IsType<UserPreferenceMigrator>(provider.GetRequiredService<IUserPreferenceMigrator>());
            Assert.Equal("user-1", provider.GetRequiredService<IUserReferenceUser>().Id);
            var schema = provider.GetRequiredService<IDbContextSchema>();
            Assert.Equal("prefs", schema.Name);
            // Two scopes get the same schema instance, and the context resolved in a scope carries
            // that instance too.
            Assert.Same(schema, second.ServiceProvider.GetRequiredService<IDbContextSchema>());
            Assert.Same(schema, provider.GetRequiredService<UserPreferenceContext>().Schema);
        }

        [Fact]
        public async Task AddedEntryIsReadBackByKeyAndUser()
        {
            using var store = new Store().Migrated();
            await store.Run(s => s.AddPreferenceAsync(Entry("theme", "dark")));

            var read = await store.Run(s => s.GetPreference("theme", "user-1"));

            Assert.Equal("dark", read.Data);
            // The store assigns a non-empty Id on add without the test setting one. UpdatedDate
            // stays null until the first update.
            Assert.NotEqual(Guid.Empty, read.Id);
            Assert.Null(read.UpdatedDate);
            // A lookup matches key and user together, so the same key under another user, or
            // another key under the same user, gives null.
            Assert.Null(await store.Run(s => s.GetPreference("theme", "user-2")));
            Assert.Null(await store.Run(s => s.GetPreference("font", "user-1")));
        }

        [Fact]
        public async Task KeyIsUniquePerUser()
        {
            using var store = new Store().Migrated();
            await store.Run(s => s.AddPreferenceAsync(Entry("theme", "dark")));

            // A second "theme" for user-1 is refused with DbUpdateException, yet the same key is
            // accepted for user-2. The stored value for user-1 stays "dark".
            await Assert.ThrowsAsync<DbUpdateException>(() => store.Run(s => s.AddPreferenceAsync(Entry("theme", "light"))));
            await store.Run(s => s.AddPreferenceAsync(Entry("theme", "light", userId: "user-2")));

            Assert.Equal("dark", (await store.Run(s => s.GetPreference("theme", "user-1"))).Data);
        }

        [Fact]
        public async Task SeveralEntriesAreAddedInOneCallWithTheirOwnIds()
        {
            using var store = new Store().Migrated();
            var entries = new[] { Entry("a", "1"), Entry("b", "2"), Entry("c", "3"), Entry("d", "4") };

            await store.Run(s => s.AddPreferenceAsync(entries));

            foreach (var entry in entries)
            {
                var read = await store.Run(s => s.GetPreference(entry.Key, "user-1"));
                // All four entries go in through one batch call. Each object passed in must end up
                // holding the Id the database stored for its key.
                Assert.Equal((entry.Id, entry.Data), (read.Id, read.Data));
            }
        }

        [Fact]
        public async Task DuplicateInsideABatchStoresNoneOfIt()
        {
            using var store = new Store().Migrated();
            var entries = new[] { Entry("a"), Entry("b"), Entry("c"), Entry("a") };

            // The fourth entry repeats key "a". The whole batch fails, and the list below shows
            // that not even a, b and c were kept.
            await Assert.ThrowsAsync<DbUpdateException>(() => store.Run(s => s.AddPreferenceAsync(entries)));

            Assert.Empty(await store.Run(s => s.GetPreferences("user-1")));
        }

        [Fact]
        public async Task ListHoldsOnlyTheUsersEntries()
        {
            using var store = new Store().Migrated();
            await store.Run(s => s.AddPreferenceAsync(new[] { Entry("a"), Entry("b"), Entry("a", userId: "user-2") }));

            // The keys are sorted because the test does not rely on the list's order. User-2's "a"
            // must not appear.
            var keys = (await store.Run(s => s.GetPreferences("user-1"))).Select(e => e.Key).OrderBy(k => k);

            Assert.Equal(new[] { "a", "b" }, keys);
            // An unknown user gives an empty list, not null.
            Assert.Empty(await store.Run(s => s.GetPreferences("user-3")));
        }

        [Fact]
        public async Task UpdateWritesBackAnEntryReadBefore()
        {
            using var store = new Store().Migrated();
            await store.Run(s => s.AddPreferenceAsync(Entry("theme", "dark")));
            var entry = await store.Run(s => s.GetPreference("theme", "user-1"));

            // The entry was read in a scope that has ended, and it is changed and written back
            // through another scope. The update must still persist it, set UpdatedDate and keep
            // CreatedDate as added.
            entry.Data = "light";
            await store.Run(s => s.UpdatePreferenceAsync(entry));

            var read = await store.Run(s => s.GetPreference("theme", "user-1"));
            Assert.Equal("light", read.Data);
            Assert.NotNull(read.UpdatedDate);
            Assert.Equal(entry.CreatedDate, read.CreatedDate);
        }

        [Fact]
        public async Task DeleteRemovesTheEntryAndIgnoresAMissingOne()
        {
            using var store = new Store().Migrated();
            await store.Run(s => s.AddPreferenceAsync(new[] { Entry("theme"), Entry("font") }));

            await store.Run(s => s.DeletePreferenceAsync("theme", "user-1"));
            // Deleting a key that is already gone does not throw, and "font" stays as the only
            // entry.
            await store.Run(s => s.DeletePreferenceAsync("theme", "user-1"));

            Assert.Equal("font", Assert.Single(await store.Run(s => s.GetPreferences("user-1"))).Key);
        }
    }
}
