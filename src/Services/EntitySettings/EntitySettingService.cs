/*
 * Stores setting rows per entity, keyed by entity type, entity id and a lowercased key, and reads
 * them through a cached dictionary that is built once for each entity type. Lookups and typed
 * loads read that dictionary, while SetSettingAsync writes to the repository through the insert,
 * update and delete methods. Those methods publish entity events and, unless told otherwise, drop
 * the cached dictionary for the affected entity type. A typed settings class maps each eligible
 * property to the key "TypeName.PropertyName" and converts values with TypeDescriptor invariant
 * strings. Bulk save and delete pass clearCache false for each row, then clear the cache once at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Data;
using ObneRia.Nop.EntitySettings.CacheObjects;
using ObneRia.Nop.EntitySettings.Domain;
using ObneRia.Nop.EntitySettings.MarkerInterfaces;
using ObneRia.Nop.Framework.Domain.Enums;

namespace ObneRia.Nop.EntitySettings.Services.EntitySettings
{
    public sealed class EntitySettingService : IEntitySettingService
    {
        /// <summary>
        /// Holds one dictionary per entity type, under a key built from
        /// Constants.EntitySettingsCachePluginKey and the entity type; every writer must clear that
        /// same key.
        /// </summary>
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IEventPublisher _eventPublisher;
        private readonly IRepository<Domain.EntitySetting> _entitySettingRepository;

        public EntitySettingService(
            IStaticCacheManager staticCacheManager,
            IEventPublisher eventPublisher,
            IRepository<Domain.EntitySetting> entitySettingRepository)
        {
            this._staticCacheManager = staticCacheManager;
            this._eventPublisher = eventPublisher;
            this._entitySettingRepository = entitySettingRepository;
        }

        public async Task<Domain.EntitySetting> GetSettingByIdAsync(int entitySettingId)
        {
            // An id of 0 returns null without querying the repository.
            if (entitySettingId == 0)
            {
                return null;
            }

            return await this._entitySettingRepository.GetByIdAsync(entitySettingId);
        }

        public async Task<IList<Domain.EntitySetting>> GetEntitySettingsAsync(int[] entitySettingIds)
        {
            // Null or empty input returns an empty list without querying.
            if (entitySettingIds == null || entitySettingIds.Length == 0)
            {
                return new List<Domain.EntitySetting> { };
            }

            var entitySettings = await this._entitySettingRepository.Table
                .Where(c => entitySettingIds.Contains(c.Id))
                .ToListAsync();

            // Sort by passed identifiers.
            var sortedEntitySettings = new List<Domain.EntitySetting>();

            // Rebuilds the result in the order the ids were passed. Ids with no row are dropped,
            // and a repeated id adds the same row again; for example, ids [5, 3, 9, 5] with no row
            // 9 give [row5, row3, row5].
            foreach (var id in entitySettingIds)
            {
                var entitySetting = entitySettings.Find(x => x.Id == id);

                if (entitySetting != null)
                {
                    sortedEntitySettings.Add(entitySetting);
                }
            }

            return sortedEntitySettings;
        }

        public async Task<IList<Domain.EntitySetting>> GetEntitySettingsAsync(EntityType entityType)
        {
            // Reads the repository directly, bypassing the cache, so this always reflects the
            // current table.
            return await this._entitySettingRepository.Table
                .Where(setting => setting.EntityType == entityType)
                .OrderBy(setting => setting.Key)
                .ToListAsync();
        }

        public async Task<T> GetEntitySettingByKeyAsync<T>(string key, EntityType entityType, int entityId, T defaultValue = default)
        {
            // A null or empty key returns defaultValue without loading the cache. A
            // whitespace-only key passes this check and is looked up as the empty string after
            // trimming.
            if (string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }

            // Get all entity settings for specified entity type
            // Will be obtained from cache if enabled
            var allEntityTypeEntitySettings =
                await this.GetAllEntitySettingsCachedForEntityTypeAsync(entityType: entityType);

            // Normalizing to trimmed lowercase matches the dictionary keys, which are lowercased
            // when the cache is built. For example, " Foo.Bar " becomes "foo.bar".
            key = key.Trim().ToLowerInvariant();

            if (allEntityTypeEntitySettings.ContainsKey(key))
            {
                // One key can have rows for many entities of this type; the first row in the list
                // with this entityId is used.
                var entitySetting = allEntityTypeEntitySettings[key].FirstOrDefault(x => x.EntityId == entityId);

                if (entitySetting != null)
                {
                    // The stored string value is converted to T by CommonHelper.To.
                    return CommonHelper.To<T>(entitySetting.Value);
                }
            }

            return defaultValue;
        }

        public async Task<T> LoadEntitySettingsAsync<T>(EntityType entityType, int entityId)
            where T : IEntitySettings, new()
        {
            // Starting from a new T means every property that is skipped below keeps the value set
            // by T's constructor.
            var settings = new T();
            var properties = typeof(T).GetProperties();

            foreach (var prop in properties)
            {
                if (!prop.CanRead || !prop.CanWrite)
                {
                    continue;
                }

                // For example, property Enabled on a class named FooSettings gives
                // "FooSettings.Enabled", which is looked up as "foosettings.enabled".
                var key = typeof(T).Name + "." + prop.Name;

                // Read the value as a string instead of the generic type
                var setting = await GetEntitySettingByKeyAsync<string>(key, entityType, entityId);

                // Null means no row exists for this entity, because the default value of string is
                // null.
                if (setting == null)
                {
                    continue;
                }

                if (!TypeDescriptor.GetConverter(prop.PropertyType).CanConvertFrom(typeof(string)))
                {
                    continue;
                }

                // A stored string the converter cannot parse, such as "abc" for an int property,
                // is skipped instead of throwing.
                if (!TypeDescriptor.GetConverter(prop.PropertyType).IsValid(setting))
                {
                    continue;
                }

                // Invariant-culture parsing mirrors the ConvertToInvariantString used when saving,
                // so numbers and dates round-trip whatever the current culture is.
                var value = TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromInvariantString(setting);

                prop.SetValue(settings, value, null);
            }

            return settings;
        }

        public async Task SaveSettingsAsync<T>(T settings, EntityType entityType, int entityId)
            where T : IEntitySettings, new()
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings), "settings cannot be null");
            }

            var properties = typeof(T).GetProperties();

            foreach (var prop in properties)
            {
                // The filter matches the one used by LoadEntitySettingsAsync, so only properties
                // that can be loaded back are written.
                if (!prop.CanRead || !prop.CanWrite || !TypeDescriptor.GetConverter(prop.PropertyType).CanConvertFrom(typeof(string)))
                {
                    continue;
                }

                var key = typeof(T).Name + "." + prop.Name;
                //Duck typing is not supported in C#. That's why we're using dynamic type
                dynamic value = prop.GetValue(settings, null) ?? "";

                // Because value is dynamic, the generic argument of SetSettingAsync is bound at
                // run time from the value's actual type, so the matching converter is used. A null
                // property is stored as an empty string. Passing false defers the cache clear to
                // the single call after the loop.
                await SetSettingAsync(key, value, entityType, entityId, false);
            }

            //clear cache
            await ClearEntitySettingsCacheByEntityTypeAsync(entityType);
        }

        public async Task DeleteSettingsAsync<T>(EntityType entityType, int entityId)
            where T : IEntitySettings, new()
        {
            var properties = typeof(T).GetProperties();

            var entitySettingIds = new List<int>();

            // Unlike saving, every public property is checked here, not only the readable and
            // writable ones.
            var allEntityTypeEntitySettings = await GetAllEntitySettingsCachedForEntityTypeAsync(entityType);

            foreach (var prop in properties)
            {
                var key = typeof(T).Name + "." + prop.Name;

                var normalizedKey = key.Trim().ToLowerInvariant();

                if (allEntityTypeEntitySettings.ContainsKey(normalizedKey))
                {
                    // Only this entity's row for the key is collected; rows for other entities of
                    // the same type are left alone.
                    var entitySetting = allEntityTypeEntitySettings[normalizedKey].FirstOrDefault(x => x.EntityId == entityId);

                    if (entitySetting != null)
                    {
                        entitySettingIds.Add(entitySetting.Id);
                    }
                }
            }

            // The full rows are reloaded from the repository because deletion needs the entity.
            // Ids that are in the cache but no longer in the table are dropped here.
            var settingsToDelete = await GetEntitySettingsAsync(entitySettingIds.ToArray());

            foreach (var settingToDelete in settingsToDelete)
            {
                // False defers cache clearing to the single call after the loop.
                await DeleteSettingAsync(settingToDelete, false);
            }

            //clear cache
            await ClearEntitySettingsCacheByEntityTypeAsync(entityType);
        }

        public async Task SetSettingAsync<T>(string key, T value, EntityType entityType, int entityId, bool clearCache = true)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key), "key cannot be null");
            }

            // The normalized key is used for both the lookup and the insert, so new rows are
            // stored with a trimmed lowercase Key.
            key = key.Trim().ToLowerInvariant();
            var valueStr = TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);

            var allEntityTypeEntitySettings =
                await GetAllEntitySettingsCachedForEntityTypeAsync(entityType: entityType);

            EntitySettingForCaching entitySetting = null;

            // Existence is decided from the cached dictionary, not from a fresh query.
            if (allEntityTypeEntitySettings.ContainsKey(key))
            {
                entitySetting = allEntityTypeEntitySettings[key].FirstOrDefault(x => x.EntityId == entityId);
            }

            // The cached item is a copy, so the update path loads the repository entity by Id and
            // changes that entity's Value.
            if (entitySetting != null)
            {
                //update
                var setting = await GetSettingByIdAsync(entitySetting.Id);

                setting.Value = valueStr;
                await UpdateSettingAsync(setting, clearCache);
            }
            else
            {
                //insert
                var setting = new Domain.EntitySetting
                {
                    EntityType = entityType,
                    EntityId = entityId,
                    Key = key,
                    Value = valueStr
                };

                // The clearCache flag is passed through, so a bulk caller can suppress per-row
                // cache clearing.
                await InsertSettingAsync(setting, clearCache);
            }
        }

        public async Task InsertSettingAsync(Domain.EntitySetting entitySetting, bool clearCache = true)
        {
            if (entitySetting == null)
            {
                throw new ArgumentNullException(nameof(entitySetting), "EntitySetting cannot be null");
            }

            // The write happens first. The cache is then cleared before the event is raised, so
            // event handlers that read settings rebuild the dictionary from the updated table.
            await this._entitySettingRepository.InsertAsync(entitySetting);

            //cache
            if (clearCache)
            {
                await this.ClearEntitySettingsCacheByEntityTypeAsync(entitySetting.EntityType);
            }

            //event notification
            await this._eventPublisher.EntityInsertedAsync(entitySetting);
        }

        public async Task UpdateSettingAsync(Domain.EntitySetting entitySetting, bool clearCache = true)
        {
            if (entitySetting == null)
            {
                throw new ArgumentNullException(nameof(entitySetting), "EntitySetting cannot be null");
            }

            // The repository update, cache clear and event follow the same order as in
            // InsertSettingAsync.
            await this._entitySettingRepository.UpdateAsync(entitySetting);

            //cache
            if (clearCache)
            {
                await this.ClearEntitySettingsCacheByEntityTypeAsync(entitySetting.EntityType);
            }

            //event notification
            await this._eventPublisher.EntityUpdatedAsync(entitySetting);
        }

        public async Task DeleteSettingAsync(Domain.EntitySetting entitySetting, bool clearCache = true)
        {
            if (entitySetting == null)
            {
                throw new ArgumentNullException(nameof(entitySetting), "EntitySetting cannot be null");
            }

            // The repository delete, cache clear and event follow the same order as in
            // InsertSettingAsync.
            await this._entitySettingRepository.DeleteAsync(entitySetting);

            //cache
            if (clearCache)
            {
                await this.ClearEntitySettingsCacheByEntityTypeAsync(entitySetting.EntityType);
            }

            //event notification
            await this._eventPublisher.EntityDeletedAsync(entitySetting);
        }

        public async Task ClearEntitySettingsCacheByEntityTypeAsync(EntityType entityType)
        {
            // This key must be built exactly as in GetAllEntitySettingsCachedForEntityTypeAsync,
            // or the clear would miss the cached dictionary.
            var cacheKey = this._staticCacheManager.PrepareKeyForDefaultCache(Constants.EntitySettingsCachePluginKey, entityType);
            await this._staticCacheManager.RemoveAsync(cacheKey);
        }

        private async Task<IDictionary<string, IList<EntitySettingForCaching>>> GetAllEntitySettingsCachedForEntityTypeAsync(EntityType entityType)
        {
            var cacheKey = this._staticCacheManager.PrepareKeyForDefaultCache(Constants.EntitySettingsCachePluginKey, entityType);

            // GetAsync returns the cached dictionary when present; otherwise it runs acquire,
            // which queries all rows of this entity type.
            return await this._staticCacheManager.GetAsync(key: cacheKey, acquire: async () =>
            {
                var entityTypeEntitySettings = await this._entitySettingRepository.Table
                    .Where(setting => setting.EntityType == entityType)
                    .OrderBy(setting => setting.Key)
                    .ToListAsync();

                var dictionary = new Dictionary<string, IList<EntitySettingForCaching>>();

                foreach (var setting in entityTypeEntitySettings)
                {
                    // Rows are grouped by lowercased key, so rows for the same key on different
                    // entities share one list. For example, ("foo.bar", entity 1) and ("Foo.Bar",
                    // entity 2) both land under "foo.bar".
                    var key = setting.Key.ToLowerInvariant();
                    // Each cached item copies Id, EntityType, EntityId, Key and Value; callers
                    // that change a row fetch the entity again by Id.
                    var entitySettingForCaching = new EntitySettingForCaching
                    {
                        Id = setting.Id,
                        EntityType = setting.EntityType,
                        EntityId = setting.EntityId,
                        Key = setting.Key,
                        Value = setting.Value
                    };

                    // The first row for a key creates its list, and later rows for the same key
                    // are appended in query order.
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, new List<EntitySettingForCaching> { entitySettingForCaching });
                    }
                    else
                    {
                        dictionary[key].Add(entitySettingForCaching);
                    }
                }

                return dictionary;
            });
        }
    }
}
