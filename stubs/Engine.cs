// Stand-in for the host's start (Nop.Core.Infrastructure) and its plug-in base class (Nop.Services.Plugins):
// it builds the host's services with a plug-in's registrar once, resolves from them, and installs the plug-in.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Plugins;

namespace Nop.Core.Infrastructure
{
    public interface IDependencyRegistrar
    {
        void Register(IServiceCollection services);
    }

    public class EngineContext
    {
        private readonly IServiceProvider _serviceProvider;

        private EngineContext(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public static EngineContext Current { get; private set; }

        public T Resolve<T>() => _serviceProvider.GetRequiredService<T>();

        /// <summary>
        /// Builds the host's services on the database that connectionString names, adds the host's own
        /// registrations (hostServices) and the plug-in's, then installs the plug-in and returns it.
        /// </summary>
        public static async Task<TPlugin> StartAsync<TPlugin>(string connectionString, IDependencyRegistrar registrar, Action<IServiceCollection> hostServices = null)
            where TPlugin : BasePlugin
        {
            var services = new ServiceCollection();
            services.AddMemoryCache();
            services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
            services.AddSingleton<IEventPublisher, EventPublisher>();
            services.AddSingleton(new DataSettings { ConnectionString = connectionString });
            hostServices?.Invoke(services);
            registrar.Register(services);

            Current = new EngineContext(services.BuildServiceProvider());
            var plugin = ActivatorUtilities.CreateInstance<TPlugin>(Current._serviceProvider);
            await plugin.InstallAsync();

            return plugin;
        }
    }
}

namespace Nop.Services.Plugins
{
    public abstract class BasePlugin
    {
        public abstract Task InstallAsync();

        public abstract Task UninstallAsync();
    }
}
