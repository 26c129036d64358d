// Stand-in for ABP's repositories, entity events and local event bus.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey>
    {
        IServiceProvider ServiceProvider { get; }
        AsyncQueryableExecuter AsyncExecuter => new();
        Task<IQueryable<TEntity>> GetQueryableAsync();
        Task<List<TEntity>> GetListAsync();
        Task<TEntity> GetAsync(TKey id);
        Task<TEntity> InsertAsync(TEntity entity);
        Task<TEntity> UpdateAsync(TEntity entity);
        Task DeleteAsync(TKey id);
    }

    public class AsyncQueryableExecuter
    {
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => queryable.ToListAsync();
    }

    public abstract class EfCoreRepository<TEntity>(DbContext db, IServiceProvider serviceProvider)
        : IRepository<TEntity, Guid>, ITransientDependency where TEntity : class
    {
        public IServiceProvider ServiceProvider => serviceProvider;
        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult(db.Set<TEntity>().AsQueryable());
        public Task<List<TEntity>> GetListAsync() => db.Set<TEntity>().ToListAsync();
        public async Task<TEntity> GetAsync(Guid id) =>
            await db.Set<TEntity>().FindAsync(id) ?? throw new KeyNotFoundException();
        /// <summary>
        /// Each write saves at once, where ABP saves at the end of the unit of work unless autoSave
        /// is set.
        /// </summary>
        public Task<TEntity> InsertAsync(TEntity entity) => SaveAsync(new(db.Add(entity).Entity));
        public Task<TEntity> UpdateAsync(TEntity entity) => SaveAsync(new(db.Update(entity).Entity));
        public async Task DeleteAsync(Guid id) => await SaveAsync(new EntityDeletedEventData<TEntity>(db.Remove(await GetAsync(id)).Entity));

        async Task<TEntity> SaveAsync(EntityChangedEventData<TEntity> eventData)
        {
            await db.SaveChangesAsync();
            // Handlers are called directly after the save with the base EntityChangedEventData for
            // inserts and updates, not ABP's created or updated events.
            foreach (var handler in serviceProvider.GetServices<ILocalEventHandler<EntityChangedEventData<TEntity>>>())
                await handler.HandleEventAsync(eventData);
            return eventData.Entity;
        }
    }
}

namespace Volo.Abp.Domain.Entities.Events
{
    public record EntityChangedEventData<TEntity>(TEntity Entity);

    public record EntityDeletedEventData<TEntity>(TEntity Entity) : EntityChangedEventData<TEntity>(Entity);
}

namespace Volo.Abp.EventBus
{
    public interface ILocalEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }
}
