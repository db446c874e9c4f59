using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure.Cache;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Events;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure
{
    /// <summary>
    /// Represents event consumer for shopping cart item-related actions, 
    /// e.g., insert, update, delete, or full cart clearing.
    /// </summary>
    public class ShoppingCartItemEventConsumer :
        IConsumer<EntityDeletedEvent<ShoppingCartItem>>,
        IConsumer<EntityUpdatedEvent<ShoppingCartItem>>,
        IConsumer<EntityInsertedEvent<ShoppingCartItem>>,
        IConsumer<ClearShoppingCartEvent>
    {
        #region Fields

        private readonly CatalogSettings _catalogSettings;
        private readonly IStaticCacheManager _staticCacheManager;

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of <see cref="ShoppingCartItemEventConsumer"/> class.
        /// </summary>
        public ShoppingCartItemEventConsumer(
            CatalogSettings catalogSettings,
            IStaticCacheManager staticCacheManager)
        {
            _catalogSettings = catalogSettings;
            _staticCacheManager = staticCacheManager;
        }

        #endregion

        #region Methods

        /// Handles cache invalidation when a shopping cart item is deleted.
        public async Task HandleEventAsync(EntityDeletedEvent<ShoppingCartItem> eventMessage)
        {
            await ClearCacheForCustomerCartAsync(eventMessage.Entity);
        }

        /// Handles cache invalidation when a shopping cart item is updated.
        public async Task HandleEventAsync(EntityUpdatedEvent<ShoppingCartItem> eventMessage)
        {
            await ClearCacheForCustomerCartAsync(eventMessage.Entity);
        }

        /// Handles cache invalidation when a shopping cart item is inserted.
        public async Task HandleEventAsync(EntityInsertedEvent<ShoppingCartItem> eventMessage)
        {
            await ClearCacheForCustomerCartAsync(eventMessage.Entity);
        }

        /// Handles cache invalidation when the entire cart is cleared.
        public async Task HandleEventAsync(ClearShoppingCartEvent eventMessage)
        {
            var cart = eventMessage?.Cart;
            if (cart == null)
                return;

            var customerIds = 
                cart.Select(sci => sci.CustomerId)
                    .Distinct();

            foreach (var customerId in customerIds)
                await ClearCacheForCustomerAsync(customerId);
        }

        #endregion

        #region Utilities

        private async Task ClearCacheForCustomerAsync(int customerId)
        {
            // Removes all discount-related cache entries for the given customer.
            await _staticCacheManager.RemoveByPrefixAsync(
                string.Format(
                    ModelCacheEventConsumer.DiscountRules_ByCustomerId_Prefix,
                    customerId
                )
            );

            // Also clear pricing caches that may depend on applied discounts.
            if (_catalogSettings.CacheProductPrices)
                await _staticCacheManager.RemoveByPrefixAsync(
                    string.Format(NopCatalogDefaults.ProductPricePrefix, string.Empty)
                );
        }
        
        /// Clears the cached entries of the customer who owns the specified shopping cart item.
        private async Task ClearCacheForCustomerCartAsync(ShoppingCartItem shoppingCartItem)
        {
            if (shoppingCartItem is null)
                return;
            
            await ClearCacheForCustomerAsync(shoppingCartItem.CustomerId);
        }

        #endregion
    }
}
