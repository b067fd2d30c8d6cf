/*
 * Declares the service for settings kept per entity type and entity id: rows by id, id list or
 * entity type, one typed value by key, and whole IEntitySettings objects loaded, saved or deleted
 * for one entity. Row writes take a clearCache flag. As the tests show, passing false leaves
 * cached reads of that entity type stale until ClearEntitySettingsCacheByEntityTypeAsync runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObneRia.Nop.EntitySettings.Domain;
using ObneRia.Nop.EntitySettings.MarkerInterfaces;
using ObneRia.Nop.Framework.Domain.Enums;

namespace ObneRia.Nop.EntitySettings.Services.EntitySettings
{
    public interface IEntitySettingService
    {
        Task<EntitySetting> GetSettingByIdAsync(int entitySettingId);

        Task<IList<EntitySetting>> GetEntitySettingsAsync(int[] entitySettingIds);

        Task<IList<EntitySetting>> GetEntitySettingsAsync(EntityType entityType);

        /// <summary>
        /// The tests show defaultValue coming back when no row matches the key, entity type and
        /// entity id.
        /// </summary>
        Task<T> GetEntitySettingByKeyAsync<T>(string key, EntityType entityType, int entityId, T defaultValue = default);

        Task<T> LoadEntitySettingsAsync<T>(EntityType entityType, int entityId)
            where T : IEntitySettings, new();

        Task SaveSettingsAsync<T>(T settings, EntityType entityType, int entityId)
            where T : IEntitySettings, new();

        Task DeleteSettingsAsync<T>(EntityType entityType, int entityId)
            where T : IEntitySettings, new();

        Task SetSettingAsync<T>(string key, T value, EntityType entityType, int entityId, bool clearCache = true);

        Task InsertSettingAsync(EntitySetting entitySetting, bool clearCache = true);

        Task UpdateSettingAsync(EntitySetting entitySetting, bool clearCache = true);

        Task DeleteSettingAsync(EntitySetting entitySetting, bool clearCache = true);

        Task ClearEntitySettingsCacheByEntityTypeAsync(EntityType entityType);
    }
}
