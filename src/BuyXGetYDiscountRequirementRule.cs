/*
 * Decides whether a discount requirement holds for a customer's cart. CheckRequirementAsync reads
 * the requirement's own settings to choose a source (products, categories, manufacturers, vendors,
 * specification or product attributes), an id list and an include or exclude mode. It then passes
 * each cart line to MatchesAsync, which looks the product up by that source and tests it against
 * the list that ParseRestrictedItems built. The qualifying lines' quantity and a subtotal priced
 * by DiscountRulePriceCalculationService must then fall within optional inclusive bounds.
 */
using System.Text.RegularExpressions;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Domain;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Services;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY;

/// <summary>
/// The Buy X Get Y discount requirement rule: valid when the customer's cart holds items that match the
/// requirement's list (Include) or match none of it (Exclude), within its quantity and subtotal bounds
/// </summary>
public class BuyXGetYDiscountRequirementRule : BasePlugin, IDiscountRequirementRule
{
    private readonly ICategoryService _categoryService;
    private readonly ILocalizationService _localizationService;
    private readonly IManufacturerService _manufacturerService;
    private readonly IProductAttributeParser _productAttributeParser;
    private readonly IProductAttributeService _productAttributeService;
    private readonly IProductService _productService;
    private readonly ISettingService _settingService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly DiscountRulePriceCalculationService _priceCalculationService;

    public BuyXGetYDiscountRequirementRule(ICategoryService categoryService, ILocalizationService localizationService, IManufacturerService manufacturerService, IProductAttributeParser productAttributeParser, IProductAttributeService productAttributeService, IProductService productService, ISettingService settingService, IShoppingCartService shoppingCartService, ISpecificationAttributeService specificationAttributeService, DiscountRulePriceCalculationService priceCalculationService)
    {
        _categoryService = categoryService;
        _localizationService = localizationService;
        _manufacturerService = manufacturerService;
        _productAttributeParser = productAttributeParser;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _settingService = settingService;
        _shoppingCartService = shoppingCartService;
        _specificationAttributeService = specificationAttributeService;
        _priceCalculationService = priceCalculationService;
    }

