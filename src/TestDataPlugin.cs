using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY;

/// <summary>
/// The licence client: the licence's status and messages, and the exchanges with the licence server at the
/// address of the host's setting "LicenseServer:Url". Only the server's answer grants a licence or a trial.
/// </summary>
public class TestDataPlugin
{
    private readonly IConfiguration _configuration;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly List<string> _errors = [];
    private LicenseStatus? _status;
    private DateTime? _trialPeriodEnd;
    private string _debug = string.Empty;

    public TestDataPlugin(IConfiguration configuration, IHttpClientFactory httpClientFactory, ILocalizationService localizationService, ISettingService settingService, IStoreContext storeContext)
    {
        _configuration = configuration;
        _httpClientFactory = httpClientFactory;
        _localizationService = localizationService;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    private record LicenseAnswer(LicenseStatus Status, DateTime? TrialPeriodEnd);

    /// <returns>The status the licence server gave; Unregistered until it gives one</returns>
    public Task<LicenseStatus> GetLicenseStatusAsync()
    {
        return Task.FromResult(_status ?? LicenseStatus.Unregistered);
    }

    /// <returns>The message to show while the licence is not registered, else null</returns>
    public async Task<string> GetMessageAboutLicenceAsync()
    {
        var status = await GetLicenseStatusAsync();
        return status == LicenseStatus.Registered ? null : string.Format(await _localizationService.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.LicenseMessage"), status);
    }

    public async Task<string> GetStoreUrlAsync()
    {
        return (await _storeContext.GetCurrentStoreAsync()).Url;
    }

    public DateTime? GetTrialPeriodEnd()
    {
        return _trialPeriodEnd;
    }

    public bool HasErrors()
    {
        return _errors.Count > 0;
    }

    public IList<string> GetErrors()
    {
        return _errors;
    }

    /// <returns>The last exchange with the licence server</returns>
    public string GetDebug()
    {
        return _debug;
    }

    /// <summary>
    /// Asks the licence server to register the saved serial number; without one there is nothing to ask
    /// </summary>
    public async Task RefreshRegisterAsync()
    {
        var settings = await _settingService.LoadSettingAsync<DicountRuleBuyXGetYSettings>();
        if (!string.IsNullOrEmpty(settings.SerialNumber))
            await AskLicenseServerAsync("register", settings.SerialNumber);
    }

    /// <returns>Whether the licence server extended the trial period</returns>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        var settings = await _settingService.LoadSettingAsync<DicountRuleBuyXGetYSettings>();
        return await AskLicenseServerAsync("renewtrial", settings.SerialNumber);
    }

    private async Task<bool> AskLicenseServerAsync(string action, string serialNumber)
    {
        _errors.Clear();
        var url = _configuration["LicenseServer:Url"];
        var request = new { action, serialNumber, storeUrl = await GetStoreUrlAsync() };
        _debug = $"POST {url} {JsonSerializer.Serialize(request)}";
        try
        {
            using var response = await _httpClientFactory.CreateClient().PostAsJsonAsync(url, request);
            var body = await response.Content.ReadAsStringAsync();
            _debug += $"{Environment.NewLine}{(int)response.StatusCode} {body}";
            if (!response.IsSuccessStatusCode)
            {
                _errors.Add(string.Format(await _localizationService.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.LicenseRefused"), (int)response.StatusCode, body));
                return false;
            }

            var answer = JsonSerializer.Deserialize<LicenseAnswer>(body, JsonSerializerOptions.Web);
            (_status, _trialPeriodEnd) = (answer.Status, answer.TrialPeriodEnd);
            return true;
        }
        catch (HttpRequestException exception)
        {
            _debug += $"{Environment.NewLine}{exception.Message}";
            _errors.Add(string.Format(await _localizationService.GetResourceAsync("Plugins.DiscountRules.BuyXGetY.LicenseServerUnreachable"), exception.Message));
            return false;
        }
    }
}
