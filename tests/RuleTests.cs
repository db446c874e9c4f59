/*
 * Checks the rule as the storefront applies it to customer 1's cart, and checks that the event
 * consumers clean up settings and caches. RuleOnCartTests follows one discount while the cart
 * changes; RuleTests shares one RuleHost across all its cases and, for each case, overwrites that
 * discount's requirement and asks whether the discount is valid. ConsumerTests fills a cache
 * entry, triggers a change through the entities endpoint or the event publisher and then expects
 * the entry gone.
 */
using System.Net.Http.Json;
using System.Text.Json;
using MelveVo.Plugin.DiscountRules.BuyXGetY;
using Nop.Core.Caching;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Events;

namespace BuyXGetY.Tests;

/// <summary>The rule on a customer's cart, as the storefront cart shows it.</summary>
public class RuleOnCartTests : IDisposable
{
    private readonly Host _host = new();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task DiscountOnYHoldsWhileTheCartHasTwoX()
    {
        var (discountId, requirementId) = await _host.CreateDiscountAsync(10);
        // The discount applies to product 2, the Cap, while the requirement counts product 1, the
        // Shirt, needing at least two in the cart.
        await _host.SendEntityAsync(HttpMethod.Post, "DiscountProductMapping", new { DiscountId = discountId, ProductId = 2 });
        await _host.SaveRequirementAsync(discountId, requirementId, ("conditionModeId", 0), ("sourceProductId", 0), ("productIds", "1"), ("quantityMin", 2));

        // Customer 1 holds two Shirts, so the Cap on the second line drops from 20 to 18 by the
        // 10% discount.
        Assert.Equal(18m, (await _host.CartAsync(1)).GetProperty("lines")[1].GetProperty("finalPrice").GetDecimal());
        Assert.True(await _host.IsValidAsync(1, "Buy X Get Y 10%"));

        // Updating cart item 1 to a quantity of one leaves a single Shirt, below the minimum of
        // two.
        await _host.SendEntityAsync(HttpMethod.Put, "ShoppingCartItem", new { Id = 1, CustomerId = 1, StoreId = 1, ProductId = 1, Quantity = 1, ShoppingCartType = 1 });

        // The next cart read already sees the change: the Cap is back at its full 20.
        Assert.Equal(20m, (await _host.CartAsync(1)).GetProperty("lines")[1].GetProperty("finalPrice").GetDecimal());
        Assert.False(await _host.IsValidAsync(1, "Buy X Get Y 10%"));
    }
}

/// <summary>A 10% discount with this rule, mapped to the cap as another 20% discount is.</summary>
public class RuleHost : Host, IAsyncLifetime
{
    /// <summary>
    /// Ids of the 10% discount and of the requirement that every case in RuleTests overwrites.
    /// </summary>
    public (int DiscountId, int RequirementId) Discount { get; private set; }

    public async Task InitializeAsync()
    {
        Discount = await CreateDiscountAsync(10);
        // A second, 20% discount on the Cap, which makes the Cap's discounted price 16.
        var other = await (await SendEntityAsync(HttpMethod.Post, "Discount", new { Name = "Cap 20%", IsActive = true, UsePercentage = true, DiscountPercentage = 20, DiscountType = 2 }))
            .Content.ReadFromJsonAsync<JsonElement>();
        await SendEntityAsync(HttpMethod.Post, "DiscountProductMapping", new { Discount.DiscountId, ProductId = 2 });
        await SendEntityAsync(HttpMethod.Post, "DiscountProductMapping", new { DiscountId = other.GetProperty("id").GetInt32(), ProductId = 2 });
    }

    /// <summary>
    /// Nothing to release at the async stage.
    /// </summary>
    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;
}

/// <summary>
/// The rule's branches on customer 1's cart: 2 × Shirt (10; category 1, manufacturer 1, vendor 1, Red, size L)
/// and 1 × Cap (20, 16 with the other discount; category 2, vendor 2, Blue).
/// </summary>
public class RuleTests(RuleHost host) : IClassFixture<RuleHost>
{
    /// <summary>
    /// Indexed by sourceProductId, so each case posts its ids under the list that source reads.
    /// </summary>
    private static readonly string[] Lists = ["productIds", "categoryIds", "manufacturerIds", "vendorIds", "specificationAttributeIds", "productAttributeIds"];

