/*
 * Tests the plug-in end to end through the same start the host uses. Each test calls StartAsync on
 * a fresh temp SQLite file, which replaces the static EngineContext.Current, so every test begins
 * with an empty table and reaches the service and installer through properties that resolve from
 * it. Because Current is static, these tests depend on xUnit running one class's tests one after
 * another. PageSettings serves as both the per-entity settings class and the global source of
 * defaults, and EventLog records each entity event into a shared list.
 */
using System.Drawing;
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using ObneRia.Nop.EntitySettings;
using ObneRia.Nop.EntitySettings.Domain;
using ObneRia.Nop.EntitySettings.MarkerInterfaces;
using ObneRia.Nop.EntitySettings.Services.EntitySettings;
using ObneRia.Nop.EntitySettings.Services.Install;
using ObneRia.Nop.Framework.Domain.Enums;
using Xunit;

/// <summary>
/// Its initial values are what LoadEntitySettingsAsync leaves in place when a key has no row or
/// holds a value that won't convert. For entity 2, for example, PageSize stays 10 when its stored
/// value is "abc".
/// </summary>
public class PageSettings : IEntitySettings, ISettings
{
    public int PageSize { get; set; } = 10;

    public string Title { get; set; } = "default";

    public Color Accent { get; set; } = Color.Red;
}

/// <summary>
/// Only its Id matters here: the installer writes each product's rows under that Id.
/// </summary>
public class Product : BaseEntity
{
}

/// <summary>
/// It is registered as the open generic IConsumer&lt;&gt;, so the publisher gets one instance per
/// event type, and all of them append to the same singleton list in publishing order.
/// </summary>
public class EventLog<TEvent> : IConsumer<TEvent>
{
    private readonly List<object> _events;

    public EventLog(List<object> events) => _events = events;

    public Task HandleEventAsync(TEvent eventMessage)
    {
        _events.Add(eventMessage);
        return Task.CompletedTask;
    }
}

// Each test starts the plug-in as the host does, on a new SQLite file.
public class EntitySettingsTests
{
    /// <summary>
    /// The property resolves again on each use, so it comes from the provider built by the latest
    /// StartAsync.
    /// </summary>
    private static IEntitySettingService Service => EngineContext.Current.Resolve<IEntitySettingService>();

    private static IEntitySettingsInstallerService Installer => EngineContext.Current.Resolve<IEntitySettingsInstallerService>();

    private static Task<EntitySettingsPlugin> StartAsync(Action<IServiceCollection> hostServices = null)
    {
        // Path.GetTempFileName creates a new empty file, so each call gets its own database.
        // hostServices is applied before the plug-in's registrations.
        return EngineContext.StartAsync<EntitySettingsPlugin>("Data Source=" + Path.GetTempFileName(), new DependancyRegistrar(), hostServices);
    }

    [Fact]
    public async Task Start_InstallCreatesTheTable_AndUninstallDropsIt()
    {
        var plugin = await StartAsync();
        Assert.Empty(await Service.GetEntitySettingsAsync(EntityType.Product));
        Assert.NotNull(Installer);

        // The table existed and was empty because StartAsync installs the plug-in. Once it is
        // dropped, the same query fails inside SQLite.
        await plugin.UninstallAsync();
        await Assert.ThrowsAsync<SqliteException>(() => Service.GetEntitySettingsAsync(EntityType.Product));
    }

    [Fact]
    public async Task SetSetting_InsertsThenUpdatesTheTrimmedLowerCasedKey_AsAnInvariantString()
    {
        await StartAsync();
        // German culture would write 1.5m as "1,5", so the stored "2.5" below proves that values
        // are written in the invariant culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        await Service.SetSettingAsync(" MySettings.Price ", 1.5m, EntityType.Product, 5);
        // After trimming and lower-casing, this key matches the first one, so the call updates the
        // row that the first call inserted, and Assert.Single holds.
        await Service.SetSettingAsync("mysettings.price", 2.5m, EntityType.Product, 5);

        var stored = Assert.Single(await Service.GetEntitySettingsAsync(EntityType.Product));
        Assert.Equal(("mysettings.price", "2.5"), (stored.Key, stored.Value));
        // The read key is trimmed and case-folded too, so "MySettings.Price " finds
        // "mysettings.price".
        Assert.Equal(2.5m, await Service.GetEntitySettingByKeyAsync<decimal>("MySettings.Price ", EntityType.Product, 5));
        // An empty key, an unknown key and another entity id each give back the passed default,
        // -1.
        Assert.Equal(-1m, await Service.GetEntitySettingByKeyAsync("", EntityType.Product, 5, -1m));
        Assert.Equal(-1m, await Service.GetEntitySettingByKeyAsync("MySettings.Other", EntityType.Product, 5, -1m));
        Assert.Equal(-1m, await Service.GetEntitySettingByKeyAsync("MySettings.Price", EntityType.Product, 6, -1m));
    }

