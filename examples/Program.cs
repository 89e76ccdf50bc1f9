/*
 * The library's example: registers the store over the SQL Server stand-in (stubs/SqlServerStandIn)
 * on a file in a temporary folder, applies the migrations, then runs each job of
 * IUserPreferenceService and prints what it returned. Each block is its own scope, as each request
 * of a web application would be.
 */
using System;
using System.IO;
using System.Linq;
using Brirelia.BuildingBlocks.UserPreferences.Store;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;

// A fresh temporary folder on each run gives the store an empty database file. Nothing below
// deletes the folder.
var database = Path.Combine(Directory.CreateTempSubdirectory("user-preferences-").FullName, "store.db");
// The current user always resolves to "alice". That is why the later blocks can pass the literal
// "alice" as the user id and still find the entries added under the resolved id.
var services = new ServiceCollection()
    .AddUserPreferenceStore(_ => new UserReferenceUser("alice"), _ => new SqlServerStandInConnection(database), new DbContextSchema("prefs"))
    .BuildServiceProvider();

static UserPreferenceEntry Entry(string key, string userId, string data)
    => new UserPreferenceEntry { Key = key, UserId = userId, Data = data, CreatedDate = DateTime.Now };
// GetPreference gives null for a key the user lacks, as the font lookup at the end shows. An entry
// that was never updated prints "never" for its update time.
static string Show(UserPreferenceEntry e)
    => e == null ? "null" : $"{e.Key} = {e.Data} (id {e.Id}, updated {e.UpdatedDate?.ToString("s") ?? "never"})";

using (var scope = services.CreateScope())
{
    // The tables must exist in schema "prefs" before the service touches them. The migrator is
    // handed a connection of its own rather than one from the registered factory.
    scope.ServiceProvider.GetRequiredService<IUserPreferenceMigrator>().ApplyMigration(new SqlServerStandInConnection(database));
    Console.WriteLine($"migrations applied in schema 'prefs' of {database}");
    var store = scope.ServiceProvider.GetRequiredService<IUserPreferenceService>();
    var user = scope.ServiceProvider.GetRequiredService<IUserReferenceUser>().Id;
    await store.AddPreferenceAsync(Entry("theme", user, "dark"));
    Console.WriteLine("added theme");
    // The array overload stores all four entries in a single call.
    await store.AddPreferenceAsync(new[] { Entry("language", user, "pt-BR"), Entry("page-size", user, "50"), Entry("timezone", user, "UTC-3"), Entry("font", user, "mono") });
    Console.WriteLine("added language, page-size, timezone and font in one call");
}

using (var scope = services.CreateScope())
{
    var store = scope.ServiceProvider.GetRequiredService<IUserPreferenceService>();
    var theme = await store.GetPreference("theme", "alice");
    Console.WriteLine("get theme: " + Show(theme));
    Console.WriteLine("list: " + string.Join("; ", (await store.GetPreferences("alice")).Select(Show)));
    // The entry read in this scope is changed in place and passed back. After the update, Show
    // prints an update time where it printed "never" for the first read.
    theme.Data = "light";
    await store.UpdatePreferenceAsync(theme);
    Console.WriteLine("updated theme: " + Show(await store.GetPreference("theme", "alice")));
}

using (var scope = services.CreateScope())
{
    var store = scope.ServiceProvider.GetRequiredService<IUserPreferenceService>();
    // Only "font" is deleted, so the get below prints "null" and the list keeps theme, language,
    // page-size and timezone.
    await store.DeletePreferenceAsync("font", "alice");
    Console.WriteLine("deleted font; get font: " + Show(await store.GetPreference("font", "alice")));
    Console.WriteLine("list: " + string.Join(", ", (await store.GetPreferences("alice")).Select(e => e.Key)));
}
