using System;
using System.Threading.Tasks;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Extentions;

/// <summary>
/// Provides extension methods for ISettingService to manage settings.
/// </summary>
public static class SettingServiceExtension
{
    /// <summary>
    /// Deletes a setting by its key asynchronously.
    /// </summary>
    /// <param name="settingService">The setting service instance.</param>
    /// <param name="key">The key of the setting to delete.</param>
    public static async Task DeleteKeyAsync(this ISettingService settingService, string key)
    {
        var setting = await settingService.GetSettingAsync(key);
        if (setting != null)
            await settingService.DeleteSettingAsync(setting);
    }
}
