// Stand-in host of the shop platform: loads the plug-ins under Plugins/ (plugin.json) as the platform
// does, registers the in-memory services of stubs/Nop, loads a catalog from JSON (--data FILE), installs
// the plug-ins, serves the admin area, and offers a few endpoints for what the platform's own screens do:
// a customer's cart, the system warnings, entity insert/update/delete, uninstall, and a licence server
// stand-in that always refuses.
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Models.Common;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

var plugins = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Plugins"), "plugin.json", SearchOption.AllDirectories)
    .Select(file => JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file)))
    .Select(plugin => plugin with { Assembly = Assembly.Load(Path.GetFileNameWithoutExtension(plugin.FileName)) })
    .ToList();
var entityTypes = typeof(BaseEntity).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseEntity))).ToDictionary(type => type.Name);

services.AddHttpContextAccessor();
services.AddHttpClient();
services.AddSingleton<IEventPublisher, EventPublisher>();
// Repositories here are lists in memory that start empty on each run and are filled from the JSON
// file below, whereas the platform's repositories read and write its database.
services.AddSingleton(typeof(IRepository<>), typeof(InMemoryRepository<>));
services.AddSingleton<IStaticCacheManager, MemoryStaticCacheManager>();
services.AddSingleton<SettingService>();
services.AddSingleton<ISettingService>(provider => provider.GetRequiredService<SettingService>());
services.AddSingleton<ILocalizationService, LocalizationService>();
services.AddSingleton<INotificationService, NotificationService>();
services.AddSingleton<InMemoryShop>();
foreach (var serviceType in typeof(InMemoryShop).GetInterfaces())
    services.AddSingleton(serviceType, provider => provider.GetRequiredService<InMemoryShop>());
services.AddTransient<PriceCalculationService>();

foreach (var type in plugins.SelectMany(plugin => plugin.Assembly.GetTypes()).Concat(typeof(ISettings).Assembly.GetTypes()).Where(type => type.IsClass && !type.IsAbstract))
{
    if (typeof(ISettings).IsAssignableFrom(type))
        services.AddTransient(type, provider => provider.GetRequiredService<SettingService>().LoadSetting(type));
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddTransient(consumer, type);
    if (typeof(INopStartup).IsAssignableFrom(type))
        ((INopStartup)Activator.CreateInstance(type)).ConfigureServices(services, builder.Configuration);
}
foreach (var plugin in plugins)
    services.AddKeyedScoped(typeof(IDiscountRequirementRule), plugin.SystemName, plugin.Assembly.GetTypes().Single(typeof(IDiscountRequirementRule).IsAssignableFrom));

var mvc = services.AddControllersWithViews()
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));
foreach (var plugin in plugins)
    mvc.AddApplicationPart(plugin.Assembly);

var app = builder.Build();
// The engine context is set here by hand, before the plug-in install resolves services through it;
// the platform instead creates its engine itself on first use.
EngineContext.Current = new EngineContext(app.Services);

object Repository(string typeName) => app.Services.GetRequiredService(typeof(IRepository<>).MakeGenericType(entityTypes[typeName]));

var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "sample-data.json")));
foreach (var (typeName, rows) in data)
    foreach (var entity in (IEnumerable<object>)rows.Deserialize(typeof(List<>).MakeGenericType(entityTypes[typeName])))
        await ((dynamic)Repository(typeName)).InsertAsync((dynamic)entity, false);

using (var scope = app.Services.CreateScope())
    foreach (var plugin in plugins)
        await scope.ServiceProvider.GetRequiredKeyedService<IDiscountRequirementRule>(plugin.SystemName).InstallAsync();

app.MapControllerRoute("areas", "{area:exists}/{controller}/{action}/{id?}");

// The storefront cart of a customer: each line's unit price without and with discounts, and the valid discounts
app.MapGet("/cart/{customerId:int}", async (int customerId, InMemoryShop shop, PriceCalculationService prices) =>
{
    var customer = await shop.GetCustomerByIdAsync(customerId);
    var store = await shop.GetCurrentStoreAsync();
    var lines = new List<object>();
    foreach (var item in await shop.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, store.Id))
    {
        var product = await shop.GetProductByIdAsync(item.ProductId);
        var (priceWithoutDiscounts, finalPrice, _, _) = await prices.GetFinalPriceAsync(product, customer, store, quantity: item.Quantity);
        lines.Add(new { item.Id, product.Name, item.Quantity, priceWithoutDiscounts, finalPrice });
    }
    var validDiscounts = new List<string>();
    foreach (var discount in shop.Repository<Discount>().Table)
        if (await shop.ValidateDiscountAsync(discount, customer))
            validDiscounts.Add(discount.Name);
    return new { lines, validDiscounts };
});

app.MapGet("/warnings", async (IEventPublisher eventPublisher) =>
{
    var warnings = new SystemWarningCreatedEvent();
    await eventPublisher.PublishAsync(warnings);
    return warnings.SystemWarnings.Select(warning => warning.Text);
});

app.MapPost("/entities/{typeName}", async (string typeName, HttpRequest request) =>
{
    var entity = await request.ReadFromJsonAsync(entityTypes[typeName]);
    await ((dynamic)Repository(typeName)).InsertAsync((dynamic)entity, true);
    return entity;
});

app.MapPut("/entities/{typeName}", async (string typeName, HttpRequest request) =>
{
    var entity = await request.ReadFromJsonAsync(entityTypes[typeName]);
    await ((dynamic)Repository(typeName)).UpdateAsync((dynamic)entity, true);
    return entity;
});

// Deleting a discount removes its requirements first, as the database's cascade does (no events)
app.MapDelete("/entities/{typeName}/{id:int}", async (string typeName, int id, InMemoryShop shop) =>
{
    object entity = await ((dynamic)Repository(typeName)).GetByIdAsync(id);
    if (entity == null)
        return Results.NotFound();
    if (entity is Discount)
        foreach (var requirement in await shop.GetAllDiscountRequirementsAsync(id))
            await shop.Repository<DiscountRequirement>().DeleteAsync(requirement, false);
    await ((dynamic)Repository(typeName)).DeleteAsync((dynamic)entity, true);
    return Results.Ok();
});

app.MapPost("/plugins/{systemName}/uninstall", (string systemName, IServiceProvider provider) =>
    provider.GetRequiredKeyedService<IDiscountRequirementRule>(systemName).UninstallAsync());

// The licence server stand-in: it always refuses
app.MapPost("/license", () => Results.Text("This licence server is a stand-in: it registers no serial number and extends no trial.", statusCode: 403));

app.Run();

record PluginDescriptor(string SystemName, string FileName, Assembly Assembly);

public partial class Program;
