// Stand-in for the host's Nop.Data: its database setting, its repository over an EF Core context,
// its mapping base class, and its async LINQ extension in System.Linq.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Core;

namespace Nop.Data
{
    public class DataSettings
    {
        public string ConnectionString { get; set; }
    }

    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }

        Task<TEntity> GetByIdAsync(int id);

        Task InsertAsync(TEntity entity);

        Task UpdateAsync(TEntity entity);

        Task DeleteAsync(TEntity entity);
    }

    /// <summary>Saves each write at once.</summary>
    public class EfRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly DbContext _context;

        public EfRepository(DbContext context) => _context = context;

        public IQueryable<TEntity> Table => _context.Set<TEntity>();

        public async Task<TEntity> GetByIdAsync(int id) => await _context.Set<TEntity>().FindAsync(id);

        /// <summary>
        /// These writes publish no entity event in this stub, unlike nopCommerce's repository,
        /// whose insert, update and delete publish one by default.
        /// </summary>
        public async Task InsertAsync(TEntity entity)
        {
            _context.Add(entity);
            await _context.SaveChangesAsync();
        }

        public async Task UpdateAsync(TEntity entity)
        {
            _context.Update(entity);
            await _context.SaveChangesAsync();
        }

        public async Task DeleteAsync(TEntity entity)
        {
            _context.Remove(entity);
            await _context.SaveChangesAsync();
        }
    }
}

namespace Nop.Data.Mapping
{
    public class NopEntityTypeConfiguration<TEntity> : IEntityTypeConfiguration<TEntity> where TEntity : BaseEntity
    {
        public virtual void Configure(EntityTypeBuilder<TEntity> builder) => PostConfigure(builder);

        /// <summary>A hook for mapping added on top of Configure.</summary>
        protected virtual void PostConfigure(EntityTypeBuilder<TEntity> builder)
        {
        }
    }
}

namespace System.Linq
{
    public static class AsyncIQueryableExtensions
    {
        public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source)
        {
            return EntityFrameworkQueryableExtensions.ToListAsync(source);
        }
    }
}
