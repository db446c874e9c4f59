/*
 * Exercises the plugin's admin side through HTTP requests against an in-process host: installation
 * and uninstallation, the configuration page and its save, discount creation, the debug log of
 * licence calls, the trial extension and the admin warnings. Each test builds its own Host, posts
 * forms or fetches pages through its client, then checks the rendered markup or reads settings and
 * repositories straight from the host's services. Licence calls made by the plugin reach the same
 * host, which answers them with a 403 refusal, so the licence paths tested here are the refused
 * ones.
 */
using MelveVo.Plugin.DiscountRules.BuyXGetY;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace BuyXGetY.Tests;

/// <summary>Install, the configuration page, the licence, the debug log, warnings.</summary>
public class ConfigurationTests : IDisposable
{
    /// <summary>
    /// Text the page shows when the licence server answers 403; the saving and trial-extension
    /// tests both expect it word for word.
    /// </summary>
    private const string Refusal = "The licence server refused (403): This licence server is a stand-in";
    /// <summary>
    /// xUnit creates a new instance of the class for every test, so each test gets its own host,
    /// released by Dispose.
    /// </summary>
    private readonly Host _host = new();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task InstallAtStartAndUninstallRemoveResourcesAndSettings()
    {
        var localization = _host.Get<ILocalizationService>();
        var settings = _host.Get<ISettingService>();
        // Installation runs when the host starts, so the title resource and the debug setting
        // already exist before any request.
        Assert.Equal("Buy X Get Y discount rule", await localization.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.Title"));
        Assert.NotNull(await settings.GetSettingAsync("DicountRuleBuyXGetYSettings.showDebugInfo"));

        // The response is not checked; the assertions that follow are what show uninstall ran.
        await _host.CreateClient().PostAsync("/plugins/MelveVo.DiscountRules.BuyXGetY/uninstall", null);

        // With its resource gone, the lookup falls back to the key itself.
        Assert.Equal("Plugins.DiscountRules.BuyXGetY.Title", await localization.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.Title"));
        Assert.Null(await settings.GetSettingAsync("DicountRuleBuyXGetYSettings.showDebugInfo"));
    }

    [Fact]
    public async Task ConfigurePageShowsSavedValuesAndTheLicenceMessage()
    {
        var settings = _host.Get<ISettingService>();
        // Two boolean settings are set true, one in each settings class, so exactly two boxes must
        // come out checked.
        await settings.SaveSettingAsync(new DicountRuleBuyXGetYSettings { showDebugInfo = true, SerialNumber = "S-1" });
        await settings.SaveSettingAsync(new CatalogSettings { CacheProductPrices = true });

        var page = await _host.CreateClient().GetStringAsync(Host.Controller + "Configure");

        Assert.Contains("id=\"SerialNumber\" name=\"SerialNumber\" value=\"S-1\"", page);
        // Splitting on the marker gives one piece more than it occurs, so two checked boxes give
        // three pieces.
        Assert.Equal(2, page.Split("checked=\"checked\"").Length - 1);
        // The store URL is the host's own address, the same one the licence calls go to.
        Assert.Contains("Store URL</label>: http://127.0.0.1:5000/", page);
        // Nothing has activated the licence, so the page reports it as Unregistered.
        Assert.Contains("<div class=\"alert-error\">The Buy X Get Y licence is not active (Unregistered)", page);
    }

    [Fact]
    public async Task SavingStoresTheFlagsAndShowsTheLicenceServersRefusal()
    {
        // The save button's name picks the save action; the serial is posted with spaces around
        // it.
        var page = await _host.PostPageAsync("Configure", ("CacheProductPrices", true), ("showDebugInfo", true), ("SerialNumber", " K-9 "), ("save", ""));

        var settings = _host.Get<ISettingService>();
        var saved = await settings.LoadSettingAsync<DicountRuleBuyXGetYSettings>();
        Assert.True((await settings.LoadSettingAsync<CatalogSettings>()).CacheProductPrices);
        Assert.True(saved.showDebugInfo);
        // The spaces are gone, so the serial is trimmed before it is stored.
        Assert.Equal("K-9", saved.SerialNumber);
        // Saving also contacts the licence server; its refusal and the save confirmation appear on
        // the same page.
        Assert.Contains(Refusal, page);
        Assert.Contains("<div class=\"alert-success\">The plugin has been saved.</div>", page);
    }

    [Fact]
    public async Task CreatingADiscountChecksThePercentAndOpensItsOwnRequirement()
    {
        // 0 fails the lower bound and 150 the upper; neither attempt may create a discount.
        foreach (var percent in new[] { 0, 150 })
            Assert.Contains("The discount must be more than 0% and at most 100%.", await _host.PostPageAsync("Configure", ("DiscountPercent", percent), ("btncreatediscount", "")));
        Assert.Empty(_host.Get<IRepository<Discount>>().Table);

        // A percent of 20 names the discount "Buy X Get Y 20%".
        var (discountId, requirementId) = await _host.CreateDiscountAsync(20);

        var discount = await _host.Get<IRepository<Discount>>().GetByIdAsync(discountId);
        var requirements = _host.Get<IRepository<DiscountRequirement>>();
        var requirement = await requirements.GetByIdAsync(requirementId);
        Assert.Equal(("Buy X Get Y 20%", 20m, true), (discount.Name, discount.DiscountPercentage, discount.UsePercentage));
        Assert.Equal(PluginDefaults.SystemName, requirement.DiscountRequirementRuleSystemName);
        // The rule's requirement hangs under a group requirement, which makes two requirements in
        // all.
        Assert.True((await requirements.GetByIdAsync(requirement.ParentId)).IsGroup);
        Assert.Equal(2, requirements.Table.Count());
        var page = await _host.CreateClient().GetStringAsync($"{Host.Controller}ConfigureDiscount?discountId={discountId}&discountRequirementId={requirementId}");
        // The requirement page wraps its fields in a div whose id is the rule's prefix followed by
        // the requirement id.
        Assert.Contains($"<div id=\"DiscountRuleMelveVoBuyXGetY{requirementId}\">", page);
    }

    [Fact]
    public async Task DebugLogHoldsTheLicenceExchangeOnlyWithDebugOnUntilCleared()
    {
        var client = _host.CreateClient();
        // The log is cleared first so that only this test's entries count.
        await _host.PostPageAsync("ClearLogFile");
        await _host.PostPageAsync("ExtendTrial");
        // With debug info off, the licence exchange is not logged.
        Assert.DoesNotContain("renewtrial", await client.GetStringAsync(Host.Controller + "GetLogFile"));

        await _host.Get<ISettingService>().SaveSettingAsync(new DicountRuleBuyXGetYSettings { showDebugInfo = true });
        await _host.PostPageAsync("ExtendTrial");
        var log = await client.GetStringAsync(Host.Controller + "GetLogFile");
        // With debug info on, both the request with its JSON body and the server's 403 answer are
        // logged.
        Assert.Contains("POST http://127.0.0.1:5000/license {\"action\":\"renewtrial\"", log);
        Assert.Contains("403 This licence server is a stand-in", log);

        await _host.PostPageAsync("ClearLogFile");
        // After clearing, the log reads as an empty string.
        Assert.Equal("", await client.GetStringAsync(Host.Controller + "GetLogFile"));
    }

    [Fact]
    public async Task ExtendTrialShowsTheRefusal()
    {
        var page = await _host.PostPageAsync("ExtendTrial");

        Assert.Contains(Refusal, page);
        // After a refusal no success message may appear.
        Assert.DoesNotContain("successfully extended", page);
    }

    [Fact]
    public async Task WarningsNamePriceCachingWhileARequirementExistsAndTheLicence()
    {
        await _host.Get<ISettingService>().SaveSettingAsync(new CatalogSettings { CacheProductPrices = true });
        var client = _host.CreateClient();
        var warnings = await client.GetStringAsync("/warnings");
        // Price caching alone raises no warning while no requirement of this rule exists.
        Assert.DoesNotContain("product prices are cached", warnings);
        // Warnings carry the plugin's system name as a prefix; the licence warning is present even
        // before any discount exists.
        Assert.Contains("MelveVo.DiscountRules.BuyXGetY: The Buy X Get Y licence is not active", warnings);

        // Creating a discount adds a requirement of this rule, which turns on the price-caching
        // warning.
        await _host.CreateDiscountAsync(10);

        Assert.Contains("MelveVo.DiscountRules.BuyXGetY: product prices are cached", await client.GetStringAsync("/warnings"));
    }
}