    [Fact]
    public async Task LookUps_KeepThePassedOrder_AndGiveOnlyTheAskedEntityTypeOrderedByKey()
    {
        await StartAsync();
        // The keys are inserted in the order b then a, so the a, b result shows the list is sorted
        // by key rather than by id.
        await Service.SetSettingAsync("b", 1, EntityType.Product, 1);
        await Service.SetSettingAsync("a", 2, EntityType.Product, 1);
        await Service.SetSettingAsync("c", 3, EntityType.Category, 1);

        var products = await Service.GetEntitySettingsAsync(EntityType.Product);
        Assert.Equal(new[] { "a", "b" }, products.Select(s => s.Key));
        Assert.Equal("b", (await Service.GetSettingByIdAsync(products[1].Id)).Key);
        Assert.Null(await Service.GetSettingByIdAsync(0));
        // Rows come back in the order of the passed ids, b then a. Id 999 has no row and is left
        // out rather than giving null.
        var byIds = await Service.GetEntitySettingsAsync(new[] { products[1].Id, 999, products[0].Id });
        Assert.Equal(new[] { "b", "a" }, byIds.Select(s => s.Key));
        Assert.Empty(await Service.GetEntitySettingsAsync((int[])null));
    }

    [Fact]
    public async Task SettingsObject_IsSavedLoadedAndDeletedForOneEntity_AndUnparsableValuesKeepTheDefault()
    {
        await StartAsync();
        // Entity 2's rows are written by key alone. "abc" won't convert to int, so loading keeps
        // PageSize at 10 while Title becomes "y".
        await Service.SetSettingAsync("PageSettings.PageSize", "abc", EntityType.Product, 2);
        await Service.SetSettingAsync("PageSettings.Title", "y", EntityType.Product, 2);
        await Service.SaveSettingsAsync(new PageSettings { PageSize = 20, Title = "x" }, EntityType.Product, 1);
        // This key lies outside the PageSettings prefix, so DeleteSettingsAsync must leave it in
        // place.
        await Service.SetSettingAsync("Other.Key", 1, EntityType.Product, 1);

        var loaded = await Service.LoadEntitySettingsAsync<PageSettings>(EntityType.Product, 1);
        Assert.Equal((20, "x"), (loaded.PageSize, loaded.Title));
        loaded = await Service.LoadEntitySettingsAsync<PageSettings>(EntityType.Product, 2);
        Assert.Equal((10, "y"), (loaded.PageSize, loaded.Title));

        // Only entity 1's PageSettings rows go: Title falls back to "default", while other.key and
        // entity 2's rows remain, still sorted by key.
        await Service.DeleteSettingsAsync<PageSettings>(EntityType.Product, 1);
        Assert.Equal("default", (await Service.LoadEntitySettingsAsync<PageSettings>(EntityType.Product, 1)).Title);
        var left = (await Service.GetEntitySettingsAsync(EntityType.Product)).Select(s => $"{s.EntityId} {s.Key}");
        Assert.Equal(new[] { "1 other.key", "2 pagesettings.pagesize", "2 pagesettings.title" }, left);
    }

    [Fact]
    public async Task RowWrites_ReachTheHostsConsumers_AndAreReadOnceTheCacheIsCleared()
    {
        var events = new List<object>();
        // Open generic registration lets the provider build
        // EventLog<EntityInsertedEvent<EntitySetting>> and the other closed types on demand.
        await StartAsync(services => services.AddSingleton(events).AddTransient(typeof(IConsumer<>), typeof(EventLog<>)));
        Assert.Null(await Service.GetEntitySettingByKeyAsync<string>("k", EntityType.Product, 1));

        var setting = new EntitySetting { EntityType = EntityType.Product, EntityId = 1, Key = "k", Value = "v" };
        await Service.InsertSettingAsync(setting, false);
        // With clearCache false, the null result cached by the read above stays in place, so the
        // new row only shows up after the explicit clear below.
        Assert.Null(await Service.GetEntitySettingByKeyAsync<string>("k", EntityType.Product, 1));
        await Service.ClearEntitySettingsCacheByEntityTypeAsync(EntityType.Product);
        Assert.Equal("v", await Service.GetEntitySettingByKeyAsync<string>("k", EntityType.Product, 1));

        setting.Value = "w";
        // clearCache defaults to true here, so the next read sees "w" without a manual clear.
        await Service.UpdateSettingAsync(setting);
        Assert.Equal("w", await Service.GetEntitySettingByKeyAsync<string>("k", EntityType.Product, 1));
        await Service.DeleteSettingAsync(setting);
        Assert.Null(await Service.GetEntitySettingByKeyAsync<string>("k", EntityType.Product, 1));

        // Each row write publishes exactly one event, in call order, including the insert that
        // skipped clearing the cache.
        var expected = new[] { typeof(EntityInsertedEvent<EntitySetting>), typeof(EntityUpdatedEvent<EntitySetting>), typeof(EntityDeletedEvent<EntitySetting>) };
        Assert.Equal(expected, events.Select(e => e.GetType()));
    }

