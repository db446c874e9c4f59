/*
 * Whenever a product-category mapping is inserted, updated or deleted, clears the plugin's cache
 * entries and the catalog product price entries for the mapped product. Unlike the discount
 * requirement consumer, it applies no system-name filter, so every mapping change triggers both
 * clears.
 */
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Events;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure;

public class ProductCategoryEventConsumer : IConsumer<EntityDeletedEvent<ProductCategory>>, IConsumer<EntityUpdatedEvent<ProductCategory>>, IConsumer<EntityInsertedEvent<ProductCategory>>
{
    private readonly IStaticCacheManager _cacheManager;

    public ProductCategoryEventConsumer(
        IStaticCacheManager staticCacheManager)
    {
        _cacheManager = staticCacheManager;
    }

    public async Task HandleEventAsync(EntityDeletedEvent<ProductCategory> eventMessage)
    {
        // This is the same "SystemName." prefix that the discount requirement consumer clears.
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}.");

        // The product Id is passed as the prefix parameter, so only that product's price entries
        // are targeted.
        await _cacheManager.RemoveByPrefixAsync(NopCatalogDefaults.ProductPricePrefix, eventMessage.Entity?.ProductId);
    }

    public async Task HandleEventAsync(EntityUpdatedEvent<ProductCategory> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}.");

        await _cacheManager.RemoveByPrefixAsync(NopCatalogDefaults.ProductPricePrefix, eventMessage.Entity?.ProductId);
    }

    public async Task HandleEventAsync(EntityInsertedEvent<ProductCategory> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}.");

        await _cacheManager.RemoveByPrefixAsync(NopCatalogDefaults.ProductPricePrefix, eventMessage.Entity?.ProductId);
    }
}
