namespace ObneRia.Nop.EntitySettings
{
    using Microsoft.Extensions.DependencyInjection;

    using ObneRia.Nop.EntitySettings.Services.EntitySettings;
    using ObneRia.Nop.EntitySettings.Services.Install;
    using ObneRia.Nop.Framework.DependancyRegistrar;

    public class DependancyRegistrar : BaseDependancyRegistrarnorveRia
    {
        public DependancyRegistrar() : base()
        {
        }

        protected override void RegisterPluginServices(IServiceCollection services)
        {
            // Transient registration gives every resolve a new instance, so these services keep no
            // state between callers.
            services.AddTransient<IEntitySettingService, EntitySettingService>();

            services.AddTransient<IEntitySettingsInstallerService, EntitySettingsInstallerService>();
        }
    }
}
