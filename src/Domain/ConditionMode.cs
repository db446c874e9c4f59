/*
 * A two-valued mode, Include (0) or Exclude (1), kept for each discount requirement.
 */
namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Domain
{
    public enum ConditionMode
    {
        Include,
        Exclude
    }
}
