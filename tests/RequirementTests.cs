/*
 * Drives the requirement settings of one discount through the admin controller: saving them,
 * reading them back on the requirement page, the refusal of bad input, the pick-list popups and
 * the friendly-name lookup. Each test creates a discount through the host, posts form fields to
 * the plugin's actions and checks the returned JSON, status code or markup. sourceProductId
 * chooses which list is read: 0 products, 1 categories, 2 manufacturers, 3 vendors, 4
 * specification attributes, 5 product attributes.
 */
using System.Net;
using MelveVo.Plugin.DiscountRules.BuyXGetY;

namespace BuyXGetY.Tests;

/// <summary>The requirement page, saving it, the popups, friendly names.</summary>
public class RequirementTests : IDisposable
{
    /// <summary>
    /// Each test gets a fresh host, since xUnit builds one instance per test.
    /// </summary>
    private readonly Host _host = new();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task SavedRequirementIsShownOnItsPage()
    {
        var (discountId, requirementId) = await _host.CreateDiscountAsync(10);

        // Mode 1 with source 3 selects vendors, so vendorIds is the list that counts; subTotalMax
        // is not sent at all.
        var response = await _host.SaveRequirementAsync(discountId, requirementId, ("conditionModeId", 1), ("sourceProductId", 3), ("quantityMin", 2), ("quantityMax", 5),
            ("subTotalMin", 12.5), ("subTotalWithDiscount", true), ("subTotalRestrictedOnly", false), ("vendorIds", "2"));

        // The answer echoes the existing requirement id, so saving updates that requirement rather
        // than creating another.
        Assert.Equal($"{{\"result\":true,\"newRequirementId\":{requirementId}}}", await response.Content.ReadAsStringAsync());
        var page = await _host.CreateClient().GetStringAsync($"{Host.Controller}ConfigureDiscount?discountId={discountId}&discountRequirementId={requirementId}");
        var prefix = $"DiscountRuleMelveVoBuyXGetY{requirementId}";
        Assert.Contains("<option selected=\"selected\" value=\"1\">Exclude</option>", page);
        Assert.Contains("<option selected=\"selected\" value=\"3\">Vendors</option>", page);
        Assert.Contains($"name=\"{prefix}.QuantityMin\" value=\"2\"", page);
        Assert.Contains($"name=\"{prefix}.QuantityMax\" value=\"5\"", page);
        // 12.5 comes back formatted with two decimals.
        Assert.Contains($"name=\"{prefix}.SubTotalMin\" value=\"12.50\"", page);
        // A bound that was not posted is shown empty.
        Assert.Contains($"name=\"{prefix}.SubTotalMax\" value=\"\"", page);
        Assert.Contains($"checked=\"checked\" data-val=\"true\" data-val-required=\"The Subtotal with discounts field is required.\" id=\"{prefix}_SubTotalWithDiscount\"", page);
        Assert.Contains($"name=\"{prefix}.VendorIds\" rows=\"3\">\n2</textarea>", page);
    }

    [Fact]
    public async Task SavingRefusesAnUnknownDiscountABadValueAndWhatTheValidatorRejects()
    {
        var (discountId, requirementId) = await _host.CreateDiscountAsync(10);

        // 999 names no discount and mode 2 is neither of the two modes; the later cases each break
        // one of the validator's list rules.
        var unknown = await _host.SaveRequirementAsync(999, requirementId, ("conditionModeId", 0), ("sourceProductId", 0), ("productIds", "1"));
        var badEnum = await _host.SaveRequirementAsync(discountId, requirementId, ("conditionModeId", 2), ("sourceProductId", 0), ("productIds", "1"));
        var emptyList = await _host.SaveRequirementAsync(discountId, requirementId, ("conditionModeId", 0), ("sourceProductId", 0), ("productIds", ""));
        var zeroCategory = await _host.SaveRequirementAsync(discountId, requirementId, ("conditionModeId", 0), ("sourceProductId", 1), ("categoryIds", "0"));
        // One bad id among valid ones is enough to reject the list.
        var minusOneProduct = await _host.SaveRequirementAsync(discountId, requirementId, ("conditionModeId", 0), ("sourceProductId", 0), ("productIds", "2\n-1"));
        var minusOneManufacturer = await _host.SaveRequirementAsync(discountId, requirementId, ("conditionModeId", 0), ("sourceProductId", 2), ("manufacturerIds", "-1"));

        // An unknown discount gives 404, while bad input gives 400.
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, badEnum.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, emptyList.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, zeroCategory.StatusCode);
        // Errors come back as a JSON array of messages, one message in each of these cases.
        Assert.Equal("{\"errors\":[\"Enter at least one product.\"]}", await emptyList.Content.ReadAsStringAsync());
        Assert.Equal("{\"errors\":[\"A category id must not be 0.\"]}", await zeroCategory.Content.ReadAsStringAsync());
        Assert.Equal("{\"errors\":[\"A product id must not be -1.\"]}", await minusOneProduct.Content.ReadAsStringAsync());
        Assert.Equal("{\"errors\":[\"A manufacturer id must not be -1.\"]}", await minusOneManufacturer.Content.ReadAsStringAsync());
        // None of the refused saves wrote the product list.
        Assert.Null(await _host.SettingAsync<string>(DiscountRequirementDefaults.ProductIds_Key, requirementId));
    }

    [Fact]
    public async Task EachPopupListsTheCatalog()
    {
        var client = _host.CreateClient();
        foreach (var (action, name) in new[] { ("ProductAddPopup", "Shirt"), ("CategoryAddPopup", "Hats"), ("ManufacturerAddPopup", "Acme"), ("VendorAddPopup", "Contoso"),
            ("SpecificationAttributeAddPopup", "Colour"), ("ProductAttributeAddPopup", "Size") })
        {
            // The target parameter names the opener's element that the popup fills.
            var page = await client.GetStringAsync($"{Host.Controller}{action}?target=list");
            // Each name is an item of the catalog the host starts with.
            Assert.Contains($"<td>{name}</td>", page);
            Assert.Contains("opener.document.getElementById(\"list\")", page);
        }
    }

    [Fact]
    public async Task FriendlyNamesOfProductsAndSpecificationAttributeValues()
    {
        // Text after # is dropped and the trailing newline adds no entry; the names are joined by
        // "; ".
        Assert.Equal("{\"text\":\"Shirt; Cap\"}", await _host.PostPageAsync("LoadFriendlyNames", ("sourceProductId", 0), ("productIds", "1\n2 # cap\n")));
        // With source 4, id 1 is the Colour attribute, and the bracketed values, split at |, are
        // shown joined by commas.
        Assert.Equal("{\"text\":\"Colour[Red,Blue]\"}", await _host.PostPageAsync("LoadFriendlyNames", ("sourceProductId", 4), ("productIds", "1[Red|Blue]")));
    }
}
