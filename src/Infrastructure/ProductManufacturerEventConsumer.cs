using System.Threading.Tasks;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure.Cache;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Events;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure;

/// <summary>
/// Represents event consumer for product manufacturer related update events
/// to invalidate cached data related to products and pricing.
/// </summary>
public class ProductManufacturerEventConsumer :
    IConsumer<EntityDeletedEvent<ProductManufacturer>>, // Handles deletion events of product-manufacturer relation
    IConsumer<EntityUpdatedEvent<ProductManufacturer>>, // Handles update events
    IConsumer<EntityInsertedEvent<ProductManufacturer>> // Handles insert events
{
    #region Fields

    private readonly IStaticCacheManager _staticCacheManager;

    #endregion

    #region Ctor

    public ProductManufacturerEventConsumer(IStaticCacheManager staticCacheManager)
    {
        _staticCacheManager = staticCacheManager;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Clear data when a product-manufacturer relation is deleted,
    /// since this impacts discount logic depending on brand exclusions.
    /// </summary>
    public async Task HandleEventAsync(EntityDeletedEvent<ProductManufacturer> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
        await _staticCacheManager.RemoveByPrefixAsync(NopCatalogDefaults.ProductPricePrefix, eventMessage.Entity?.ProductId);
    }

    /// <summary>
    /// Clear data when a product-manufacturer relation is updated.
    /// </summary>
    public async Task HandleEventAsync(EntityUpdatedEvent<ProductManufacturer> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
        await _staticCacheManager.RemoveByPrefixAsync(NopCatalogDefaults.ProductPricePrefix, eventMessage.Entity?.ProductId);
    }

    /// <summary>
    /// Clear data when a new product-manufacturer relation is added.
    /// </summary>
    public async Task HandleEventAsync(EntityInsertedEvent<ProductManufacturer> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
        await _staticCacheManager.RemoveByPrefixAsync(NopCatalogDefaults.ProductPricePrefix, eventMessage.Entity?.ProductId);
    }

    #endregion
}
