/*
 * Computes unit prices for shopping cart items on top of the base price calculation service, which
 * is built with a copy of the catalog settings that has product price caching turned off. Both
 * public unit price methods go through GetUnitPriceInternalAsync. It loads the item's customer,
 * product and store, then either prices an overridden attribute combination or sums the attribute
 * price adjustments before calling GetFinalPriceAsync. An async-local flag shared by all instances
 * makes a subtotal price call nested inside another one in the same async flow leave discounts
 * out. Attribute adjustments are overridden for percentage values and for values tied to an
 * associated product.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Orders;
using Nop.Services.PriceLists;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Services;

/// <summary>
/// Calculates cart item unit prices, with or without discounts, without caching product prices.
/// </summary>
public class DiscountRulePriceCalculationService : PriceCalculationService
{
    #region Fields

    /// <summary>
    /// The field is static, so every instance shares it, but each async flow sees its own value. It
    /// is true only while a GetUnitPriceForSubTotalAsync call is running in that flow.
    /// </summary>
    private static readonly AsyncLocal<bool> _invokedFromSubTotal =
        new AsyncLocal<bool>();
    private readonly IStoreService _storeService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly ShoppingCartSettings _shoppingCartSettings;

    #endregion

    #region Ctor

    public DiscountRulePriceCalculationService(CatalogSettings catalogSettings,
        CurrencySettings currencySettings,
        ICategoryService categoryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        IDiscountService discountService,
        IManufacturerService manufacturerService,
        IPriceListService priceListService,
        IProductAttributeParser productAttributeParser,
        IProductService productService,
        IStaticCacheManager staticCacheManager,
        IStoreService storeService,
        IShoppingCartService shoppingCartService,
        ShoppingCartSettings shoppingCartSettings) : base(GetCatalogSettings(catalogSettings),
            currencySettings,
            categoryService,
            currencyService,
            customerService,
            discountService,
            manufacturerService,
            priceListService,
            productAttributeParser,
            productService,
            staticCacheManager)
    {
        _storeService = storeService;
        _shoppingCartService = shoppingCartService;
        _shoppingCartSettings = shoppingCartSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Only three settings are copied and CacheProductPrices is forced off. Any other
    /// CatalogSettings property keeps the default of a new instance, not the source's value.
    /// </summary>
    private static CatalogSettings GetCatalogSettings(CatalogSettings source)
    {
        return new CatalogSettings
        {
            IgnoreDiscounts = source.IgnoreDiscounts,
            PriceListStrategy = source.PriceListStrategy,
            CacheProductPrices = false
        };
    }

    #endregion

    #region Methods

    /// <summary>
    /// Passing false means the result never includes discounts.
    /// </summary>
    public virtual Task<decimal> GetUnitPriceWithoutDiscountAsync(ShoppingCartItem shoppingCartItem)
    {
        return GetUnitPriceInternalAsync(shoppingCartItem, false);
    }

    public virtual async Task<decimal> GetUnitPriceForSubTotalAsync(ShoppingCartItem shoppingCartItem)
    {
        // The outermost call sees false, so it includes discounts and sets the flag. Any call
        // nested inside it in the same flow sees true and prices without discounts.
        var includeDiscounts = !_invokedFromSubTotal.Value;
        var previous = _invokedFromSubTotal.Value;

        _invokedFromSubTotal.Value = true;
        try
        {
            return await GetUnitPriceInternalAsync(shoppingCartItem, includeDiscounts);
        }
        finally
        {
            // Restoring the previous value rather than false stops a nested call from clearing the
            // flag the outer call still relies on.
            _invokedFromSubTotal.Value = previous;
        }
    }

    protected virtual async Task<decimal> GetUnitPriceInternalAsync(ShoppingCartItem shoppingCartItem,
        bool includeDiscounts)
    {
        // The customer, product and store must all exist. If one is missing, an
        // ArgumentNullException is thrown that names that local variable.
        var customer = await _customerService.GetCustomerByIdAsync(shoppingCartItem.CustomerId);
        if (customer is null)
            throw new ArgumentNullException(nameof(customer));

        var product = await _productService.GetProductByIdAsync(shoppingCartItem.ProductId);
        if (product is null)
            throw new ArgumentNullException(nameof(product));

        var store = await _storeService.GetStoreByIdAsync(shoppingCartItem.StoreId);
        if (store is null)
            throw new ArgumentNullException(nameof(store));

        var combination = await _productAttributeParser
            .FindProductAttributeCombinationAsync(product, shoppingCartItem.AttributesXml);

        // The combination's overridden price replaces the product price with no additional charge.
        // Attribute adjustments and a customer-entered price are not used here, and this result
        // returns before the rounding step below.
        if (combination?.OverriddenPrice is not null)
        {
            var (_, unitPrice, _, _) = await GetFinalPriceAsync(product,
                customer,
                store,
                combination.OverriddenPrice.Value,
                decimal.Zero,
                includeDiscounts,
                shoppingCartItem.Quantity,
                product.IsRental
                    ? shoppingCartItem.RentalStartDateUtc
                    : null,
                product.IsRental
                    ? shoppingCartItem.RentalEndDateUtc
                    : null);

            return unitPrice;
        }

        var attributesTotalPrice = decimal.Zero;

        // A null result leaves the attribute total at zero. The customer-entered price is passed
        // as the base for percentage adjustments only when the product takes a customer price;
        // otherwise the adjustment method works out the base itself.
        var attributeValues = await _productAttributeParser.ParseProductAttributeValuesAsync(shoppingCartItem.AttributesXml);
        if (attributeValues is not null)
        {
            foreach (var attributeValue in attributeValues)
            {
                attributesTotalPrice += await GetProductAttributeValuePriceAdjustmentAsync(product,
                    attributeValue,
                    customer,
                    store,
                    product.CustomerEntersPrice
                        ? shoppingCartItem.CustomerEnteredPrice
                        : null,
                    shoppingCartItem.Quantity);
            }
        }

        decimal unitPriceResult;
        // The customer-entered price is used as is, and the attribute total summed above is not
        // added to it.
        if (product.CustomerEntersPrice)
        {
            unitPriceResult = shoppingCartItem.CustomerEnteredPrice;
        }
        else
        {
            // With grouping on, the quantity is the total of all the customer's cart lines for
            // this product. For example, lines of 2 and 3 give 5, so the tier price matches the
            // combined amount.
            var quantity = _shoppingCartSettings.GroupTierPricesForDistinctShoppingCartItems
                ? (await _shoppingCartService.GetShoppingCartAsync(customer,
                        ShoppingCartType.ShoppingCart,
                        productId: product.Id))
                    .Sum(x => x.Quantity)
                : shoppingCartItem.Quantity;
            // A zero sum, for example when no matching lines are found, falls back to this item's
            // own quantity.
            if (quantity == 0)
                quantity = shoppingCartItem.Quantity;

            var (_, unitPrice, _, _) = await GetFinalPriceAsync(product,
                customer,
                store,
                attributesTotalPrice,
                includeDiscounts,
                quantity,
                product.IsRental
                    ? shoppingCartItem.RentalStartDateUtc
                    : null,
                product.IsRental
                    ? shoppingCartItem.RentalEndDateUtc
                    : null);

            unitPriceResult = unitPrice;
        }

        // Rounding covers both the customer-entered and the calculated price, but only when the
        // setting is on.
        if (_shoppingCartSettings.RoundPricesDuringCalculation)
            unitPriceResult = await RoundPriceAsync(unitPriceResult);

        return unitPriceResult;
    }

    public override async Task<decimal> GetProductAttributeValuePriceAdjustmentAsync(Product product,
        ProductAttributeValue value, Customer customer, Store store, decimal? productPrice = null, int quantity = 1)
    {
        if (value is null) throw new ArgumentNullException(nameof(value));

        var adjustment = decimal.Zero;
        switch (value.AttributeValueType)
        {
            case AttributeValueType.Simple:
                if (value.PriceAdjustmentUsePercentage)
                {
                    // With no base price given, the product's final price is used as the base,
                    // without discounts or additional charge, for the given quantity.
                    if (!productPrice.HasValue)
                    {
                        var (_, unitPrice, _, _) =
                            await GetFinalPriceAsync(product, customer, store, decimal.Zero, false, quantity);
                        productPrice = unitPrice;
                    }

                    // Example: a base price of 80 with a PriceAdjustment of 10 gives 80 × 10 / 100
                    // = 8.
                    adjustment = (decimal)((float)productPrice.Value * (float)value.PriceAdjustment / 100f);
                }
                else
                {
                    adjustment = value.PriceAdjustment;
                }

                break;
            // The associated product's final price, without discounts, is multiplied by the
            // value's Quantity; for example, 5 × 3 gives 15. A missing associated product, or any
            // other value type, leaves the adjustment at zero.
            case AttributeValueType.AssociatedToProduct:
                var associatedProduct = await _productService.GetProductByIdAsync(value.AssociatedProductId);

                if (associatedProduct is not null)
                {
                    var (_, unitPrice, _, _) = await GetFinalPriceAsync(associatedProduct, customer, store, decimal.Zero, false);
                    adjustment = unitPrice * value.Quantity;
                }

                break;
        }

        return adjustment;
    }

    #endregion
}
