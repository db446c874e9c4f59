/*
 * Holds the text of every locale resource key the plug-in uses, in one dictionary built from four
 * key prefixes, and writes them all through the platform's localization service. The rule class
 * installs them with UpdateAsync and deletes exactly these keys on uninstall, so a key the code
 * reads must be listed here to get its text.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY;

/// <summary>
/// The plug-in's locale resources: every key its code and views use
/// </summary>
public static class InstallLocaleResources
{
    /// <summary>
    /// Fields is Patterns with "Admin." in front, so a label key reads
    /// "Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SerialNumber", as ConfigureModel's
    /// display names expect, while the validation keys built on Patterns lack that prefix.
    /// </summary>
    private const string Patterns = "MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.";
    private const string Fields = "Admin." + Patterns;
    private const string Requirement = "MelveVo.DiscountRules.BuyXGetY.Requirement.";
    private const string Texts = "Plugins.DiscountRules.BuyXGetY.";

    /// <summary>
    /// Some texts are format strings: LicenseMessage takes the licence status, LicenseRefused the
    /// HTTP status code and then the response body, and LicenseServerUnreachable the exception
    /// message. A change to their placeholders must match the string.Format calls in TestDataPlugin
    /// that fill them.
    /// </summary>
    public static readonly Dictionary<string, string> Resources = new()
    {
        [Fields + "CacheProductPrices"] = "Cache product prices",
        [Fields + "ShowDebugInfo"] = "Write licence exchanges to the debug log",
        [Fields + "SerialNumber"] = "Serial number",
        [Fields + "LicenseStatus"] = "Licence status",
        [Fields + "StoreUrl"] = "Store URL",
        [Fields + "TrialPeriodEnd"] = "Trial period ends",
        [Fields + "DiscountPercent"] = "Discount (%)",
        [Fields + "ConditionMode"] = "Condition",
        [Fields + "SourceProduct"] = "Items by",
        [Fields + "QuantityMin"] = "Minimum quantity",
        [Fields + "QuantityMax"] = "Maximum quantity",
        [Fields + "SubTotalMin"] = "Minimum subtotal",
        [Fields + "SubTotalMax"] = "Maximum subtotal",
        [Fields + "SubTotalWithDiscount"] = "Subtotal with discounts",
        [Fields + "SubTotalRestrictedOnly"] = "Subtotal of the qualifying items only",
        [Fields + "Products"] = "Products",
        [Fields + "Categories"] = "Categories",
        [Fields + "Manufacturers"] = "Manufacturers",
        [Fields + "Vendors"] = "Vendors",
        [Fields + "SpecificationAttributes"] = "Specification attributes",
        [Fields + "ProductAttributes"] = "Product attributes",
        [Patterns + "ProductIds.Validation"] = "A product id must not be -1.",
        [Patterns + "CategoryIds.Validation"] = "A category id must not be 0.",
        [Patterns + "ManufacturerIds.Validation"] = "A manufacturer id must not be -1.",
        [Patterns + "VendorIds.Validation"] = "A vendor id must not be 0.",
        [Patterns + "SpecificationAttributeIds.Validation"] = "A specification attribute id must not be 0.",
        [Requirement + "DiscountId.Validation"] = "The discount is required.",
        [Requirement + "ProductIds.Validation"] = "Enter at least one product.",
        [Requirement + "CategoryIds.Validation"] = "Enter at least one category.",
        [Requirement + "ManufacturerIds.Validation"] = "Enter at least one manufacturer.",
        [Requirement + "VendorIds.Validation"] = "Enter at least one vendor.",
        [Requirement + "SpecificationAttributeIds.Validation"] = "Enter at least one specification attribute.",
        [Requirement + "ProductAttributeIds.Validation"] = "Enter at least one product attribute.",
        [Texts + "Title"] = "Buy X Get Y discount rule",
        [Texts + "InvalidPercent"] = "The discount must be more than 0% and at most 100%.",
        [Texts + "DiscountName"] = "Buy X Get Y {0}%",
        [Texts + "DefaultGroupName"] = "Default requirement group",
        [Texts + "LicenseMessage"] = "The Buy X Get Y licence is not active ({0}): save a serial number to register it.",
        [Texts + "LicenseRefused"] = "The licence server refused ({0}): {1}",
        [Texts + "LicenseServerUnreachable"] = "The licence server could not be reached: {0}",
        [Texts + "Save"] = "Save",
        [Texts + "Saved"] = "Saved.",
        [Texts + "CreateDiscount"] = "Create discount",
        [Texts + "ExtendTrial"] = "Extend trial",
        [Texts + "DownloadLog"] = "Download the debug log",
        [Texts + "ClearLog"] = "Clear the debug log",
        [Texts + "Pick"] = "Pick…",
        [Texts + "Select"] = "Select",
        [Texts + "Warning"] = "product prices are cached, so the Buy X Get Y discounts may be shown on stale prices; turn off caching of product prices."
    };

    /// <summary>
    /// The localization service is resolved from EngineContext when this runs, so the engine
    /// context must already be set when the plug-in is installed.
    /// </summary>
    public static Task UpdateAsync()
    {
        return EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
    }
}
