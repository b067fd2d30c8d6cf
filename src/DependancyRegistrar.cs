/*
 * Registers the plugin's own database context, the entity setting repository over it, and the
 * settings and installer services with the dependency injection container.
 */
namespace ObneRia.Nop.EntitySettings
{
    using global::Nop.Data;

    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.DependencyInjection;

    using ObneRia.Nop.EntitySettings.Database;
    using ObneRia.Nop.EntitySettings.Domain;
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
            // The context uses the SQLite provider, with the connection string read from the
            // resolved DataSettings each time a context is created.
            services.AddDbContext<EntitySettingsObjectContext>((provider, options) => options.UseSqlite(provider.GetRequiredService<DataSettings>().ConnectionString));
            // The repository is built by hand over this plugin's context rather than the default
            // one, so each resolution gets a new repository bound to that context.
            services.AddTransient<IRepository<EntitySetting>>(provider => new EfRepository<EntitySetting>(provider.GetRequiredService<EntitySettingsObjectContext>()));

            services.AddTransient<IEntitySettingService, EntitySettingService>();

            services.AddTransient<IEntitySettingsInstallerService, EntitySettingsInstallerService>();
        }
    }
}
