/*
 * Serves the admin pages of a "buy X get Y" discount rule plugin: the plugin settings and license
 * page, log file download and clearing, trial extension, and the per-requirement editor. Configure
 * shows and saves plugin settings. CreateDiscount builds a ready discount with a group and a rule
 * requirement, then redirects to ConfigureDiscount. ConfigureDiscount reads or writes the rule's
 * options as setting entries keyed by requirement id. The add popups and LoadFriendlyNames support
 * that editor by listing catalog items and turning typed id lists into readable names. Saves clear
 * the settings cache so later reads see new values.
 */
namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Controllers;

using MelveVo.Plugin.DiscountRules.BuyXGetY.Domain;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Extentions;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Models;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Vendors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Services;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Vendors;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.Text.RegularExpressions;

/// <summary>
/// Admin controller whose actions are gated by CheckPermission: plugin management for settings, log
/// and trial actions, and discount editing for the discount and requirement actions.
/// </summary>
public class DicountRuleBuyXGetYSettingsController : BaseAdminController {
    private readonly IProductModelFactory _productModelFactory;
    private readonly ICategoryModelFactory _categoryModelFactory;
    private readonly IManufacturerModelFactory _manufacturerModelFactory;
    private readonly IVendorModelFactory _vendorModelFactory;
    private readonly ISpecificationAttributeModelFactory _specificationAttributeModelFactory;
    private readonly IProductAttributeModelFactory _productAttributeModelFactory;
    private readonly ISettingService _settingService;
    private readonly IDiscountService _discountService;
    private readonly ILocalizationService _localizationService;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly IVendorService _vendorService;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly IProductAttributeService _productAttributeService;
    private readonly INotificationService _notificationService;
    private readonly IStaticCacheManager _staticCacheManager;
    /// <summary>
    /// Source of license status, store URL, trial end, registration refresh, trial renewal, and the
    /// error and debug text shown after those calls.
    /// </summary>
    private readonly TestDataPlugin _testDataPlugin;
    /// <summary>
    /// Read once from the injected settings when the controller is built, so a change saved in this
    /// request does not affect SetLogAsync until a new controller instance is created.
    /// </summary>
    private bool _showDebugInfo;
    /// <summary>
    /// Writes the debug log and reads, names and clears the log file used by GetLogFile and
    /// ClearLogFile.
    /// </summary>
    private readonly ZENDATRALogger _logger;

    public DicountRuleBuyXGetYSettingsController(IProductModelFactory productModelFactory, ICategoryModelFactory categoryModelFactory, IManufacturerModelFactory manufacturerModelFactory, IVendorModelFactory vendorModelFactory, ISpecificationAttributeModelFactory specificationAttributeModelFactory, IProductAttributeModelFactory productAttributeModelFactory, ISettingService settingService, IDiscountService discountService, ILocalizationService localizationService, IProductService productService, ICategoryService categoryService, IManufacturerService manufacturerService, IVendorService vendorService, ISpecificationAttributeService specificationAttributeService, IProductAttributeService productAttributeService, INotificationService notificationService, IStaticCacheManager staticCacheManager, DicountRuleBuyXGetYSettings dicountRuleBuyXGetYSettings, TestDataPlugin testDataPlugin, ZENDATRALogger logger) {
        _productModelFactory = productModelFactory;
        _categoryModelFactory = categoryModelFactory;
        _manufacturerModelFactory = manufacturerModelFactory;
        _vendorModelFactory = vendorModelFactory;
        _specificationAttributeModelFactory = specificationAttributeModelFactory;
        _productAttributeModelFactory = productAttributeModelFactory;
        _settingService = settingService;
        _discountService = discountService;
        _localizationService = localizationService;
        _productService = productService;
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _vendorService = vendorService;
        _specificationAttributeService = specificationAttributeService;
        _productAttributeService = productAttributeService;
        _notificationService = notificationService;
        _staticCacheManager = staticCacheManager;
        _testDataPlugin = testDataPlugin;
        // Only the debug flag is copied from the injected settings; every other setting is loaded
        // fresh through _settingService when needed.
        _showDebugInfo = dicountRuleBuyXGetYSettings.showDebugInfo;
        _logger = logger;
    }

