// Stand-in for the maker's framework (ObneRia.Nop.Framework): the entity types, the plug-in object context
// base class, and the registrar base class that the host calls.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace ObneRia.Nop.Framework.Domain.Enums
{
    /// <summary>The kinds of store entity that settings attach to, stored as int.</summary>
    public enum EntityType
    {
        Product = 1,
        Category = 2,
        Manufacturer = 3
    }
}

namespace ObneRia.Nop.Framework.Data
{
    public abstract class Base7SpikesObjectContext : DbContext
    {
        protected Base7SpikesObjectContext(DbContextOptions options)
            : base(options)
        {
        }

        public abstract void AddEntityFrameworkMappings(ModelBuilder modelBuilder);

        protected abstract List<string> GetTablesToDrop();

        protected override void OnModelCreating(ModelBuilder modelBuilder) => AddEntityFrameworkMappings(modelBuilder);

        /// <summary>Creates this context's tables in the database.</summary>
        public Task InstallAsync() => Database.ExecuteSqlRawAsync(Database.GenerateCreateScript());

        /// <summary>Drops the tables that GetTablesToDrop lists.</summary>
        public async Task UninstallAsync()
        {
            foreach (var table in GetTablesToDrop())
            {
                await Database.ExecuteSqlRawAsync("DROP TABLE IF EXISTS \"" + table + "\"");
            }
        }
    }
}

namespace ObneRia.Nop.Framework.DependancyRegistrar
{
    public abstract class BaseDependancyRegistrarnorveRia : IDependencyRegistrar
    {
        public void Register(IServiceCollection services) => RegisterPluginServices(services);

        protected abstract void RegisterPluginServices(IServiceCollection services);
    }
}
