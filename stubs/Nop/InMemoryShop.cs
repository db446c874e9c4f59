// Stand-in for the shop platform's catalog, customer, store, cart, discount and price services and
// the admin model factories: one in-memory class over the repositories, plus the price calculation
// base class. Written from the plug-in's calls; no tier prices, no price lists, no caching.
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Orders;
using Nop.Services.PriceLists;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Vendors;

namespace Nop.Services
{
    public class InMemoryShop(IServiceProvider serviceProvider) : IProductService, ICategoryService, IManufacturerService,
        ISpecificationAttributeService, IProductAttributeService, IProductAttributeParser, ICustomerService, IStoreService,
        IStoreContext, IShoppingCartService, IDiscountService, IVendorService, ICurrencyService, IPriceListService,
        IProductModelFactory, ICategoryModelFactory, IManufacturerModelFactory, IVendorModelFactory,
        ISpecificationAttributeModelFactory, IProductAttributeModelFactory
    {
        public IRepository<T> Repository<T>() where T : BaseEntity => serviceProvider.GetRequiredService<IRepository<T>>();

        private Task<IList<T>> ListAsync<T>(Func<T, bool> predicate) where T : BaseEntity =>
            Task.FromResult<IList<T>>(Repository<T>().Table.Where(predicate).ToList());

        public Task<Product> GetProductByIdAsync(int productId) => Repository<Product>().GetByIdAsync(productId);

        public Task<IList<Product>> GetProductsByIdsAsync(int[] productIds) => Repository<Product>().GetByIdsAsync(productIds);

        public Task<IList<Category>> GetCategoriesByIdsAsync(int[] categoryIds) => Repository<Category>().GetByIdsAsync(categoryIds);

        public Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId) => ListAsync<ProductCategory>(mapping => mapping.ProductId == productId);

        public Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => Repository<Manufacturer>().GetByIdAsync(manufacturerId);

