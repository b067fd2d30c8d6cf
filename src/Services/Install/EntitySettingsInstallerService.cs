/*
 * Copies global settings values into per-entity rows, and removes all rows for an entity type,
 * working only through the injected entity setting service. Seeding walks every entity and every
 * read-write property of the settings class, and inserts a row only where the lookup finds nothing
 * stored. It clears the entity type's cache once at the end. Install and uninstall both run the
 * same routine, which deletes the type's rows and then clears that cache.
 */
namespace ObneRia.Nop.EntitySettings.Services.Install
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Threading.Tasks;

    using global::Nop.Core;
    using global::Nop.Core.Configuration;
    using global::Nop.Core.Infrastructure;

    using ObneRia.Nop.EntitySettings.Domain;
    using ObneRia.Nop.EntitySettings.Services.EntitySettings;
    using ObneRia.Nop.Framework.Domain.Enums;

    public partial class EntitySettingsInstallerService : IEntitySettingsInstallerService
    {
        private readonly IEntitySettingService _entitySettingService;

        public EntitySettingsInstallerService(IEntitySettingService entitySettingService) => _entitySettingService = entitySettingService;

        public async Task InstallDefaultSettingsForEntitiesAsync<T, TE>(IList<TE> entities, EntityType entityType)
            where T : class, ISettings
            where TE : BaseEntity
        {
            var globalSettings = EngineContext.Current.Resolve<T>();

            foreach (var entity in entities)
            {
                var properties = typeof(T).GetProperties();

                foreach (var property in properties)
                {
                    if (!property.CanRead || !property.CanWrite)
                    {
                        continue;
                    }

                    // The lookup key takes the form ClassName.PropertyName, for example
                    // ShippingSettings.Enabled.
                    var key = typeof(T).Name + "." + property.Name;

                    var storedValue = await _entitySettingService.GetEntitySettingByKeyAsync<string>(key, entityType, entity.Id, null);

                    if (storedValue is null)
                    {
                        // The saved key is trimmed and lowercased, so ShippingSettings.Enabled is
                        // stored as shippingsettings.enabled, which differs in case from the key
                        // used for the lookup.
                        key = key.Trim().ToLowerInvariant();
                        // A null property value becomes an empty string, so GetType and the string
                        // converter still have an object to work on.
                        var value = property.GetValue(globalSettings, null) ?? "";

                        var converter = TypeDescriptor.GetConverter(value.GetType());

                        var valueStr = converter.ConvertToInvariantString(value);

                        var setting = new EntitySetting()
                        {
                            EntityType = entityType,
                            EntityId = entity.Id,
                            Key = key,
                            Value = valueStr
                        };

                        await _entitySettingService.InsertSettingAsync(setting, false);
                    }
                }
            }

            // This runs once, after every entity and property has been handled, so that cached
            // reads for this entity type pick up the new rows.
            await _entitySettingService.ClearEntitySettingsCacheByEntityTypeAsync(entityType);
        }

        public async Task InstallEntitySettingsForEntityAsync(EntityType entityType)
        {
            // Installing starts from an empty set for this entity type by deleting its existing
            // rows, which is the same work uninstalling does.
            await DeleteEntitySettingsByEntityTypeAsync(entityType);
        }

        public async Task UnInstallEntitySettingsForEntityAsync(EntityType entityType)
        {
            await DeleteEntitySettingsByEntityTypeAsync(entityType);
        }

        private async Task DeleteEntitySettingsByEntityTypeAsync(EntityType entityType)
        {
            var entitySettings = await _entitySettingService.GetEntitySettingsAsync(entityType);

            foreach (var entitySetting in entitySettings)
            {
                await _entitySettingService.DeleteSettingAsync(entitySetting, true);
            }

            await _entitySettingService.ClearEntitySettingsCacheByEntityTypeAsync(entityType);
        }
    }
}
