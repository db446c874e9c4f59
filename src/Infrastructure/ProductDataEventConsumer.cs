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
/// Represents event consumer for handling product and related entity update events
/// to clear relevant cached data used in shopping cart logic.
/// </summary>
public class ProductDataEventConsumer :
    IConsumer<EntityUpdatedEvent<Product>>, // Handles product update events
    IConsumer<EntityDeletedEvent<TierPrice>>, // Handles tier price deletion events
    IConsumer<EntityUpdatedEvent<TierPrice>>, // Handles tier price update events
    IConsumer<EntityInsertedEvent<TierPrice>>, // Handles tier price insertion events
    IConsumer<EntityDeletedEvent<ProductSpecificationAttribute>>, // Handles product specification deletion
    IConsumer<EntityUpdatedEvent<ProductSpecificationAttribute>>, // Handles product specification update
    IConsumer<EntityInsertedEvent<ProductSpecificationAttribute>> // Handles product specification insertion
{
    #region Fields

    private readonly IStaticCacheManager _staticCacheManager;

    #endregion

    #region Ctor

    public ProductDataEventConsumer(IStaticCacheManager staticCacheManager)
    {
        _staticCacheManager = staticCacheManager;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Clear data associated with the product when it is updated.
    /// This ensures that if the product itself changes, cached product-based logic is invalidated.
    /// </summary>
    public async Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
    }

    /// <summary>
    /// Clear cached discount rules when a tier price is deleted.
    /// Tier pricing may impact valid discount logic based on quantity.
    /// </summary>
    public async Task HandleEventAsync(EntityDeletedEvent<TierPrice> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
    }

    /// <summary>
    /// Clear cached discount rules when a tier price is updated.
    /// </summary>
    public async Task HandleEventAsync(EntityUpdatedEvent<TierPrice> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
    }

    /// <summary>
    /// Clear cached discount rules when a new tier price is added.
    /// </summary>
    public async Task HandleEventAsync(EntityInsertedEvent<TierPrice> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
    }

    /// <summary>
    /// Clear cache when a product specification attribute is removed,
    /// as such changes can impact discount conditions based on specs.
    /// </summary>
    public async Task HandleEventAsync(EntityDeletedEvent<ProductSpecificationAttribute> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
    }

    /// <summary>
    /// Clear cache when a product specification attribute is updated.
    /// </summary>
    public async Task HandleEventAsync(EntityUpdatedEvent<ProductSpecificationAttribute> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
    }

    /// <summary>
    /// Clear cache when a new product specification attribute is inserted.
    /// </summary>
    public async Task HandleEventAsync(EntityInsertedEvent<ProductSpecificationAttribute> eventMessage)
    {
        await _staticCacheManager.RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
    }

    #endregion
}
