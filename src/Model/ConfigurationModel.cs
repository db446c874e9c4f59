/*
 * Holds the setting names for the X and Y sides of a requirement: category, manufacturer and
 * product id lists, SKUs and SKU patterns, in pairs that differ only by the X or Y prefix.
 */
namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Model;

/// <summary>
/// Names of the X and Y requirement settings, as "DiscountRequirement.{name}-{requirementId}"
/// </summary>
public static class ConfigurationModel
{
    public const string XCategoryIdsKey = "XCategoryIds";
    public const string YCategoryIdsKey = "YCategoryIds";
    public const string XManufacturerIdsKey = "XManufacturerIds";
    public const string YManufacturerIdsKey = "YManufacturerIds";
    public const string XProductIdsKey = "XProductIds";
    public const string YProductIdsKey = "YProductIds";
    public const string XSkusKey = "XSkus";
    public const string YSkusKey = "YSkus";
    public const string XSkuRegexpKey = "XSkuRegexp";
    public const string YSkuRegexpKey = "YSkuRegexp";
}