    private async Task<bool> IsValidAsync(params (string, object)[] fields)
    {
        // A refused save would leave the previous case's settings in place, so success is asserted
        // first.
        Assert.True((await host.SaveRequirementAsync(host.Discount.DiscountId, host.Discount.RequirementId, fields)).IsSuccessStatusCode);
        return await host.IsValidAsync(1, "Buy X Get Y 10%");
    }

    /// <summary>
    /// Product 3 is not in the cart, while "1 # shirt" adds the Shirt once the comment is dropped;
    /// category 1, manufacturer 1 and vendor 2 each match an item; "1[blue]" matches the Cap's Blue
    /// despite the case, Green matches nothing and a bare 1 accepts any value; size S misses the
    /// Shirt's L while "L|XL" hits it. In Exclude mode, excluding both products leaves no item,
    /// while excluding the Shirt leaves the Cap.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "3", false)]
    [InlineData(0, 0, "3\n1 # shirt", true)]
    [InlineData(0, 1, "1", true)]
    [InlineData(0, 1, "3", false)]
    [InlineData(0, 2, "1", true)]
    [InlineData(0, 3, "2", true)]
    [InlineData(0, 4, "1[blue]", true)]
    [InlineData(0, 4, "1[Green]", false)]
    [InlineData(0, 4, "1", true)]
    [InlineData(0, 5, "1[S]", false)]
    [InlineData(0, 5, "1[L|XL]", true)]
    [InlineData(1, 0, "1\n2", false)]
    [InlineData(1, 0, "1", true)]
    public async Task ItemsQualifyBySourceAndCondition(int conditionModeId, int sourceProductId, string ids, bool valid)
    {
        Assert.Equal(valid, await IsValidAsync(("conditionModeId", conditionModeId), ("sourceProductId", sourceProductId), (Lists[sourceProductId], ids)));
    }

    /// <summary>
    /// With only the Shirt listed, the quantity is 2 and the subtotal 2 × 10 = 20, and both edges
    /// hold inclusively. Counting the whole cart gives 20 + 20 = 40 without discounts and 20 + 16 =
    /// 36 with them, so a minimum of 40 fails once discounts count, while a maximum of 36 holds.
    /// </summary>
    [Theory]
    [InlineData("quantityMin", 2, true, false, true)]
    [InlineData("quantityMin", 3, true, false, false)]
    [InlineData("quantityMax", 2, true, false, true)]
    [InlineData("quantityMax", 1, true, false, false)]
    [InlineData("subTotalMin", 20, true, false, true)]
    [InlineData("subTotalMin", 21, true, false, false)]
    [InlineData("subTotalMax", 20, true, false, true)]
    [InlineData("subTotalMax", 19, true, false, false)]
    [InlineData("subTotalMin", 40, false, false, true)]
    [InlineData("subTotalMin", 40, false, true, false)]
    [InlineData("subTotalMax", 36, false, true, true)]
    public async Task BoundsHoldAtTheirEdgesOnTheChosenSubtotal(string bound, decimal value, bool restrictedOnly, bool withDiscount, bool valid)
    {
        Assert.Equal(valid, await IsValidAsync(("conditionModeId", 0), ("sourceProductId", 0), ("productIds", "1"), (bound, value),
            ("subTotalRestrictedOnly", restrictedOnly), ("subTotalWithDiscount", withDiscount)));
    }
}

/// <summary>Clean-up and cache clearing by the event consumers.</summary>
public class ConsumerTests : IDisposable
{
    /// <summary>
    /// Cache key of the rule's restricted items, which catalog and requirement changes must clear.
    /// </summary>
    private const string RuleKey = "MelveVo.DiscountRules.BuyXGetY.DiscountRequirement.RestrictedItems";
    private readonly Host _host = new();

    public void Dispose() => _host.Dispose();

    private async Task AssertClearedAsync(string key, Func<Task> change)
    {
        var cache = _host.Get<IStaticCacheManager>();
        // Stores true only on a miss, since the factory runs only when the key is absent.
        await cache.GetAsync(new CacheKey(key), () => Task.FromResult(true));
        await change();
        // Reading again with a factory that gives false returns false only if the change removed
        // the entry; the key serves as the failure message.
        Assert.False(await cache.GetAsync(new CacheKey(key), () => Task.FromResult(false)), key);
    }