    /// <summary>
    /// Reads an id list as LoadFriendlyNames does: one item a line, "id[value|value] # comment"
    /// </summary>
    private static List<RestrictedItem> ParseRestrictedItems(string ids)
    {
        // A line gives one item when it holds a number, optionally followed by bracketed values
        // (split on '|' and trimmed) and then a '#' comment; any other line is skipped. So "12
        // [red| blue ] # x" gives Id 12 with red and blue, and "7" gives Id 7 with no values. Null
        // text gives an empty list, and a number beyond int range makes int.Parse throw.
        return Regex.Matches(ids ?? string.Empty, @"^\s*(\d+)\s*(?:\[([^\]]*)\])?\s*(?:#.*)?$", RegexOptions.Multiline)
            .Select(match => new RestrictedItem { Id = int.Parse(match.Groups[1].Value), Values = match.Groups[2].Value.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) })
            .ToList();
    }

    private async Task<bool> MatchesAsync(ShoppingCartItem item, SourceProduct source, List<RestrictedItem> restrictedItems)
    {
        // An id is listed when an item has it and either no value is asked, the item names no
        // values, or one of its values equals the asked one ignoring case. So "5" accepts any
        // value of 5, while "5[Red]" accepts "red" but not "Blue".
        bool Listed(int id, string value = null) => restrictedItems.Any(restrictedItem => restrictedItem.Id == id &&
            (value == null || restrictedItem.Values.Count == 0 || restrictedItem.Values.Contains(value, StringComparer.OrdinalIgnoreCase)));

        switch (source)
        {
            // Products, categories, manufacturers and vendors are tested by id alone, so bracketed
            // values on their lines have no effect; a category or manufacturer match needs only
            // one listed mapping of the product.
            case SourceProduct.Products:
                return Listed(item.ProductId);
            case SourceProduct.Categories:
                return (await _categoryService.GetProductCategoriesByProductIdAsync(item.ProductId)).Any(mapping => Listed(mapping.CategoryId));
            case SourceProduct.Manufacturers:
                return (await _manufacturerService.GetProductManufacturersByProductIdAsync(item.ProductId)).Any(mapping => Listed(mapping.ManufacturerId));
            case SourceProduct.Vendors:
                return Listed((await _productService.GetProductByIdAsync(item.ProductId)).VendorId);
            case SourceProduct.SpecificationAttribute:
                // Here list ids are specification attribute ids and values are option names; the
                // first product option that belongs to a listed attribute, and carries a listed
                // name when names are given, makes the line match.
                foreach (var attribute in await _specificationAttributeService.GetProductSpecificationAttributesAsync(item.ProductId))
                {
                    var option = await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(attribute.SpecificationAttributeOptionId);
                    if (Listed(option.SpecificationAttributeId, option.Name))
                        return true;
                }
                return false;
            // Every other source, product attributes included, checks the values chosen in the
            // cart line's AttributesXml by their mapping's product attribute id and by their name;
            // a line with no chosen values does not match.
            default:
                foreach (var value in await _productAttributeParser.ParseProductAttributeValuesAsync(item.AttributesXml))
                {
                    var mapping = await _productAttributeService.GetProductAttributeMappingByIdAsync(value.ProductAttributeMappingId);
                    if (Listed(mapping.ProductAttributeId, value.Name))
                        return true;
                }
                return false;
        }
    }

    public async Task<DiscountRequirementValidationResult> CheckRequirementAsync(DiscountRequirementValidationRequest request)
    {
        // Each key is a format that takes the requirement id, so every requirement of a discount
        // reads its own settings.
        Task<T> GetSettingAsync<T>(string key) => _settingService.GetSettingByKeyAsync<T>(string.Format(key, request.DiscountRequirementId));

        // The source picks which id-list setting is read; a value outside the named sources falls
        // back to the product id list.
        var source = (SourceProduct)await GetSettingAsync<int>(DiscountRequirementDefaults.SourceProduct_Key);
        var restrictedItems = ParseRestrictedItems(await GetSettingAsync<string>(source switch
        {
            SourceProduct.Categories => DiscountRequirementDefaults.CategoryIds_Key,
            SourceProduct.Manufacturers => DiscountRequirementDefaults.ManufacturerIds_Key,
            SourceProduct.Vendors => DiscountRequirementDefaults.VendorIds_Key,
            SourceProduct.SpecificationAttribute => DiscountRequirementDefaults.SpecificationAttributeIds_Key,
            SourceProduct.ProductAttribute => DiscountRequirementDefaults.ProductAttributeIds_Key,
            _ => DiscountRequirementDefaults.ProductIds_Key
        }));
        var include = (ConditionMode)await GetSettingAsync<int>(DiscountRequirementDefaults.ConditionMode_Key) == ConditionMode.Include;

        var cart = await _shoppingCartService.GetShoppingCartAsync(request.Customer, ShoppingCartType.ShoppingCart, request.Store.Id);
        var qualifyingItems = new List<ShoppingCartItem>();
        foreach (var item in cart)
        {
            // A line qualifies when its match result equals the mode: in Include mode the listed
            // lines qualify, and in Exclude mode the unlisted ones. Any stored mode other than
            // Include works as Exclude.
            if (await MatchesAsync(item, source, restrictedItems) == include)
                qualifyingItems.Add(item);
        }

        // With no qualifying line the result is returned with IsValid left unset, before any price
        // or bound is read.
        if (qualifyingItems.Count == 0)
            return new DiscountRequirementValidationResult();

        var withDiscount = await GetSettingAsync<bool>(DiscountRequirementDefaults.SubTotalWithDiscount_Key);
        var subTotal = decimal.Zero;
        // The subtotal covers only the qualifying lines when that setting is on, else the whole
        // cart, and uses unit prices with or without discounts as the other setting chooses. For
        // example, lines of 2 × 10 and 1 × 5 where only the first qualifies give 20 when
        // restricted and 25 when not.
        foreach (var item in await GetSettingAsync<bool>(DiscountRequirementDefaults.SubTotalRestrictedOnly_Key) ? qualifyingItems : cart)
        {
            subTotal += item.Quantity * (withDiscount
                ? await _priceCalculationService.GetUnitPriceForSubTotalAsync(item)
                : await _priceCalculationService.GetUnitPriceWithoutDiscountAsync(item));
        }

        // Quantity always counts the qualifying lines only. An unset bound becomes the type's
        // minimum or maximum, so it never fails; set bounds are inclusive, so 3 units pass a
        // minimum and a maximum of 3. The && chain reads no further bound once one fails.
        var quantity = qualifyingItems.Sum(item => item.Quantity);
        return new DiscountRequirementValidationResult
        {
            IsValid = quantity >= (await GetSettingAsync<int?>(DiscountRequirementDefaults.QuantityMin_Key) ?? int.MinValue) &&
                quantity <= (await GetSettingAsync<int?>(DiscountRequirementDefaults.QuantityMax_Key) ?? int.MaxValue) &&
                subTotal >= (await GetSettingAsync<decimal?>(DiscountRequirementDefaults.SubTotalMin_Key) ?? decimal.MinValue) &&
                subTotal <= (await GetSettingAsync<decimal?>(DiscountRequirementDefaults.SubTotalMax_Key) ?? decimal.MaxValue)
        };
    }

    public string GetConfigurationUrl(int discountId, int? discountRequirementId)
    {
        // The requirement id is appended only when there is one: discount 7 with requirement 3
        // gives "…/ConfigureDiscount/?discountId=7&discountRequirementId=3", and a requirement not
        // yet saved gets the discount id alone.
        return $"Admin/DicountRuleBuyXGetYSettings/ConfigureDiscount/?discountId={discountId}" +
            (discountRequirementId.HasValue ? $"&discountRequirementId={discountRequirementId}" : string.Empty);
    }

    public override string GetConfigurationPageUrl()
    {
        return "Admin/DicountRuleBuyXGetYSettings/Configure";
    }

    public override async Task InstallAsync()
    {
        await _settingService.SaveSettingAsync(new DicountRuleBuyXGetYSettings());
        await InstallLocaleResources.UpdateAsync();
    }

    /// <summary>
    /// Removes the settings and exactly the keys InstallLocaleResources lists, so a resource whose
    /// key is no longer in that list is left behind.
    /// </summary>
    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<DicountRuleBuyXGetYSettings>();
        await _localizationService.DeleteLocaleResourcesAsync(InstallLocaleResources.Resources.Keys.ToList());
    }
}
