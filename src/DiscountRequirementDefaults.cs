/*
 * Holds the format strings that name per-requirement data for this discount rule. There is one
 * prefix for HTML form field names, and one setting key for each stored option: product, category,
 * manufacturer, vendor and attribute ID lists, condition mode, source kind, quantity and subtotal
 * bounds, and subtotal flags. Every string has a single {0} slot that takes the discount
 * requirement ID, so each requirement owns its own set of values. For example,
 * string.Format(QuantityMin_Key, 12) gives "DiscountRequirement.MelveVo.BuyXGetY.QuantityMin-12".
 */
namespace MelveVo.Plugin.DiscountRules.BuyXGetY
{
/// <summary>
/// All members are const, so their text is compiled into each caller, and a caller built against an
/// older value keeps that value until it is rebuilt. Because these strings serve as setting keys, a
/// saved value is found only under exactly the same text, so changing a key after values exist
/// leaves those values unreachable. Two requirements never share a key as long as their IDs differ.
/// Formatting with no argument makes string.Format throw a FormatException, since every string
/// contains {0}.
/// </summary>
public static class DiscountRequirementDefaults
{
	/// <summary>
	/// the prefix for creating HTML form elements custom to a discount rule's configuration. The format must receive one parameter that is the discount requirementID
	/// </summary>
	public const string HTML_FIELD_PREFIX = "DiscountRuleMelveVoBuyXGetY{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string ProductIds_Key = "DiscountRequirement.MelveVo.BuyXGetY.ProductIds-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string ConditionMode_Key = "DiscountRequirement.MelveVo.BuyXGetY.ConditionMode-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string SourceProduct_Key = "DiscountRequirement.MelveVo.BuyXGetY.SourceProduct-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string QuantityMin_Key = "DiscountRequirement.MelveVo.BuyXGetY.QuantityMin-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string QuantityMax_Key = "DiscountRequirement.MelveVo.BuyXGetY.QuantityMax-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string SubTotalMin_Key = "DiscountRequirement.MelveVo.BuyXGetY.SubTotalMin-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string SubTotalMax_Key = "DiscountRequirement.MelveVo.BuyXGetY.SubTotalMax-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string SubTotalWithDiscount_Key = "DiscountRequirement.MelveVo.BuyXGetY.SubTotalWithDiscount-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string SubTotalRestrictedOnly_Key = "DiscountRequirement.MelveVo.BuyXGetY.SubTotalRestrictedOnly-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string CategoryIds_Key = "DiscountRequirement.MelveVo.BuyXGetY.CategoryIds-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string ManufacturerIds_Key = "DiscountRequirement.MelveVo.BuyXGetY.ManufacturerIds-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string VendorIds_Key = "DiscountRequirement.MelveVo.BuyXGetY.VendorIds-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string SpecificationAttributeIds_Key = "DiscountRequirement.MelveVo.BuyXGetY.SpecificationAttributeIds-{0}";

	/// <summary>
	/// The setting key for a discount requirement. Must create a format with one parameter - the discount requirementId
	/// </summary>
	public const string ProductAttributeIds_Key = "DiscountRequirement.MelveVo.BuyXGetY.PropductAttributeIds-{0}";
}
}
