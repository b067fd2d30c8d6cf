/*
 * Holds the plugin's fixed names, its table name and the cache key template that the other plugin
 * code shares.
 */
namespace ObneRia.Nop.EntitySettings
{
    using global::Nop.Core.Caching;

    public class Constants
    {
        public const string ContextName = "norveria_entity_settings_object_context";
        public const string PluginFolderName = "ObneRia.Nop.EntitySettings";
        public const string PluginSystemName = "ObneRia.Nop.EntitySettings";
        public const string PluginName = "Nop Entity Settings";
        public const string PluginResourceName = "ObneRia.EntitySettings";
        public const string EntitySettingsCachePattern = "nop.pres.entitysettings.";

        /// <summary>
        /// Each call builds a new key made of the pattern plus a {0} placeholder, and lists the
        /// pattern as its prefix so that all such keys share it.
        /// </summary>
        public static CacheKey EntitySettingsCachePluginKey => new($"{EntitySettingsCachePattern}{{0}}", EntitySettingsCachePattern);

        public const string ENTITY_SETTING_TABLE_NAME = "SS_ES_EntitySetting";
    }
}