    /// <summary>
    /// Writes to the log only when debug output is enabled and a logger was injected; otherwise the
    /// message is dropped silently.
    /// </summary>
    private async Task SetLogAsync(string message) {
        if (_showDebugInfo && _logger != null) {
            await _logger.LogMessageAsync(message);
        }
    }

    private void ShowErrorMessage(string message, bool encode = true) {
        _notificationService.ErrorNotification(message, encode);
    }

    private void ShowSuccessMessage(string message, bool encode = true) {
        _notificationService.SuccessNotification(message, encode);
    }

    /// <summary>
    /// Builds a view path inside the plugin folder, for example "Configure" becomes
    /// PluginDefaults.Folder followed by "Views/Configure.cshtml".
    /// </summary>
    private string GetViewPath(string viewName) {
        return $"{PluginDefaults.Folder}Views/{viewName}.cshtml";
    }

    /// <summary>
    /// True only when the requirement exists, belongs to the given discount and carries this
    /// plugin's rule system name, so a requirement of another discount or another rule is rejected.
    /// A null requirement gives false instead of throwing.
    /// </summary>
    private static bool AreEqualById(DiscountRequirement discountRequirement, Discount discount) {
        return discountRequirement != null && discountRequirement.DiscountId == discount.Id && discountRequirement.DiscountRequirementRuleSystemName == PluginDefaults.SystemName;
    }

    /// <summary>
    /// Shows the license message as an error notification only when one is returned; an empty or
    /// null message adds nothing.
    /// </summary>
    private async Task SetMessageAboutLicenseAsync() {
        var message = await _testDataPlugin.GetMessageAboutLicenceAsync();

        if (!string.IsNullOrEmpty(message)) {
            ShowErrorMessage(message);
        }
    }

