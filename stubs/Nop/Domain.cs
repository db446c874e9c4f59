// Stand-in for the shop platform's entities and settings classes: only the properties that the
// plug-in, its views or the stand-in host read or write.
using Nop.Core;
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog
{
    public class CatalogSettings : ISettings
    {
        public bool IgnoreDiscounts { get; set; }
        public int PriceListStrategy { get; set; }
        public bool CacheProductPrices { get; set; }
    }

    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int VendorId { get; set; }
        public bool IsRental { get; set; }
        public bool CustomerEntersPrice { get; set; }
    }

    public class Category : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public int ProductId { get; set; }
        public int ManufacturerId { get; set; }
    }

    /// <summary>
    /// TierPrice has no properties beyond the id in this stub, while the platform's entity holds
    /// product, store, customer role, quantity, price and a date range.
    /// </summary>
    public class TierPrice : BaseEntity
    {
    }

    public class SpecificationAttribute : BaseEntity
    {
        public string Name { get; set; }
    }

    public class SpecificationAttributeOption : BaseEntity
    {
        public int SpecificationAttributeId { get; set; }
        public string Name { get; set; }
    }

    public class ProductSpecificationAttribute : BaseEntity
    {
        public int ProductId { get; set; }
        public int SpecificationAttributeOptionId { get; set; }
    }

    public class ProductAttribute : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductAttributeMapping : BaseEntity
    {
        public int ProductAttributeId { get; set; }
    }

    public enum AttributeValueType
    {
        Simple = 0,
        AssociatedToProduct = 10
    }

    public class ProductAttributeValue : BaseEntity
    {
        public int ProductAttributeMappingId { get; set; }
        public string Name { get; set; }
        public AttributeValueType AttributeValueType { get; set; }
        public int AssociatedProductId { get; set; }
        public int Quantity { get; set; }
        public decimal PriceAdjustment { get; set; }
        public bool PriceAdjustmentUsePercentage { get; set; }
    }

    public class ProductAttributeCombination : BaseEntity
    {
        public int ProductId { get; set; }
        public string AttributesXml { get; set; }
        public decimal? OverriddenPrice { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class LocaleStringResource : BaseEntity
    {
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    /// <summary>
    /// Customer carries only the id in this stub, unlike the platform's entity with its GUID, user
    /// name, email and account flags.
    /// </summary>
    public class Customer : BaseEntity
    {
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class CurrencySettings : ISettings
    {
    }
}

namespace Nop.Core.Domain.Orders
{
    public class ShoppingCartSettings : ISettings
    {
        public bool GroupTierPricesForDistinctShoppingCartItems { get; set; }
        public bool RoundPricesDuringCalculation { get; set; } = true;
    }

    public enum ShoppingCartType
    {
        ShoppingCart = 1,
        Wishlist = 2
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public int ProductId { get; set; }
        public ShoppingCartType ShoppingCartType { get; set; } = ShoppingCartType.ShoppingCart;
        public string AttributesXml { get; set; }
        public decimal CustomerEnteredPrice { get; set; }
        public int Quantity { get; set; }
        public DateTime? RentalStartDateUtc { get; set; }
        public DateTime? RentalEndDateUtc { get; set; }
    }

    public record ClearShoppingCartEvent(IList<ShoppingCartItem> Cart);
}

namespace Nop.Core.Domain.Discounts
{
    /// <summary>
    /// Only the value 2 exists here; the platform's enum also defines order total, subtotal,
    /// category, manufacturer and shipping discount types.
    /// </summary>
    public enum DiscountType
    {
        AssignedToSkus = 2
    }

    /// <summary>
    /// Only Unlimited here; the platform also defines limits of N times in all and N times per
    /// customer.
    /// </summary>
    public enum DiscountLimitationType
    {
        Unlimited = 0
    }

    public enum RequirementGroupInteractionType
    {
        And = 0,
        Or = 2
    }

    public class Discount : BaseEntity
    {
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public DiscountType DiscountType { get; set; }
        public DiscountLimitationType DiscountLimitation { get; set; }
        public bool UsePercentage { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountAmount { get; set; }
    }

    public class DiscountRequirement : BaseEntity
    {
        public int DiscountId { get; set; }
        public string DiscountRequirementRuleSystemName { get; set; }
        public int? ParentId { get; set; }
        public RequirementGroupInteractionType? InteractionType { get; set; }
        public bool IsGroup { get; set; }
    }

    /// <summary>Maps a discount assigned to products to one product.</summary>
    public class DiscountProductMapping : BaseEntity
    {
        public int DiscountId { get; set; }
        public int ProductId { get; set; }
    }
}

namespace Nop.Core.Domain.PriceLists
{
    public class PriceList : BaseEntity
    {
    }

    public class PriceListItem : BaseEntity
    {
    }

    public class PriceListCustomer : BaseEntity
    {
    }

    public class PriceListCustomerRole : BaseEntity
    {
    }
}
