/*
 * Registers the plugin's services for dependency injection: two service classes as scoped, and a
 * scoped ZENDATRALogger built by a factory with the argument true. Configure adds nothing to the
 * pipeline.
 */
using MelveVo.Plugin.DiscountRules.BuyXGetY.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure;

public class NopStartup : INopStartup
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<DiscountRulePriceCalculationService>();
        services.AddScoped<TestDataPlugin>();
        // The lambda is used because the logger needs a constructor argument that the container
        // cannot supply.
        services.AddScoped(_ => new ZENDATRALogger(true));
    }

    public void Configure(IApplicationBuilder application)
    {
    }

    public int Order => 11;
}
