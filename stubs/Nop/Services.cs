// Stand-in for the shop platform's service library: the service interfaces the plug-in calls, and
// in-memory settings, localization, event publishing and notifications. Written from the plug-in's calls.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;

namespace Nop.Services
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Names here are the raw enum member names; the platform's version localizes them and can
        /// also leave given values out.
        /// </summary>
        public static Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct, Enum
        {
            var values = Enum.GetValues<TEnum>().Select(value => new { Id = Convert.ToInt32(value), Name = value.ToString() });
            return Task.FromResult(new SelectList(values, "Id", "Name", markCurrentAsSelected ? Convert.ToInt32(enumObj) : null));
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    /// <summary>Hands an event to every registered consumer of its type.</summary>
    public class EventPublisher : IEventPublisher
    {
        /// <summary>
        /// A consumer that throws stops the loop and the exception reaches the caller; the
        /// platform's publisher logs it and goes on to the next consumer.
        /// </summary>
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            foreach (var consumer in EngineContext.Current.ServiceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.");
    }

    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>() where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default);
        Task SetSettingAsync<T>(string key, T value);
        Task<Setting> GetSettingAsync(string key);
        Task DeleteSettingAsync(Setting setting);
        Task<IList<Setting>> GetAllSettingsAsync();
    }

    /// <summary>Settings as rows of name and text; names are lower-cased, typed settings are "class.property".</summary>
    public class SettingService(IRepository<Setting> settingRepository) : ISettingService
    {
        /// <summary>
        /// Writes every public property that has a stored row, so a read-only property or text its
        /// converter rejects throws; the platform skips properties it can't write or convert.
        /// </summary>
        public object LoadSetting(Type type)
        {
            var settings = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties())
                if (Find(Key(type, property)) is { } setting)
                    property.SetValue(settings, FromText(setting.Value, property.PropertyType));
            return settings;
        }

        public Task<T> LoadSettingAsync<T>() where T : ISettings, new() => Task.FromResult((T)LoadSetting(typeof(T)));

        public async Task SaveSettingAsync<T>(T settings) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties())
                await SetSettingAsync(Key(typeof(T), property), property.GetValue(settings));
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new()
        {
            var property = (PropertyInfo)((MemberExpression)keySelector.Body).Member;
            return SetSettingAsync(Key(typeof(T), property), property.GetValue(settings));
        }

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties())
                if (Find(Key(typeof(T), property)) is { } setting)
                    await DeleteSettingAsync(setting);
        }

        public Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default) =>
            Task.FromResult(Find(key) is { } setting ? (T)FromText(setting.Value, typeof(T)) : defaultValue);

        /// <summary>
        /// No per-store values and no cache here: each key has one value for all stores, where the
        /// platform keeps store-specific rows and caches the settings.
        /// </summary>
        public async Task SetSettingAsync<T>(string key, T value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (Find(key) is { } setting)
            {
                setting.Value = text;
                await settingRepository.UpdateAsync(setting);
            }
            else
                await settingRepository.InsertAsync(new Setting { Name = key.Trim().ToLowerInvariant(), Value = text });
        }

        public Task<Setting> GetSettingAsync(string key) => Task.FromResult(Find(key));

        public Task DeleteSettingAsync(Setting setting) => settingRepository.DeleteAsync(setting);

        public Task<IList<Setting>> GetAllSettingsAsync() => Task.FromResult<IList<Setting>>(settingRepository.Table.ToList());

        private Setting Find(string key) => settingRepository.Table.FirstOrDefault(setting => setting.Name == key.Trim().ToLowerInvariant());

        private static string Key(Type type, PropertyInfo property) => $"{type.Name}.{property.Name}".ToLowerInvariant();

        private static object FromText(string text, Type type) => TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames);
    }

    /// <summary>One language; a missing resource gives its key.</summary>
    public class LocalizationService(IRepository<LocaleStringResource> resourceRepository) : ILocalizationService
    {
        public Task<string> GetResourceAsync(string resourceKey) => Task.FromResult(Find(resourceKey)?.ResourceValue ?? resourceKey);

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            foreach (var (name, value) in resources)
            {
                if (Find(name) is { } resource)
                {
                    resource.ResourceValue = value;
                    await resourceRepository.UpdateAsync(resource);
                }
                else
                    await resourceRepository.InsertAsync(new LocaleStringResource { ResourceName = name, ResourceValue = value });
            }
        }

        public async Task DeleteLocaleResourcesAsync(IList<string> resourceNames)
        {
            foreach (var name in resourceNames)
                if (Find(name) is { } resource)
                    await resourceRepository.DeleteAsync(resource);
        }

        private LocaleStringResource Find(string name) =>
            resourceRepository.Table.FirstOrDefault(resource => string.Equals(resource.ResourceName, name, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>Keeps the notifications in TempData as "type|html", so they survive a redirect.</summary>
    public class NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory) : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        public void SuccessNotification(string message, bool encode = true) => Add("success", message, encode);

        public void ErrorNotification(string message, bool encode = true) => Add("error", message, encode);

        /// <summary>
        /// Entries here are "type|text" strings under this key; the platform serializes a list of
        /// notification objects to JSON under its own key.
        /// </summary>
        private void Add(string type, string message, bool encode)
        {
            var tempData = tempDataDictionaryFactory.GetTempData(httpContextAccessor.HttpContext);
            var notifications = tempData.Peek(TempDataKey) as string[] ?? [];
            tempData[TempDataKey] = notifications.Append($"{type}|{(encode ? WebUtility.HtmlEncode(message) : message)}").ToArray();
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermission
    {
        public static class Configuration
        {
            public const string MANAGE_PLUGINS = "Configuration.ManagePlugins";
        }

        public static class Promotions
        {
            public const string DISCOUNTS_CREATE_EDIT_DELETE = "Promotions.DiscountsCreateEditDelete";
        }
    }
}

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;

        public virtual Task InstallAsync() => Task.CompletedTask;

        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Discounts
{
    public class DiscountRequirementValidationRequest
    {
        public int DiscountRequirementId { get; set; }
        public Customer Customer { get; set; }
        public Store Store { get; set; }
    }

    public class DiscountRequirementValidationResult
    {
        public bool IsValid { get; set; }
    }

    public interface IDiscountRequirementRule : Nop.Services.Plugins.IPlugin
    {
        Task<DiscountRequirementValidationResult> CheckRequirementAsync(DiscountRequirementValidationRequest request);
        string GetConfigurationUrl(int discountId, int? discountRequirementId);
    }

    public interface IDiscountService
    {
        Task<Discount> GetDiscountByIdAsync(int discountId);
        Task InsertDiscountAsync(Discount discount);
        Task<DiscountRequirement> GetDiscountRequirementByIdAsync(int discountRequirementId);
        Task InsertDiscountRequirementAsync(DiscountRequirement discountRequirement);
        Task<IList<DiscountRequirement>> GetAllDiscountRequirementsAsync(int discountId = 0, bool topLevelOnly = false);
        Task<IList<Discount>> GetProductDiscountsAsync(int productId);
        /// <summary>
        /// Returns a bare flag here; the platform's method returns a validation result object with
        /// the outcome and its error messages.
        /// </summary>
        Task<bool> ValidateDiscountAsync(Discount discount, Customer customer);
    }
}

namespace Nop.Services.Catalog
{
    public static class NopCatalogDefaults
    {
        public const string ProductPricePrefix = "Nop.totals.productprice.{0}";
    }

    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
    }

    public interface ICategoryService
    {
        Task<IList<Category>> GetCategoriesByIdsAsync(int[] categoryIds);
        Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId);
    }

    public interface IManufacturerService
    {
        Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
        Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId);
    }

    public interface ISpecificationAttributeService
    {
        Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId);
        Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId);
        Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId);
    }

    public interface IProductAttributeService
    {
        Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId);
        Task<ProductAttributeMapping> GetProductAttributeMappingByIdAsync(int productAttributeMappingId);
    }

    public interface IProductAttributeParser
    {
        Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml);
        Task<ProductAttributeCombination> FindProductAttributeCombinationAsync(Product product, string attributesXml);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<Store> GetStoreByIdAsync(int storeId);
    }
}

namespace Nop.Services.Orders
{
    public interface IShoppingCartService
    {
        Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0, int? productId = null);
    }
}

namespace Nop.Services.Vendors
{
    /// <summary>
    /// No members in this stub, unlike the platform's vendor service.
    /// </summary>
    public interface IVendorService
    {
    }
}

namespace Nop.Services.Directory
{
    /// <summary>
    /// No members in this stub, unlike the platform's currency service.
    /// </summary>
    public interface ICurrencyService
    {
    }
}

namespace Nop.Services.PriceLists
{
    public interface IPriceListService
    {
    }
}
