namespace ObneRia.Nop.EntitySettings
{
    using System.Threading.Tasks;

    using global::Nop.Services.Plugins;

    using ObneRia.Nop.EntitySettings.Database;

    /// <summary>
    /// The plug-in that the host installs (creates SS_ES_EntitySetting) and uninstalls (drops it).
    /// </summary>
    public class EntitySettingsPlugin : BasePlugin
    {
        private readonly EntitySettingsObjectContext _objectContext;

        public EntitySettingsPlugin(EntitySettingsObjectContext objectContext) => _objectContext = objectContext;

        public override Task InstallAsync() => _objectContext.InstallAsync();

        public override Task UninstallAsync() => _objectContext.UninstallAsync();
    }
}
