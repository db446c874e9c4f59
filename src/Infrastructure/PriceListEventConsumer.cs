/*
 * Clears the plugin's cached price data whenever a price list, one of its items, or one of its
 * customer or customer role links is inserted, updated or deleted. Each entity type maps to one
 * cache prefix. All three handlers for that type clear the same prefix, so they have the same
 * effect. No handler reads the event's entity, so a null entity does not stop the clear.
 */
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.PriceLists;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Events;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure;

/// <summary>
/// Twelve handlers cover four entity types with three events each.
/// </summary>
public class PriceListEventConsumer : IConsumer<EntityInsertedEvent<PriceList>>, IConsumer<EntityUpdatedEvent<PriceList>>,
IConsumer<EntityDeletedEvent<PriceList>>, IConsumer<EntityInsertedEvent<PriceListItem>>,
IConsumer<EntityUpdatedEvent<PriceListItem>>, IConsumer<EntityDeletedEvent<PriceListItem>>,
IConsumer<EntityInsertedEvent<PriceListCustomer>>, IConsumer<EntityUpdatedEvent<PriceListCustomer>>,
IConsumer<EntityDeletedEvent<PriceListCustomer>>, IConsumer<EntityInsertedEvent<PriceListCustomerRole>>,
IConsumer<EntityUpdatedEvent<PriceListCustomerRole>>, IConsumer<EntityDeletedEvent<PriceListCustomerRole>>
{
    /// <summary>
    /// Shared by every handler, and used only for prefix removal.
    /// </summary>
    private readonly IStaticCacheManager _cacheManager;

    public PriceListEventConsumer(IStaticCacheManager staticCacheManager)
    {
        _cacheManager = staticCacheManager;
    }

    /// <summary>
    /// Clears the broadest price prefix. The ByItem, ByCustomer and ByCustomerRole prefixes all
    /// start with this text, so when keys are matched by their leading text those entries are
    /// cleared too.
    /// </summary>
    public async Task HandleEventAsync(EntityInsertedEvent<PriceList> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-prices");
    }

    public async Task HandleEventAsync(EntityUpdatedEvent<PriceList> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-prices");
    }

    public async Task HandleEventAsync(EntityDeletedEvent<PriceList> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-prices");
    }

    /// <summary>
    /// Item changes clear only the "-pricesByItem" entries. Entries under the other price prefixes
    /// stay cached.
    /// </summary>
    public async Task HandleEventAsync(EntityInsertedEvent<PriceListItem> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByItem");
    }

    public async Task HandleEventAsync(EntityUpdatedEvent<PriceListItem> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByItem");
    }

    public async Task HandleEventAsync(EntityDeletedEvent<PriceListItem> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByItem");
    }

    /// <summary>
    /// Only "-pricesByCustomer" entries are cleared. "-pricesByCustomerRole" also starts with this
    /// text, so role-based entries are cleared along with it when matching is by leading text.
    /// </summary>
    public async Task HandleEventAsync(EntityInsertedEvent<PriceListCustomer> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByCustomer");
    }

    public async Task HandleEventAsync(EntityUpdatedEvent<PriceListCustomer> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByCustomer");
    }

    public async Task HandleEventAsync(EntityDeletedEvent<PriceListCustomer> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByCustomer");
    }

    /// <summary>
    /// This is the narrowest of the four prefixes, so changes to a role link clear only the
    /// role-based price entries.
    /// </summary>
    public async Task HandleEventAsync(EntityInsertedEvent<PriceListCustomerRole> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByCustomerRole");
    }

    public async Task HandleEventAsync(EntityUpdatedEvent<PriceListCustomerRole> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByCustomerRole");
    }

    public async Task HandleEventAsync(EntityDeletedEvent<PriceListCustomerRole> eventMessage)
    {
        await _cacheManager.RemoveByPrefixAsync($"{PluginDefaults.SystemName}-pricesByCustomerRole");
    }
}