        public Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId) => ListAsync<ProductManufacturer>(mapping => mapping.ProductId == productId);

        public Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId) => Repository<SpecificationAttribute>().GetByIdAsync(specificationAttributeId);

        public Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId) => Repository<SpecificationAttributeOption>().GetByIdAsync(specificationAttributeOptionId);

        public Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId) => ListAsync<ProductSpecificationAttribute>(mapping => mapping.ProductId == productId);

        public Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId) => Repository<ProductAttribute>().GetByIdAsync(productAttributeId);

        public Task<ProductAttributeMapping> GetProductAttributeMappingByIdAsync(int productAttributeMappingId) => Repository<ProductAttributeMapping>().GetByIdAsync(productAttributeMappingId);

        /// <summary>Reads the ids of the selected values: &lt;Attributes&gt;&lt;ProductAttribute ID="mapping"&gt;&lt;ProductAttributeValue&gt;&lt;Value&gt;id&lt;/Value&gt;…</summary>
        public Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml) =>
            Repository<ProductAttributeValue>().GetByIdsAsync(string.IsNullOrEmpty(attributesXml) ? [] :
                XDocument.Parse(attributesXml).Descendants("ProductAttributeValue").Elements("Value").Select(value => int.Parse(value.Value)).ToList());

        /// <summary>
        /// Matches here only by equal sets of selected value ids, so order and repeats in the XML
        /// don't count; the platform's parser compares by attribute mapping and leaves
        /// non-combinable attributes out.
        /// </summary>
        public async Task<ProductAttributeCombination> FindProductAttributeCombinationAsync(Product product, string attributesXml)
        {
            var valueIds = (await ParseProductAttributeValuesAsync(attributesXml)).Select(value => value.Id).ToHashSet();
            foreach (var combination in await ListAsync<ProductAttributeCombination>(combination => combination.ProductId == product.Id))
                if ((await ParseProductAttributeValuesAsync(combination.AttributesXml)).Select(value => value.Id).ToHashSet().SetEquals(valueIds))
                    return combination;
            return null;
        }

        public Task<Customer> GetCustomerByIdAsync(int customerId) => Repository<Customer>().GetByIdAsync(customerId);

        public Task<Store> GetStoreByIdAsync(int storeId) => Repository<Store>().GetByIdAsync(storeId);

        /// <summary>
        /// Always the first store row, throwing when the table is empty; the platform's store
        /// context picks the store whose hosts match the request and takes the first store only as
        /// a fallback.
        /// </summary>
        public Task<Store> GetCurrentStoreAsync() => Task.FromResult(Repository<Store>().Table.First());

        public Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0, int? productId = null) =>
            ListAsync<ShoppingCartItem>(item => item.CustomerId == customer.Id && (shoppingCartType == null || item.ShoppingCartType == shoppingCartType) &&
                (storeId == 0 || item.StoreId == storeId) && (productId == null || item.ProductId == productId));

        public Task<Discount> GetDiscountByIdAsync(int discountId) => Repository<Discount>().GetByIdAsync(discountId);

        public Task InsertDiscountAsync(Discount discount) => Repository<Discount>().InsertAsync(discount);

        public Task<DiscountRequirement> GetDiscountRequirementByIdAsync(int discountRequirementId) => Repository<DiscountRequirement>().GetByIdAsync(discountRequirementId);

        public Task InsertDiscountRequirementAsync(DiscountRequirement discountRequirement) => Repository<DiscountRequirement>().InsertAsync(discountRequirement);

        public Task<IList<DiscountRequirement>> GetAllDiscountRequirementsAsync(int discountId = 0, bool topLevelOnly = false) =>
            ListAsync<DiscountRequirement>(requirement => (discountId == 0 || requirement.DiscountId == discountId) && (!topLevelOnly || requirement.ParentId == null));

        public Task<IList<Discount>> GetProductDiscountsAsync(int productId)
        {
            var discountIds = Repository<DiscountProductMapping>().Table.Where(mapping => mapping.ProductId == productId).Select(mapping => mapping.DiscountId).ToList();
            return Repository<Discount>().GetByIdsAsync(discountIds);
        }

        /// <summary>A discount is valid when it is active and its requirements hold: groups by And/Or, leaves by the rule of their system name.</summary>
        public async Task<bool> ValidateDiscountAsync(Discount discount, Customer customer)
        {
            var store = await GetCurrentStoreAsync();
            var requirements = await GetAllDiscountRequirementsAsync(discount.Id);

            async Task<bool> ValidAsync(IEnumerable<DiscountRequirement> group, RequirementGroupInteractionType interaction)
            {
                foreach (var requirement in group)
                {
                    var valid = requirement.IsGroup
                        ? await ValidAsync(requirements.Where(child => child.ParentId == requirement.Id), requirement.InteractionType ?? RequirementGroupInteractionType.And)
                        : EngineContext.Current.ServiceProvider.GetKeyedService<IDiscountRequirementRule>(requirement.DiscountRequirementRuleSystemName) is { } rule &&
                          (await rule.CheckRequirementAsync(new() { DiscountRequirementId = requirement.Id, Customer = customer, Store = store })).IsValid;
                    if (valid == (interaction == RequirementGroupInteractionType.Or))
                        return valid;
                }
                return interaction == RequirementGroupInteractionType.And;
            }

            return discount.IsActive && await ValidAsync(requirements.Where(requirement => requirement.ParentId == null), RequirementGroupInteractionType.And);
        }

        /// <summary>
        /// These factories hand the model back untouched; the platform's fill its select lists and
        /// grid page size.
        /// </summary>
        public Task<ProductSearchModel> PrepareProductSearchModelAsync(ProductSearchModel searchModel) => Task.FromResult(searchModel);

        public Task<CategorySearchModel> PrepareCategorySearchModelAsync(CategorySearchModel searchModel) => Task.FromResult(searchModel);

        public Task<ManufacturerSearchModel> PrepareManufacturerSearchModelAsync(ManufacturerSearchModel searchModel) => Task.FromResult(searchModel);

        public Task<VendorSearchModel> PrepareVendorSearchModelAsync(VendorSearchModel searchModel) => Task.FromResult(searchModel);

        public Task<SpecificationAttributeSearchModel> PrepareSpecificationAttributeSearchModelAsync(SpecificationAttributeSearchModel searchModel) => Task.FromResult(searchModel);

        public Task<ProductAttributeSearchModel> PrepareProductAttributeSearchModelAsync(ProductAttributeSearchModel searchModel) => Task.FromResult(searchModel);
    }
}

