/*
 * Carries the values an admin form shows and posts back when configuring one discount requirement
 * of this rule. Each editable field takes its label from a localized resource key. The condition
 * mode and the source product each pair a selected integer ID with a select list of options for
 * the view. The quantity and subtotal bounds are nullable, while product, category, manufacturer,
 * vendor and attribute targets are each held as a single string. The nested product record adds a
 * name and a published flag to an entity ID.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Models;

public record RequirementModel
{
    #region Nested classes

    public record ProductModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public bool Published { get; set; }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Ties the form to its discount, while RequirementId picks out the requirement whose settings
    /// are being edited.
    /// </summary>
    public int DiscountId { get; set; }

    public int RequirementId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.ConditionMode")]
    public int ConditionModeId { get; set; }

    /// <summary>
    /// Holds the options to choose from, and the chosen value binds to ConditionModeId.
    /// </summary>
    public SelectList ConditionModeValues { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SourceProduct")]
    public int SourceProductId { get; set; }

    /// <summary>
    /// Holds the options offered for the source product, and the chosen value binds to
    /// SourceProductId.
    /// </summary>
    public SelectList SourceProductValues { get; set; }

    /// <summary>
    /// The nullable type lets a bound be left empty on the form instead of forcing a number.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.QuantityMin")]
    public int? QuantityMin { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.QuantityMax")]
    public int? QuantityMax { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SubTotalMin")]
    public decimal? SubTotalMin { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SubTotalMax")]
    public decimal? SubTotalMax { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SubTotalWithDiscount")]
    public bool SubTotalWithDiscount { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SubTotalRestrictedOnly")]
    public bool SubTotalRestrictedOnly { get; set; }

    /// <summary>
    /// Each target filter is stored as one string rather than as a collection of IDs.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.Products")]
    public string ProductIds { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.Categories")]
    public string CategoryIds { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.Manufacturers")]
    public string ManufacturerIds { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.Vendors")]
    public string VendorIds { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SpecificationAttributes")]
    public string SpecificationAttributeIds { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.ProductAttributes")]
    public string ProductAttributeIds { get; set; }

    #endregion
}
