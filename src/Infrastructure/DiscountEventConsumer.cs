/*
 * Reacts to a discount deletion by removing this plugin's settings for discount requirements that
 * no longer exist, then clearing cached discount-rule data. It ignores which discount was deleted.
 * Instead it loads all settings and all remaining requirements, reads a requirement ID from the
 * end of each prefixed setting's name, and deletes the settings that match no requirement.
 */
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Discounts;
using Nop.Core.Events;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure;

/// <summary>
/// Represents an event consumer cleaning up data related to this discount plugin
/// </summary>
public class DiscountEventConsumer : IConsumer<EntityDeletedEvent<Discount>>
{
    #region Constants

    /// <summary>
    /// Dynamic setting prefix
    /// </summary>
    private const string SETTING_PREFIX = "discountrequirement.melvevo.buyxgety.";

    #endregion

    #region Fields

    private readonly IDiscountService _discountService;
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;

    #endregion

    #region Ctor

    public DiscountEventConsumer(IDiscountService discountService, ISettingService settingService, IStaticCacheManager staticCacheManager)
    {
        _discountService = discountService;
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
    }

    #endregion

    #region Methods

    public async Task HandleEventAsync(EntityDeletedEvent<Discount> eventMessage)
    {
        // A null message or entity ends handling early, leaving settings and cache untouched.
        if (eventMessage?.Entity == null)
            return;

        var settings = await _settingService.GetAllSettingsAsync();
        var requirements = await _discountService.GetAllDiscountRequirementsAsync();
        // A hash set gives a constant-time ID check for each setting in the loop below.
        var requirementIds = requirements.Select(requirement => requirement.Id).ToHashSet();
        // The prefix match ignores case, and the matches are collected into a list before any
        // setting is deleted.
        foreach (var setting in settings.Where(setting => setting.Name.StartsWith(SETTING_PREFIX, StringComparison.OrdinalIgnoreCase)).ToList())
        {
            // The ID is the text after the last hyphen, so a name ending in "-15" gives 15. With
            // no hyphen, the index becomes -1 + 1 = 0, the whole name is parsed and fails, and the
            // setting is kept.
            if (!int.TryParse(setting.Name[(setting.Name.LastIndexOf('-') + 1)..], out var requirementId))
                continue;
            if (!requirementIds.Contains(requirementId)) //requirement with this ID has been deleted, remove request setting
                await _settingService.DeleteSettingAsync(setting);
        }

        //requirement settings are cached with prefix, so clear the cache by this prefix
        await _staticCacheManager.RemoveByPrefixAsync(Cache.ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);
    }

    #endregion
}