    [Fact]
    public async Task DeletingADiscountRemovesTheSettingsOfItsRequirementsOnly()
    {
        var first = await _host.CreateDiscountAsync(10);
        var second = await _host.CreateDiscountAsync(20);
        // Both requirements get the same product list, so the second one's setting shows what
        // survives.
        foreach (var (discountId, requirementId) in new[] { first, second })
            await _host.SaveRequirementAsync(discountId, requirementId, ("conditionModeId", 0), ("sourceProductId", 0), ("productIds", "1"));

        // Deleting the first discount through the entities endpoint must also clear the rule's
        // cache.
        await AssertClearedAsync(RuleKey, () => _host.CreateClient().DeleteAsync($"/entities/Discount/{first.DiscountId}"));

        Assert.Null(await _host.SettingAsync<string>(DiscountRequirementDefaults.ProductIds_Key, first.RequirementId));
        Assert.Null(await _host.SettingAsync<int?>(DiscountRequirementDefaults.ConditionMode_Key, first.RequirementId));
        // The second discount's requirement keeps its list.
        Assert.Equal("1", await _host.SettingAsync<string>(DiscountRequirementDefaults.ProductIds_Key, second.RequirementId));
    }

    [Fact]
    public async Task DeletingOrUpdatingARequirementOfThisRuleClearsItsDataAndCache()
    {
        var (_, requirementId) = await _host.CreateDiscountAsync(10);
        // An update naming this rule's system name, with the group created just before the
        // requirement as its parent.
        var requirement = new { Id = requirementId, DiscountId = 1, ParentId = requirementId - 1, DiscountRequirementRuleSystemName = "MelveVo.DiscountRules.BuyXGetY" };
        var settings = _host.Get<Nop.Services.Configuration.ISettingService>();
        // A setting keyed by the requirement id, written straight through the setting service.
        await settings.SetSettingAsync($"DiscountRequirement.XProductIds-{requirementId}", "1");

        // Updating the requirement clears the cache, and so does deleting it.
        await AssertClearedAsync(RuleKey, () => _host.SendEntityAsync(HttpMethod.Put, "DiscountRequirement", requirement));
        await AssertClearedAsync(RuleKey, () => _host.CreateClient().DeleteAsync($"/entities/DiscountRequirement/{requirementId}"));

        // After the update and the delete, the setting keyed by the requirement id is gone.
        Assert.Null(await settings.GetSettingAsync($"DiscountRequirement.XProductIds-{requirementId}"));
    }

    [Fact]
    public async Task CatalogPriceListAndCartEventsClearTheRulesCachePrefixes()
    {
        // Product, tier price and product specification changes clear the rule's key.
        await AssertClearedAsync(RuleKey, () => _host.SendEntityAsync(HttpMethod.Put, "Product", new { Id = 3, Name = "Mug", Price = 6, VendorId = 2 }));
        await AssertClearedAsync(RuleKey, () => _host.SendEntityAsync(HttpMethod.Post, "TierPrice", new { }));
        await AssertClearedAsync(RuleKey, () => _host.SendEntityAsync(HttpMethod.Post, "ProductSpecificationAttribute", new { ProductId = 3, SpecificationAttributeOptionId = 1 }));
        // Category and manufacturer mappings of product 3 clear that product's price cache entry.
        await AssertClearedAsync("Nop.totals.productprice.3", () => _host.SendEntityAsync(HttpMethod.Post, "ProductCategory", new { ProductId = 3, CategoryId = 1 }));
        await AssertClearedAsync("Nop.totals.productprice.3", () => _host.SendEntityAsync(HttpMethod.Post, "ProductManufacturer", new { ProductId = 3, ManufacturerId = 1 }));
        // A price list item clears the plugin's prices-by-item key.
        await AssertClearedAsync("MelveVo.DiscountRules.BuyXGetY-pricesByItem", () => _host.SendEntityAsync(HttpMethod.Post, "PriceListItem", new { }));
        // Changing customer 2's cart item clears the key that names customer 2.
        await AssertClearedAsync("MelveVo.DiscountRules.BuyXGetY.DiscountRequirement.Customer.2-1",
            () => _host.SendEntityAsync(HttpMethod.Put, "ShoppingCartItem", new { Id = 3, CustomerId = 2, StoreId = 1, ProductId = 3, Quantity = 1, ShoppingCartType = 1 }));
        // Clearing customer 1's cart through ClearShoppingCartEvent, with that customer's items,
        // clears customer 1's key.
        await AssertClearedAsync("MelveVo.DiscountRules.BuyXGetY.DiscountRequirement.Customer.1-1",
            () => _host.Get<IEventPublisher>().PublishAsync(new ClearShoppingCartEvent(_host.Get<IRepository<ShoppingCartItem>>().Table.Where(item => item.CustomerId == 1).ToList())));
    }
}
