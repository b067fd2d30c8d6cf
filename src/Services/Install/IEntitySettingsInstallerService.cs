/*
 * Declares setup calls for per-entity rows: copying a global ISettings object's values to each
 * listed entity where a key is missing, and, as the tests show, clearing every row of one entity
 * type.
 */
namespace ObneRia.Nop.EntitySettings.Services.Install
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using global::Nop.Core;
    using global::Nop.Core.Configuration;

    using ObneRia.Nop.Framework.Domain.Enums;

    public interface IEntitySettingsInstallerService
    {
        Task InstallDefaultSettingsForEntitiesAsync<T, TE>(IList<TE> entities, EntityType entityType)
            where T : class, ISettings
            where TE : BaseEntity;

        Task InstallEntitySettingsForEntityAsync(EntityType entityType);

        Task UnInstallEntitySettingsForEntityAsync(EntityType entityType);
    }
}
