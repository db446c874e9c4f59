namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Infrastructure;

/// <summary>
/// Names the plug-in: its system name (the prefix of its cache keys too) and its folder under ~/Plugins/
/// </summary>
public static class PluginDefaults
{
    public const string SystemName = "MelveVo.DiscountRules.BuyXGetY";

    public const string Folder = "~/Plugins/DiscountRules.BuyXGetY/";
}
