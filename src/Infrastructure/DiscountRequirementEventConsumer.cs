/*
 * Keeps this plugin's stored settings and cache in step with changes to discount requirements that
 * use its rule. When such a requirement is deleted, the delete handler removes each setting key
 * tied to that requirement's Id and then clears the plugin's cache entries. When one is updated,
 * the update handler only clears the cache and leaves the settings in place. Both handlers do
 * nothing for a null event, a null entity, or a requirement of another rule.
 */
using MelveVo.Plugin.DiscountRules.BuyXGetY.Extentions;
using Nop.Core.Caching;
using Nop.Core.Domain.Discounts;
using Nop.Core.Events;
using Nop.Services.Configuration;
using Nop.Services.Events;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure;

public class DiscountRequirementEventConsumer : IConsumer<EntityDeletedEvent<DiscountRequirement>>, IConsumer<EntityUpdatedEvent<DiscountRequirement>>
{
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _cacheManager;

    public DiscountRequirementEventConsumer(
        ISettingService settingService,
        IStaticCacheManager staticCacheManager)
    {
        _settingService = settingService;
        _cacheManager = staticCacheManager;
    }

    /// <summary>
    /// Handle entity deleted
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(EntityDeletedEvent<DiscountRequirement> eventMessage)
    {
        // The null-conditional covers both a null event and an event without an entity, so neither
        // throws.
        var discountRequirement = eventMessage?.Entity;
        if (discountRequirement == null)
            return;

        // Requirements of other discount rules raise the same events, so this check keeps their
        // settings untouched.
        if (discountRequirement.DiscountRequirementRuleSystemName != PluginDefaults.SystemName)
            return;

        // Each key is "DiscountRequirement.", a name, "-" and the requirement Id; for Id 42 this
        // gives "DiscountRequirement.AllowRequestingProducts-42". The X and Y pairs below follow
        // the same pattern.
        await _settingService.DeleteKeyAsync($"DiscountRequirement.AllowRequestingProducts-{discountRequirement.Id}");
        await _settingService.DeleteKeyAsync($"DiscountRequirement.RequestedProductsDisplayMode-{discountRequirement.Id}");

        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.XCategoryIdsKey}-{discountRequirement.Id}");
        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.YCategoryIdsKey}-{discountRequirement.Id}");

        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.XManufacturerIdsKey}-{discountRequirement.Id}");
        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.YManufacturerIdsKey}-{discountRequirement.Id}");

        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.XProductIdsKey}-{discountRequirement.Id}");
        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.YProductIdsKey}-{discountRequirement.Id}");

        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.XSkusKey}-{discountRequirement.Id}");
        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.YSkusKey}-{discountRequirement.Id}");

        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.XSkuRegexpKey}-{discountRequirement.Id}");
        await _settingService.DeleteKeyAsync($"DiscountRequirement.{BuyXGetY.Model.ConfigurationModel.YSkuRegexpKey}-{discountRequirement.Id}");

        // The trailing dot limits the clear to keys that start with the system name and a dot, so
        // keys such as the "-prices" ones used for price lists are not matched.
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}.");
    }

    /// <summary>
    /// Handle entity updated
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(EntityUpdatedEvent<DiscountRequirement> eventMessage)
    {
        var discountRequirement = eventMessage?.Entity;
        if (discountRequirement == null)
            return;

        if (discountRequirement.DiscountRequirementRuleSystemName != PluginDefaults.SystemName)
            return;

        // Settings stay keyed by the unchanged Id, so only the cache needs clearing here.
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}.");
    }
}
