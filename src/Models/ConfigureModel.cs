/*
 * Carries the values of the plug-in's configuration page: price caching, debug logging, the serial
 * number, licence status, store URL, trial end and discount percentage, each labelled through a
 * locale resource key.
 */
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Models;

public record ConfigureModel
{
    /// <summary>
    /// Each display-name key is InstallLocaleResources' Fields prefix plus the field's name, so
    /// renaming one without the other leaves the label without its installed text.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.CacheProductPrices")]
    public bool CacheProductPrices { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.ShowDebugInfo")]
    public bool showDebugInfo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SerialNumber")]
    public string SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.LicenseStatus")]
    public LicenseStatus LicenseStatus { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.StoreUrl")]
    public string StoreUrl { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.TrialPeriodEnd")]
    public DateTime? TrialPeriodEnd { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.DiscountPercent")]
    public double DiscountPercent { get; set; }
}