    [Fact]
    public async Task InstallDefaultSettings_AddsTheGlobalValuesThatAreMissing_AndKeepsExistingOnes()
    {
        // This global object is the source of defaults: PageSize 20, a null Title and Accent Blue.
        await StartAsync(services => services.AddSingleton(new PageSettings { PageSize = 20, Title = null, Accent = Color.Blue }));
        // Entity 1 already has PageSize 7, which the installer has to keep.
        await Service.SetSettingAsync("PageSettings.PageSize", 7, EntityType.Product, 1);

        await Installer.InstallDefaultSettingsForEntitiesAsync<PageSettings, Product>(new[] { new Product { Id = 1 }, new Product { Id = 2 } }, EntityType.Product);

        // Three properties for each of two products make six rows. Entity 1's existing PageSize
        // row counts as one of them instead of adding a seventh.
        Assert.Equal(6, (await Service.GetEntitySettingsAsync(EntityType.Product)).Count);
        Assert.Equal(7, await Service.GetEntitySettingByKeyAsync<int>("PageSettings.PageSize", EntityType.Product, 1));
        Assert.Equal(20, await Service.GetEntitySettingByKeyAsync<int>("PageSettings.PageSize", EntityType.Product, 2));
        // The null Title is stored so that it reads back as an empty string, not null.
        Assert.Equal("", await Service.GetEntitySettingByKeyAsync<string>("PageSettings.Title", EntityType.Product, 2));
        // Accent goes through Color's type converter both ways, and it comes back as Blue.
        Assert.Equal(Color.Blue, (await Service.LoadEntitySettingsAsync<PageSettings>(EntityType.Product, 2)).Accent);
    }

    [Fact]
    public async Task InstallAndUnInstallForEntity_RemoveEverySettingOfThatTypeOnly()
    {
        await StartAsync();
        await Service.SetSettingAsync("a", 1, EntityType.Product, 1);
        await Service.SetSettingAsync("b", 2, EntityType.Product, 2);
        await Service.SetSettingAsync("a", 3, EntityType.Category, 1);

        // Both product rows are removed. A read of a removed key then gives int's default, 0,
        // while Category's "a" keeps its value of 3.
        await Installer.UnInstallEntitySettingsForEntityAsync(EntityType.Product);
        Assert.Empty(await Service.GetEntitySettingsAsync(EntityType.Product));
        Assert.Equal(0, await Service.GetEntitySettingByKeyAsync<int>("a", EntityType.Product, 1));
        Assert.Equal(3, await Service.GetEntitySettingByKeyAsync<int>("a", EntityType.Category, 1));

        await Service.SetSettingAsync("a", 1, EntityType.Product, 1);
        // Installing for an entity type also empties that type's rows, so the product row added
        // just before is gone.
        await Installer.InstallEntitySettingsForEntityAsync(EntityType.Product);
        Assert.Empty(await Service.GetEntitySettingsAsync(EntityType.Product));
    }

    [Fact]
    public async Task NullKeySettingsOrEntity_Throws()
    {
        await StartAsync();
        // Each null key, settings object or entity is refused with ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => Service.SetSettingAsync(null, 1, EntityType.Product, 1));
        await Assert.ThrowsAsync<ArgumentNullException>(() => Service.SaveSettingsAsync<PageSettings>(null, EntityType.Product, 1));
        await Assert.ThrowsAsync<ArgumentNullException>(() => Service.InsertSettingAsync(null));
        await Assert.ThrowsAsync<ArgumentNullException>(() => Service.UpdateSettingAsync(null));
        await Assert.ThrowsAsync<ArgumentNullException>(() => Service.DeleteSettingAsync(null));
    }
}
