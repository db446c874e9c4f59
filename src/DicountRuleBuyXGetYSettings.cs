using Nop.Core.Configuration;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY;

/// <summary>
/// Represents the plug-in's settings
/// </summary>
public class DicountRuleBuyXGetYSettings : ISettings
{
    /// <summary>
    /// Gets or sets a value indicating whether the licence exchanges are written to the debug log
    /// </summary>
    public bool showDebugInfo { get; set; }

    /// <summary>
    /// Gets or sets the serial number of the licence
    /// </summary>
    public string SerialNumber { get; set; }
}
