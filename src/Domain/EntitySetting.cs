using Nop.Core;
using ObneRia.Nop.Framework.Domain.Enums;

namespace ObneRia.Nop.EntitySettings.Domain
{
    /// <summary>
    /// One setting of one entity: a row of SS_ES_EntitySetting per entity type, entity id and key.
    /// </summary>
    public class EntitySetting : BaseEntity
    {
        public EntityType EntityType { get; set; }

        public int EntityId { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