    /// <summary>
    /// Renders the settings page from stored values, not from any posted form, and adds license
    /// status, store URL and trial end to the model. The POST action reuses it to redisplay the
    /// page.
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure() {
        // Updates the plugin's locale resources before any text is read for the page.
        await InstallLocaleResources.UpdateAsync();

        var dicountRuleBuyXGetYSettings = await _settingService.LoadSettingAsync<DicountRuleBuyXGetYSettings>();
        var catalogSettings = await _settingService.LoadSettingAsync<CatalogSettings>();
        var model = new ConfigureModel {
            CacheProductPrices = catalogSettings.CacheProductPrices,
            showDebugInfo = dicountRuleBuyXGetYSettings.showDebugInfo,
            SerialNumber = dicountRuleBuyXGetYSettings.SerialNumber,
        };

        model.LicenseStatus = await _testDataPlugin.GetLicenseStatusAsync();
        model.StoreUrl = await _testDataPlugin.GetStoreUrlAsync();
        model.TrialPeriodEnd = _testDataPlugin.GetTrialPeriodEnd();

        await SetMessageAboutLicenseAsync();

        // The view name is the current action name plus "Ok", so for this action it resolves to
        // the view "ConfigureOk".
        return View(GetViewPath(RouteData.Values["action"] + "Ok"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure(ConfigureModel model) {
        // An invalid form falls back to the GET view, which is rebuilt from stored settings, so
        // posted values are not shown again.
        if (!ModelState.IsValid)
            return await Configure();

        var dicountRuleBuyXGetYSettings = await _settingService.LoadSettingAsync<DicountRuleBuyXGetYSettings>();
        var catalogSettings = await _settingService.LoadSettingAsync<CatalogSettings>();

        // Only the price caching flag of the catalog settings is written, leaving the other
        // catalog settings untouched.
        catalogSettings.CacheProductPrices = model.CacheProductPrices;
        await _settingService.SaveSettingAsync(catalogSettings, x => x.CacheProductPrices);


        dicountRuleBuyXGetYSettings.showDebugInfo = model.showDebugInfo;
        // A null or empty serial number is stored as an empty string; otherwise surrounding spaces
        // are trimmed, so " ABC " is stored as "ABC".
        dicountRuleBuyXGetYSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
        // After this save the cached dictionary of all settings is removed so the next settings
        // load reads the new values from storage.
        await _settingService.SaveSettingAsync(dicountRuleBuyXGetYSettings);

        //now clear settings cache
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

        // Runs after the settings are saved and the cache is cleared. Each error it reports
        // becomes a separate error notification, while the success message below is still shown.
        await _testDataPlugin.RefreshRegisterAsync();
        if (_testDataPlugin.HasErrors()) {
            foreach (var item in _testDataPlugin.GetErrors()) {
                ShowErrorMessage(item, true);
            }
        }

        var successMessage = await _localizationService.GetResourceAsync("Admin.Plugins.Saved");
        ShowSuccessMessage(successMessage);

        // Returns the GET view so the page shows the values just saved, along with the
        // notifications collected above.
        return await Configure();
    }

    /// <summary>
    /// Clears the log file and returns to the settings page. Only POST requests reach this action.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public IActionResult ClearLogFile() {
        _logger.ClearLogFile();
        return RedirectToAction("Configure", "DicountRuleBuyXGetYSettings", new { area = "Admin" });
    }


    /// <summary>
    /// Sends the log as a plain-text download named after the log file. When the logger returns no
    /// content, it redirects back to the settings page instead.
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> GetLogFile() {
        var logContent = await _logger.ReadAllBytesAsync();

        if (logContent != null) {
            var logFileName = Path.GetFileName(_logger.GetLogFilePath());
            return File(logContent, "text/plain", logFileName);
        }

        return RedirectToAction("Configure", "DicountRuleBuyXGetYSettings", new { area = "Admin" });
    }

    /// <summary>
    /// Handles the Configure form only when the create-discount button was pressed. A valid percent
    /// is inserted as an active, unlimited, percentage discount assigned to SKUs. A group
    /// requirement and this plugin's requirement under it are then added, and the admin is sent to
    /// edit that requirement.
    /// </summary>
    [HttpPost]
    [ActionName("Configure")]
    [FormValueRequired("btncreatediscount")]
    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> CreateDiscount(ConfigureModel model) {
        // Accepts only percents above 0 and at most 100: 0 and 150 are rejected with a
        // notification, while 100 is allowed.
        if (model.DiscountPercent <= 0 || model.DiscountPercent > 100) {
            var message = await _localizationService.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.InvalidPercent");
            ShowErrorMessage(message);
            return RedirectToAction("Configure", "DicountRuleBuyXGetYSettings", new { area = "Admin" });
        }

        var discount = new Discount {
            IsActive = true,
            Name = string.Format(await _localizationService.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.DiscountName"), model.DiscountPercent),
            DiscountType = DiscountType.AssignedToSkus,
            DiscountLimitation = DiscountLimitationType.Unlimited,
            DiscountPercentage = (decimal)model.DiscountPercent,
            UsePercentage = true,
        };

        // The discount must be inserted first, because its generated Id is the DiscountId of both
        // requirements below.
        await _discountService.InsertDiscountAsync(discount);

        // Top-level AND group requirement. Its rule system name holds a localized group name
        // rather than a rule name.
        var defaultGroup = new DiscountRequirement {
            DiscountId = discount.Id,
            IsGroup = true,
            InteractionType = RequirementGroupInteractionType.And,
            DiscountRequirementRuleSystemName = await _localizationService.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.DefaultGroupName")
        };

        // Inserting the group first gives it the Id that the plugin requirement uses as its
        // ParentId.
        await _discountService.InsertDiscountRequirementAsync(defaultGroup);

        var discountRequirement = new DiscountRequirement {
            DiscountId = discount.Id,
            ParentId = defaultGroup.Id,
            DiscountRequirementRuleSystemName = PluginDefaults.SystemName
        };

        await _discountService.InsertDiscountRequirementAsync(discountRequirement);

        // Passes both new ids so the editor opens on this discount's requirement rather than a
        // blank one.
        return RedirectToAction("ConfigureDiscount", "DicountRuleBuyXGetYSettings", new { area = "Admin", discountId = discount.Id, discountRequirementId = discountRequirement.Id });
    }

    /// <summary>
    /// Builds the requirement editor from settings stored under keys formatted with the requirement
    /// id. With no id, 0 is used for every key and the editor starts from whatever is stored under
    /// 0. An unknown discount throws. A requirement of another discount or rule returns a short
    /// text response instead of the view.
    /// </summary>
    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> ConfigureDiscount(int discountId, int? discountRequirementId) {
        var discount = await _discountService.GetDiscountByIdAsync(discountId);
        if (discount == null)
            throw new ArgumentException("Discount could not be loaded");

        if (discountRequirementId.HasValue) {
            var discountRequirementById = await _discountService.GetDiscountRequirementByIdAsync(discountRequirementId.Value);

            if (!AreEqualById(discountRequirementById, discount)) {
                return Content("Failed to load requirement");
            }
        }

        // Optional numeric limits are read as nullable, so a deleted key comes back as empty.
        // Flags read as bool, and id lists read as raw strings, exactly as they were saved.
        var model = new RequirementModel {
            RequirementId = discountRequirementId ?? 0,
            DiscountId = discountId,
            ConditionModeValues = await ConditionMode.Include.ToSelectListAsync(true),
            SourceProductValues = await SourceProduct.Products.ToSelectListAsync(true),
            ConditionModeId = await _settingService.GetSettingByKeyAsync<int>(string.Format(DiscountRequirementDefaults.ConditionMode_Key, discountRequirementId ?? 0)),
            SourceProductId = await _settingService.GetSettingByKeyAsync<int>(string.Format(DiscountRequirementDefaults.SourceProduct_Key, discountRequirementId ?? 0)),
            QuantityMin = await _settingService.GetSettingByKeyAsync<int?>(string.Format(DiscountRequirementDefaults.QuantityMin_Key, discountRequirementId ?? 0)),
            QuantityMax = await _settingService.GetSettingByKeyAsync<int?>(string.Format(DiscountRequirementDefaults.QuantityMax_Key, discountRequirementId ?? 0)),
            SubTotalMin = await _settingService.GetSettingByKeyAsync<decimal?>(string.Format(DiscountRequirementDefaults.SubTotalMin_Key, discountRequirementId ?? 0)),
            SubTotalMax = await _settingService.GetSettingByKeyAsync<decimal?>(string.Format(DiscountRequirementDefaults.SubTotalMax_Key, discountRequirementId ?? 0)),
            SubTotalWithDiscount = await _settingService.GetSettingByKeyAsync<bool>(string.Format(DiscountRequirementDefaults.SubTotalWithDiscount_Key, discountRequirementId ?? 0)),
            SubTotalRestrictedOnly = await _settingService.GetSettingByKeyAsync<bool>(string.Format(DiscountRequirementDefaults.SubTotalRestrictedOnly_Key, discountRequirementId ?? 0)),
            ProductIds = await _settingService.GetSettingByKeyAsync<string>(string.Format(DiscountRequirementDefaults.ProductIds_Key, discountRequirementId ?? 0)),
            CategoryIds = await _settingService.GetSettingByKeyAsync<string>(string.Format(DiscountRequirementDefaults.CategoryIds_Key, discountRequirementId ?? 0)),
            ManufacturerIds = await _settingService.GetSettingByKeyAsync<string>(string.Format(DiscountRequirementDefaults.ManufacturerIds_Key, discountRequirementId ?? 0)),
            VendorIds = await _settingService.GetSettingByKeyAsync<string>(string.Format(DiscountRequirementDefaults.VendorIds_Key, discountRequirementId ?? 0)),
            SpecificationAttributeIds = await _settingService.GetSettingByKeyAsync<string>(string.Format(DiscountRequirementDefaults.SpecificationAttributeIds_Key, discountRequirementId ?? 0)),
            ProductAttributeIds = await _settingService.GetSettingByKeyAsync<string>(string.Format(DiscountRequirementDefaults.ProductAttributeIds_Key, discountRequirementId ?? 0)),
        };

        // Prefixes form field names with the requirement id, so each requirement's inputs are
        // named distinctly; an unsaved requirement uses 0.
        ViewData.TemplateInfo.HtmlFieldPrefix = string.Format(DiscountRequirementDefaults.HTML_FIELD_PREFIX, discountRequirementId ?? 0);

        return View(GetViewPath("ConfigureDiscount.Requirements"), model);
    }

    /// <summary>
    /// Saves the editor's values and answers with JSON: NotFound for an unknown discount,
    /// BadRequest for an undefined mode or source, failed validation, or a requirement of another
    /// discount or rule. On success it returns the requirement id, which is new when none existed.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> ConfigureDiscount(int discountId, int discountRequirementId, int conditionModeId, int sourceProductId, int? quantityMin, int? quantityMax, decimal? subTotalMin, decimal? subTotalMax, bool subTotalWithDiscount, bool subTotalRestrictedOnly, string productIds, string categoryIds, string manufacturerIds, string vendorIds, string specificationAttributeIds, string productAttributeIds) {
        var discount = await _discountService.GetDiscountByIdAsync(discountId);

        if (discount == null) {
            return NotFound(new { Errors = new[] { "Discount could not be loaded" } });
        }

        // Both ids must be defined members of their enums; for example, a sourceProductId outside
        // SourceProduct is refused before anything is written.
        if (!Enum.IsDefined(typeof(ConditionMode), conditionModeId) || !Enum.IsDefined(typeof(SourceProduct), sourceProductId)) {
            return BadRequest(new { Errors = new[] { "Invalid value entered" } });
        }

        // Validates only the source type and the id list texts; the quantity and subtotal limits
        // are not part of this check.
        var validationResult = await new Validators.RequirementModelValidator(_localizationService).ValidateAsync(new RequirementModel { DiscountId = discountId, SourceProductId = sourceProductId, ProductIds = productIds, CategoryIds = categoryIds, ManufacturerIds = manufacturerIds, VendorIds = vendorIds, SpecificationAttributeIds = specificationAttributeIds, ProductAttributeIds = productAttributeIds });
        if (!validationResult.IsValid) {
            return BadRequest(new { Errors = validationResult.Errors.Select(error => error.ErrorMessage) });
        }

        var discountRequirement = await _discountService.GetDiscountRequirementByIdAsync(discountRequirementId);
        if (discountRequirement != null && !AreEqualById(discountRequirement, discount)) {
            return BadRequest(new { Errors = new[] { "A requirement can not be loaded" } });
        }

        // An id that matches no requirement creates a new one directly under the discount, with no
        // parent group. Its generated Id then keys all the settings below.
        if (discountRequirement == null) {
            discountRequirement = new DiscountRequirement {
                DiscountId = discount.Id,
                DiscountRequirementRuleSystemName = PluginDefaults.SystemName,
            };

            await _discountService.InsertDiscountRequirementAsync(discountRequirement);
        }

        //save settings
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.ConditionMode_Key, discountRequirement.Id), conditionModeId);
        // Mode and source are always stored, since both were checked against their enums above.
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.SourceProduct_Key, discountRequirement.Id), sourceProductId);

        // Each limit is stored only when it is above zero; zero, a negative value or an empty
        // value deletes the key. For example, quantityMin 0 removes the setting, so the editor
        // later reads it back as empty.
        if (quantityMin.HasValue && quantityMin.Value > 0) {
            await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.QuantityMin_Key, discountRequirement.Id), quantityMin);
        }
        else {
            await _settingService.DeleteKeyAsync(string.Format(DiscountRequirementDefaults.QuantityMin_Key, discountRequirement.Id));
        }

        if (quantityMax.HasValue && quantityMax.Value > 0) {
            await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.QuantityMax_Key, discountRequirement.Id), quantityMax);
        }
        else {
            await _settingService.DeleteKeyAsync(string.Format(DiscountRequirementDefaults.QuantityMax_Key, discountRequirement.Id));
        }

        if (subTotalMin.HasValue && subTotalMin.Value > 0) {
            await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.SubTotalMin_Key, discountRequirement.Id), subTotalMin);
        }
        else {
            await _settingService.DeleteKeyAsync(string.Format(DiscountRequirementDefaults.SubTotalMin_Key, discountRequirement.Id));
        }

        if (subTotalMax.HasValue && subTotalMax.Value > 0) {
            await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.SubTotalMax_Key, discountRequirement.Id), subTotalMax);
        }
        else {
            await _settingService.DeleteKeyAsync(string.Format(DiscountRequirementDefaults.SubTotalMax_Key, discountRequirement.Id));
        }

        // Flags and the six id lists are written every time, so the stored lists always match what
        // was posted, including empty ones.
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.SubTotalWithDiscount_Key, discountRequirement.Id), subTotalWithDiscount);
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.SubTotalRestrictedOnly_Key, discountRequirement.Id), subTotalRestrictedOnly);
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.ProductIds_Key, discountRequirement.Id), productIds);
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.CategoryIds_Key, discountRequirement.Id), categoryIds);
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.ManufacturerIds_Key, discountRequirement.Id), manufacturerIds);
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.VendorIds_Key, discountRequirement.Id), vendorIds);
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.SpecificationAttributeIds_Key, discountRequirement.Id), specificationAttributeIds);
        await _settingService.SetSettingAsync(string.Format(DiscountRequirementDefaults.ProductAttributeIds_Key, discountRequirement.Id), productAttributeIds);

        // Clears the settings cache and all cached discount rule entries so the new values take
        // effect on later reads.
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
        await _staticCacheManager.RemoveByPrefixAsync(Infrastructure.Cache.ModelCacheEventConsumer.DiscountRules_Pattern_PrefixCacheKey);

        // NewRequirementId lets the caller switch to the requirement created above when the posted
        // id matched none.
        return Json(new { Result = true, NewRequirementId = discountRequirement.Id });
    }

    /// <summary>
    /// Each popup action below prepares a fresh admin search model for one catalog type and renders
    /// the matching plugin view used to pick ids.
    /// </summary>
    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> ProductAddPopup() {
        var searchModel = await _productModelFactory.PrepareProductSearchModelAsync(new ProductSearchModel());

        return View(GetViewPath("ConfigureDiscount.ProductAddPopup"), searchModel);
    }

    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> CategoryAddPopup() {
        var searchModel = await _categoryModelFactory.PrepareCategorySearchModelAsync(new CategorySearchModel());

        return View(GetViewPath("ConfigureDiscount.CategoryAddPopup"), searchModel);
    }

    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> ManufacturerAddPopup() {
        var searchModel = await _manufacturerModelFactory.PrepareManufacturerSearchModelAsync(new ManufacturerSearchModel());

        return View(GetViewPath("ConfigureDiscount.ManufacturerAddPopup"), searchModel);
    }

    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> VendorAddPopup() {
        var searchModel = await _vendorModelFactory.PrepareVendorSearchModelAsync(new VendorSearchModel());

        return View(GetViewPath("ConfigureDiscount.VendorAddPopup"), searchModel);
    }

    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> SpecificationAttributeAddPopup() {
        var searchModel = await _specificationAttributeModelFactory.PrepareSpecificationAttributeSearchModelAsync(new SpecificationAttributeSearchModel());

        return View(GetViewPath("ConfigureDiscount.SpecificationAttributeAddPopup"), searchModel);
    }

    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> ProductAttributeAddPopup() {
        var searchModel = await _productAttributeModelFactory.PrepareProductAttributeSearchModelAsync(new ProductAttributeSearchModel());

        return View(GetViewPath("ConfigureDiscount.ProductAttributeAddPopup"), searchModel);

    }

    /// <summary>
    /// Turns the typed id list into a readable "; "-joined name string for the chosen source type.
    /// A blank list returns empty text.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Promotions.DISCOUNTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> LoadFriendlyNames(int sourceProductId, string productIds) {
        if (string.IsNullOrWhiteSpace(productIds)) {
            return Json(new { Text = string.Empty });
        }

        string result = string.Empty;

        var keys = new List<int>();

        // Maps each id to the values given in brackets after it. The keys list keeps the ids in
        // their first-seen order for the lookups below.
        Dictionary<int, IList<string>> idvalues = new Dictionary<int, IList<string>>();

        // Splits on Unix or Windows line breaks, trims each line and skips empty ones, so
        // "3\r\n\r\n 7 " yields the lines "3" and "7".
        foreach (var line in Regex.Split(productIds, "\\r?\\n").Select(x => x.Trim()).Where(x => x.Length > 0).ToList()) {
            string idText = line;
            // Anything from "#" on is dropped from the id part, so "12#note" leaves "12".
            if (idText.Contains("#")) {
                idText = idText.Substring(0, idText.IndexOf("#"));
            }

            var values = new List<string>();

            // Bracketed values are split on "|" with empty parts dropped, so "5[Red| Blue]" gives
            // id 5 with values Red and Blue.
            if (line.Contains("[") && line.Contains("]")) {
                var valuesStart = line.IndexOf("[");
                var valuesEnd = line.IndexOf("]");
                // A "[" at the very start of a line, or a "]" before the "[", yields no values.
                if (valuesStart > 0 && valuesEnd > 0 && valuesStart < valuesEnd) {
                    values = line.Substring(valuesStart + 1, valuesEnd - valuesStart - 1).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                }

                if (idText.Contains("[")) {
                    idText = idText.Substring(0, idText.IndexOf("["));
                }
            }

            // Lines whose id part is not an integer are skipped. Surrounding spaces are allowed,
            // so "12 [Red]" still parses as 12.
            if (int.TryParse(idText, out var id)) {
                if (!keys.Contains(id)) {
                    keys.Add(id);
                }

                // A repeated id merges its new values into the existing list without duplicates,
                // so "5[Red]" then "5[Red|Blue]" leaves 5 with Red and Blue.
                if (idvalues.ContainsKey(id)) {
                    foreach (var value in values) {
                        if (!idvalues[id].Contains(value)) {
                            idvalues[id].Add(value);
                        }
                    }
                }
                else {
                    idvalues.Add(id, values);
                }
            }
        }

        // A source id that matches no case leaves the result as empty text.
        switch ((SourceProduct)sourceProductId) {
            case SourceProduct.Products:
                var products = await _productService.GetProductsByIdsAsync(keys.ToArray());
                result = string.Join("; ", products.Select(p => p.Name));
                break;

            case SourceProduct.Categories:
                var categories = await _categoryService.GetCategoriesByIdsAsync(keys.ToArray());
                result = string.Join("; ", categories.Select(p => p.Name));
                break;

            // Manufacturers are loaded one at a time in key order, and ids with no match are
            // skipped.
            case SourceProduct.Manufacturers:
                var names = new List<string>();
                foreach (var id in keys) {
                    var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(id);
                    if (manufacturer != null) {
                        names.Add(manufacturer.Name);
                    }
                }

                result = string.Join("; ", names);
                break;

            case SourceProduct.Vendors:
                var vendors = await _vendorService.GetVendorsByIdsAsync(keys.ToArray());
                result = string.Join("; ", vendors.Select(p => p.Name));
                break;

            // Attribute names are followed by their collected values, so id 5 named Color with Red
            // and Blue shows as "Color[Red,Blue]".
            case SourceProduct.SpecificationAttribute:
                names = new List<string>();
                foreach (var item in keys) {
                    var attribute = await _specificationAttributeService.GetSpecificationAttributeByIdAsync(item);
                    if (attribute != null) {
                        // Every key has an entry in idvalues, because each parsed id is added to
                        // both collections together.
                        names.Add(attribute.Name + "[" + string.Join(",", idvalues[item]) + "]");
                    }
                }

                result = string.Join("; ", names);
                break;

            case SourceProduct.ProductAttribute:
                names = new List<string>();
                foreach (var item in keys) {
                    var attribute = await _productAttributeService.GetProductAttributeByIdAsync(item);
                    if (attribute != null) {
                        names.Add(attribute.Name + "[" + string.Join(",", idvalues[item]) + "]");
                    }
                }

                result = string.Join("; ", names);
                break;
        }

        return Json(new { Text = result });
    }


    /// <summary>
    /// Asks for a trial extension and then returns to the settings page.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ExtendTrial() {
        // On failure, the debug text is logged when debug output is enabled and each reported
        // error is shown. On success, a fixed success message is shown.
        if (!await _testDataPlugin.RenewTrialPeriodAsync()) {
            await SetLogAsync(_testDataPlugin.GetDebug());

            if (_testDataPlugin.HasErrors()) {
                foreach (var item in _testDataPlugin.GetErrors()) {
                    ShowErrorMessage(item, true);
                }
            }
        }
        else {
            ShowSuccessMessage("The period has been successfully extended!");
        }

        return RedirectToAction("Configure", "DicountRuleBuyXGetYSettings", new { area = "Admin" });
    }
}
