/*
 * Runs the application in memory for the tests and wraps its requests in helpers. ConfigureWebHost
 * sends every HttpClient made by the client factory through the test server, so outgoing calls
 * such as the licence requests land in the same app. The other helpers prefix the plugin
 * controller's route, post forms, read the redirect that creates a discount, save requirement
 * settings and read a customer's cart as JSON.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuyXGetY.Tests;

/// <summary>The stand-in host in-process; its licence server address reaches the host itself.</summary>
public class Host : WebApplicationFactory<Program>
{
    /// <summary>
    /// Admin-area route of the plugin's settings controller; action names are appended to it.
    /// </summary>
    public const string Controller = "/Admin/DicountRuleBuyXGetYSettings/";

    /// <summary>
    /// The handler is built from the in-memory server whatever host name a request names, so these
    /// calls stay in the process.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureTestServices(services => services.ConfigureHttpClientDefaults(client => client.ConfigurePrimaryHttpMessageHandler(() => Server.CreateHandler())));

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// The key is a format string whose placeholder takes the requirement id, which defaults to 0.
    /// </summary>
    public Task<T> SettingAsync<T>(string key, int requirementId = 0) => Get<ISettingService>().GetSettingByKeyAsync<T>(string.Format(key, requirementId));

    /// <summary>
    /// Each value goes through Convert.ToString, so true is posted as "True" and a null as an empty
    /// string.
    /// </summary>
    public Task<HttpResponseMessage> PostAsync(string url, params (string Name, object Value)[] form) =>
        CreateClient().PostAsync(url, new FormUrlEncodedContent(form.Select(field => KeyValuePair.Create(field.Name, Convert.ToString(field.Value) ?? ""))));

    /// <summary>
    /// Returns the body whatever the status code.
    /// </summary>
    public async Task<string> PostPageAsync(string action, params (string, object)[] form) => await (await PostAsync(Controller + action, form)).Content.ReadAsStringAsync();

    /// <summary>Creates a discount on the configuration page; returns the ids in its redirect.</summary>
    public async Task<(int DiscountId, int RequirementId)> CreateDiscountAsync(int percent)
    {
        // Redirects are not followed, so the Location header stays readable.
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await client.PostAsync(Controller + "Configure", new FormUrlEncodedContent(new Dictionary<string, string> { ["DiscountPercent"] = $"{percent}", ["btncreatediscount"] = "" }));
        // A Location ending in ?discountId=4&discountRequirementId=9 yields (4, 9); a response
        // without a redirect, such as a refused percent, throws here.
        var query = System.Web.HttpUtility.ParseQueryString(response.Headers.Location!.OriginalString.Split('?')[1]);
        return (int.Parse(query["discountId"]!), int.Parse(query["discountRequirementId"]!));
    }

    /// <summary>
    /// The two ids come first, then the caller's fields.
    /// </summary>
    public Task<HttpResponseMessage> SaveRequirementAsync(int discountId, int requirementId, params (string, object)[] fields) =>
        PostAsync(Controller + "ConfigureDiscount", [("discountId", discountId), ("discountRequirementId", requirementId), .. fields]);

    public async Task<JsonElement> CartAsync(int customerId) => await CreateClient().GetFromJsonAsync<JsonElement>($"/cart/{customerId}");

    /// <summary>
    /// True only when the cart's validDiscounts array holds exactly this name.
    /// </summary>
    public async Task<bool> IsValidAsync(int customerId, string discountName) =>
        (await CartAsync(customerId)).GetProperty("validDiscounts").EnumerateArray().Any(name => name.GetString() == discountName);

    /// <summary>
    /// The tests use POST to add an entity and PUT to change one.
    /// </summary>
    public Task<HttpResponseMessage> SendEntityAsync(HttpMethod method, string type, object entity) =>
        CreateClient().SendAsync(new HttpRequestMessage(method, $"/entities/{type}") { Content = JsonContent.Create(entity) });
}
