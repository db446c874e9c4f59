/*
 * Adds this plugin's entries to the admin system warning list whenever that list is built. The
 * handler makes two independent checks. First, if product price caching is enabled and any
 * discount requirement uses this plugin's rule, it adds a localized warning. Second, it adds
 * whatever licence message the injected plugin returns, unless that message is empty.
 */
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.DiscountRules.BuyXGetY;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Services.Discounts;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY;

/// <summary>
/// Represents system warning model event consumer
/// </summary>
public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    #region Fields

    private readonly CatalogSettings _catalogSettings;
    private readonly IDiscountService _discountService;
    private readonly ILocalizationService _localizationService;
    private readonly TestDataPlugin _testDataPlugin;

    #endregion

    #region Ctor

    public SystemWarningCreatedEventConsumer(TestDataPlugin testDataPlugin,
        CatalogSettings catalogSettings,
        IDiscountService discountService,
        ILocalizationService localizationService)
    {
        _testDataPlugin = testDataPlugin;
        _catalogSettings = catalogSettings;
        _discountService = discountService;
        _localizationService = localizationService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handle system warning created event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        // Both conditions must hold. Any stops at the first requirement whose rule system name
        // matches this plugin's, and an empty requirement list adds no warning.
        if (_catalogSettings.CacheProductPrices &&
            (await _discountService.GetAllDiscountRequirementsAsync(0, false)).Any(discountRequirement =>
                discountRequirement.DiscountRequirementRuleSystemName == PluginDefaults.SystemName))
        {
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = $"{PluginDefaults.SystemName}: {await _localizationService.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.Warning")}",
                DontEncode = true
            });
        }

        // This runs whether or not the first warning was added, so the list can get zero, one or
        // two entries from this handler.
        var message = await _testDataPlugin.GetMessageAboutLicenceAsync();

        // A null or empty message ends the handler here, leaving only the first warning if it was
        // added.
        if (string.IsNullOrEmpty(message))
            return;

        // Uses the same level, system-name prefix and unencoded text as the first warning.
        eventMessage.SystemWarnings
            .Add(new SystemWarningModel { Level = SystemWarningLevel.CopyrightRemovalKey, Text = $"{PluginDefaults.SystemName}: {message}", DontEncode = true });
    }

    #endregion
}
