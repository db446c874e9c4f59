/*
 * Names the kind of ID list a requirement checks, numbered 0 through 5.
 */
namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Domain
{
    public enum SourceProduct
    {
        Products,
        Categories,
        Manufacturers,
        Vendors,
        SpecificationAttribute,
        ProductAttribute
    }
}
