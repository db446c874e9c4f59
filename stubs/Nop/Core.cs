// Stand-in for the shop platform's core and data libraries: base entity, store context, cache,
// settings marker, entity events, engine context, startup interface and an in-memory repository.
// Written from the plug-in's calls; it holds everything in memory.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Services.Events;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Events
{
    public record EntityInsertedEvent<T>(T Entity);

    public record EntityUpdatedEvent<T>(T Entity);

    public record EntityDeletedEvent<T>(T Entity);
}

namespace Nop.Core.Caching
{
    public class CacheKey(string key)
    {
        public string Key { get; } = key;
    }

    public interface IStaticCacheManager
    {
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
    }

    /// <summary>A static cache in memory: keys are compared without case, removal by prefix.</summary>
    public class MemoryStaticCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Each value is kept with no expiry, and a key carries no cache time here; in the
        /// platform, a key's cache time decides when its entry expires.
        /// </summary>
        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_items.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            _items[key.Key] = result;
            return result;
        }

        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            _items.TryRemove(string.Format(cacheKey.Key, cacheKeyParameters), out _);
            return Task.CompletedTask;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = prefixParameters.Length > 0 ? string.Format(prefix, prefixParameters) : prefix;
            foreach (var key in _items.Keys.Where(key => key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                _items.TryRemove(key, out _);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>Resolves services from the current request's scope, or from the root outside a request.</summary>
    public class EngineContext(IServiceProvider root)
    {
        public static EngineContext Current { get; set; }

        public IServiceProvider ServiceProvider => root.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? root;

        public T Resolve<T>() => ServiceProvider.GetRequiredService<T>();
    }
}

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task<IList<TEntity>> GetByIdsAsync(IList<int> ids);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
    }

    /// <summary>A table in memory; inserts, updates and deletes publish the entity events.</summary>
    public class InMemoryRepository<TEntity>(IEventPublisher eventPublisher) : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly List<TEntity> _rows = [];

        public IQueryable<TEntity> Table
        {
            // Each read copies the rows into a fresh list, so a query sees a snapshot of that
            // moment and misses later inserts and deletes, unlike the platform's repository, whose
            // Table queries the database.
            get { lock (_rows) return _rows.ToList().AsQueryable(); }
        }

        public Task<TEntity> GetByIdAsync(int? id) => Task.FromResult(Table.FirstOrDefault(entity => entity.Id == id));

        public Task<IList<TEntity>> GetByIdsAsync(IList<int> ids) => Task.FromResult<IList<TEntity>>(Table.Where(entity => ids.Contains(entity.Id)).ToList());

        public async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            lock (_rows)
            {
                if (entity.Id == 0)
                    entity.Id = _rows.Select(row => row.Id).DefaultIfEmpty().Max() + 1;
                _rows.Add(entity);
            }
            if (publishEvent)
                await eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(entity));
        }

        public async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            lock (_rows)
                _rows[_rows.FindIndex(row => row.Id == entity.Id)] = entity;
            if (publishEvent)
                await eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
        }

        public async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            lock (_rows)
                _rows.RemoveAll(row => row.Id == entity.Id);
            if (publishEvent)
                await eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }
    }
}