namespace Nop.Services.Catalog
{
    /// <summary>Product price plus charges; with discounts, the largest of the valid discounts mapped to the product is taken off.</summary>
    public class PriceCalculationService
    {
        protected readonly CatalogSettings _catalogSettings;
        protected readonly ICustomerService _customerService;
        protected readonly IDiscountService _discountService;
        protected readonly IProductAttributeParser _productAttributeParser;
        protected readonly IProductService _productService;

        public PriceCalculationService(CatalogSettings catalogSettings, CurrencySettings currencySettings, ICategoryService categoryService,
            ICurrencyService currencyService, ICustomerService customerService, IDiscountService discountService,
            IManufacturerService manufacturerService, IPriceListService priceListService, IProductAttributeParser productAttributeParser,
            IProductService productService, IStaticCacheManager staticCacheManager)
        {
            _catalogSettings = catalogSettings;
            _customerService = customerService;
            _discountService = discountService;
            _productAttributeParser = productAttributeParser;
            _productService = productService;
        }

        public virtual Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Discount> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal additionalCharge = decimal.Zero, bool includeDiscounts = true, int quantity = 1,
            DateTime? rentalStartDate = null, DateTime? rentalEndDate = null) =>
            GetFinalPriceAsync(product, customer, store, null, additionalCharge, includeDiscounts, quantity, rentalStartDate, rentalEndDate);

        /// <summary>
        /// No tier prices, customer-entered or rental prices, category or manufacturer discounts or
        /// caching here, all of which the platform's calculation handles; quantity and dates are
        /// ignored and only the largest valid discount applies, so a price of 10 with valid
        /// discounts of 15% and 1 gives 8.50.
        /// </summary>
        public virtual async Task<(decimal priceWithoutDiscounts, decimal finalPrice, decimal appliedDiscountAmount, List<Discount> appliedDiscounts)> GetFinalPriceAsync(
            Product product, Customer customer, Store store, decimal? overriddenProductPrice, decimal additionalCharge, bool includeDiscounts, int quantity,
            DateTime? rentalStartDate, DateTime? rentalEndDate)
        {
            var price = (overriddenProductPrice ?? product.Price) + additionalCharge;
            Discount best = null;
            var bestAmount = decimal.Zero;
            if (includeDiscounts && !_catalogSettings.IgnoreDiscounts)
            {
                foreach (var discount in await _discountService.GetProductDiscountsAsync(product.Id))
                {
                    var amount = Math.Min(price, discount.UsePercentage ? price * discount.DiscountPercentage / 100 : discount.DiscountAmount);
                    if (amount > bestAmount && await _discountService.ValidateDiscountAsync(discount, customer))
                        (best, bestAmount) = (discount, amount);
                }
            }
            return (price, price - bestAmount, bestAmount, best == null ? [] : [best]);
        }

        /// <summary>
        /// Returns the stored adjustment even when it is a percentage or the value is tied to
        /// another product; the platform takes that percentage of the product price, or the
        /// associated product's price times its quantity.
        /// </summary>
        public virtual Task<decimal> GetProductAttributeValuePriceAdjustmentAsync(Product product, ProductAttributeValue value, Customer customer, Store store,
            decimal? productPrice = null, int quantity = 1) => Task.FromResult(value.PriceAdjustment);

        /// <summary>
        /// Math.Round here rounds halves to even, so 2.345 gives 2.34, and ignores the currency's
        /// rounding type that the platform applies.
        /// </summary>
        public virtual Task<decimal> RoundPriceAsync(decimal value) => Task.FromResult(Math.Round(value, 2));
    }
}
