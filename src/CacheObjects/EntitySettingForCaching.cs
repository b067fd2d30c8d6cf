using ObneRia.Nop.Framework.Domain.Enums;

namespace ObneRia.Nop.EntitySettings.CacheObjects
{
    /// <summary>
    /// A plain copy of an EntitySetting, kept in the cache instead of the tracked entity.
    /// </summary>
    public class EntitySettingForCaching
    {
        public int Id { get; set; }

        public EntityType EntityType { get; set; }

        public int EntityId { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
