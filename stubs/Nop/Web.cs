// Stand-in for the shop platform's web framework and admin area: base controller, attributes,
// models, validator base, model factory interfaces and system warnings. No sign-in: CheckPermission allows.
using System.ComponentModel;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Vendors;

namespace Nop.Web.Framework.Controllers
{
    /// <summary>Selects the action only when the posted form holds one of the named buttons.</summary>
    public class FormValueRequiredAttribute(params string[] submitButtonNames) : ActionMethodSelectorAttribute
    {
        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class CheckPermissionAttribute(string permissionSystemName) : Attribute
    {
        public string PermissionSystemName { get; } = permissionSystemName;
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopEntityModel
    {
        public int Id { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from the locale resources.</summary>
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
    {
        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(DisplayNameValue).Result;
    }
}

namespace Nop.Web.Framework.Validators
{
    public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel>
    {
    }

    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> errorMessage) =>
            rule.WithMessage(errorMessage.GetAwaiter().GetResult());
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// Carries only the Admin area; nopCommerce's admin base controller also carries admin
    /// authorization filters, which this one lacks, so any request reaches the actions.
    /// </summary>
    [Area("Admin")]
    public abstract class BaseAdminController : Controller
    {
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public record ProductSearchModel;

    public record CategorySearchModel;

    public record ManufacturerSearchModel;

    public record SpecificationAttributeSearchModel;

    public record ProductAttributeSearchModel;
}

namespace Nop.Web.Areas.Admin.Models.Vendors
{
    public record VendorSearchModel;
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    /// <summary>
    /// Has a single level; nopCommerce's enum also has levels such as Pass, Warning and Fail.
    /// </summary>
    public enum SystemWarningLevel
    {
        CopyrightRemovalKey
    }

    public class SystemWarningModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = [];
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IProductModelFactory
    {
        Task<ProductSearchModel> PrepareProductSearchModelAsync(ProductSearchModel searchModel);
    }

    public interface ICategoryModelFactory
    {
        Task<CategorySearchModel> PrepareCategorySearchModelAsync(CategorySearchModel searchModel);
    }

    public interface IManufacturerModelFactory
    {
        Task<ManufacturerSearchModel> PrepareManufacturerSearchModelAsync(ManufacturerSearchModel searchModel);
    }

    public interface IVendorModelFactory
    {
        Task<VendorSearchModel> PrepareVendorSearchModelAsync(VendorSearchModel searchModel);
    }

    public interface ISpecificationAttributeModelFactory
    {
        Task<SpecificationAttributeSearchModel> PrepareSpecificationAttributeSearchModelAsync(SpecificationAttributeSearchModel searchModel);
    }

    public interface IProductAttributeModelFactory
    {
        Task<ProductAttributeSearchModel> PrepareProductAttributeSearchModelAsync(ProductAttributeSearchModel searchModel);
    }
}
