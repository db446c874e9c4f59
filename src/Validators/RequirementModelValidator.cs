using System.Text.RegularExpressions;
using FluentValidation;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Domain;
using MelveVo.Plugin.DiscountRules.BuyXGetY.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Validators;

/// <summary>
/// Represents object for the configuration model validator
/// </summary>
public class RequirementModelValidator : BaseNopValidator<RequirementModel>
{
    #region Ctor

    public RequirementModelValidator(ILocalizationService localizationService)
    {
        RuleFor(obj => obj.DiscountId)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.DiscountRules.BuyXGetY.Requirement.DiscountId.Validation"));

        //Product IDs validation
        RuleFor(x => x.ProductIds)
            .Must((x, _) =>
            {
                //When product selection is selected in Source Product Id, Product IDs is required
                return x.SourceProductId != (int)SourceProduct.Products || !string.IsNullOrWhiteSpace(x.ProductIds);
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.DiscountRules.BuyXGetY.Requirement.ProductIds.Validation"));

        RuleFor(x => x.ProductIds)
            .Must((x, _) =>
            {
                //When product selection is selected in Source Product Id, Product IDs must not match the disallowed pattern
                if (x.SourceProductId != (int)SourceProduct.Products)
                    return true;

                return !Regex.IsMatch(x.ProductIds ?? "", @"-1\b");
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.ProductIds.Validation"))
            .When(model => !string.IsNullOrWhiteSpace(model.ProductIds));


        //Category IDs validation
        RuleFor(x => x.CategoryIds)
            .Must((x, _) =>
            {
                //When category selection is selected in Source Product Id, Category IDs is required
                return x.SourceProductId != (int)SourceProduct.Categories || !string.IsNullOrWhiteSpace(x.CategoryIds);
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.DiscountRules.BuyXGetY.Requirement.CategoryIds.Validation"));

        RuleFor(x => x.CategoryIds)
            .Must((x, _) =>
            {
                //When category selection is selected in Source Product Id, Category IDs must not match the disallowed pattern
                if (x.SourceProductId != (int)SourceProduct.Categories)
                    return true;

                return !Regex.IsMatch(x.CategoryIds ?? "", @"\b0\b");
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.CategoryIds.Validation"))
            .When(model => !string.IsNullOrWhiteSpace(model.CategoryIds));


        //Manufacturer IDs validation
        RuleFor(x => x.ManufacturerIds)
            .Must((x, _) =>
            {
                //When manufacturer selection is selected in Source Product Id, Manufacturer IDs is required
                return x.SourceProductId != (int)SourceProduct.Manufacturers || !string.IsNullOrWhiteSpace(x.ManufacturerIds);
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.DiscountRules.BuyXGetY.Requirement.ManufacturerIds.Validation"));

        RuleFor(x => x.ManufacturerIds)
            .Must((x, _) =>
            {
                //When manufacturer selection is selected in Source Product Id, Manufacturer IDs must not match the disallowed pattern
                if (x.SourceProductId != (int)SourceProduct.Manufacturers)
                    return true;

                return !Regex.IsMatch(x.ManufacturerIds ?? "", @"-1\b");
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.ManufacturerIds.Validation"))
            .When(model => !string.IsNullOrWhiteSpace(model.ManufacturerIds));


        //Vendor IDs validation
        RuleFor(x => x.VendorIds)
            .Must((x, _) =>
            {
                //When vendor selection is selected in Source Product Id, Vendor IDs is required
                return x.SourceProductId != (int)SourceProduct.Vendors || !string.IsNullOrWhiteSpace(x.VendorIds);
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.DiscountRules.BuyXGetY.Requirement.VendorIds.Validation"));

        RuleFor(x => x.VendorIds)
            .Must((x, _) =>
            {
                //When vendor selection is selected in Source Product Id, Vendor IDs must not match the disallowed pattern
                if (x.SourceProductId != (int)SourceProduct.Vendors)
                    return true;

                return !Regex.IsMatch(x.VendorIds ?? "", @"\b0\b");
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.VendorIds.Validation"))
            .When(model => !string.IsNullOrWhiteSpace(model.VendorIds));


        //Specification Attribute Ids validation
        RuleFor(x => x.SpecificationAttributeIds)
            .Must((x, _) =>
            {
                //When specification attribute selection is selected in Source Product Id, Specification Attribute Ids is required
                return x.SourceProductId != (int)SourceProduct.SpecificationAttribute || !string.IsNullOrWhiteSpace(x.SpecificationAttributeIds);
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.DiscountRules.BuyXGetY.Requirement.SpecificationAttributeIds.Validation"));

        RuleFor(x => x.SpecificationAttributeIds)
            .Must((x, _) =>
            {
                //When specification attribute selection is selected in Source Product Id, Specification Attribute Ids must not match the disallowed pattern
                if (x.SourceProductId != (int)SourceProduct.SpecificationAttribute)
                    return true;

                return !Regex.IsMatch(x.SpecificationAttributeIds ?? "", @"\b0\b");
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.Plugin.DiscountRules.BuyXGetY.Fields.SpecificationAttributeIds.Validation"))
            .When(model => !string.IsNullOrWhiteSpace(model.SpecificationAttributeIds));


        //Product Attribute Ids validation
        RuleFor(x => x.ProductAttributeIds)
            .Must((x, _) =>
            {
                //When product attribute selection is selected in Source Product Id, Product Attribute Ids is required
                return x.SourceProductId != (int)SourceProduct.ProductAttribute || !string.IsNullOrWhiteSpace(x.ProductAttributeIds);
            })
            .WithMessageAwait(localizationService.GetResourceAsync("MelveVo.DiscountRules.BuyXGetY.Requirement.ProductAttributeIds.Validation"));
    }

    #endregion
}
