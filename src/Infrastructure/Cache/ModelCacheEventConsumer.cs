using Nop.Core.Caching;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure.Cache;

/// <summary>
/// Represents cache event consumer to manage cache keys and prefixes
/// for discount rule features.
/// Handles caching keys for discount requirements, customer-specific data,
/// and discount rule application controls.
/// </summary>
public class ModelCacheEventConsumer
{
    #region Fields
    
    /// <summary>
    /// The prefix for discounts cache
    /// </summary>
    public const string DiscountRules_Pattern_PrefixCacheKey = "MelveVo.DiscountRules.BuyXGetY";
    
    /// <summary>
    /// Prefix to identify cached data related to discount requirements for a specific customer.
    /// Used to quickly find and clear cache entries when required.
    /// </summary>
    public const string DiscountRules_ByCustomerId_Prefix = "MelveVo.DiscountRules.BuyXGetY.DiscountRequirement.Customer.{0}-";

    /// <summary>
    /// Key for caching the restricted items of discount requirements.
    /// </summary>
    public static CacheKey DiscountRules_DiscountRequirement_RestrictedItems_CacheKey => new CacheKey("MelveVo.DiscountRules.BuyXGetY.DiscountRequirement.RestrictedItems");

    /// <summary>
    /// Key for caching discount requirements of a specific customer.
    /// </summary>
    public static CacheKey DiscountRules_DiscountRequirement_ByCustomerId_CacheKey => new CacheKey(DiscountRules_ByCustomerId_Prefix);

    #endregion
}
