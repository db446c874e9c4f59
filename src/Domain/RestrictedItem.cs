using System.Collections.Generic;

namespace MelveVo.Plugin.DiscountRules.BuyXGetY.Domain;

/// <summary>
/// Represents a restricted item containing constraints for a shopping cart;
/// including included valid specification attribute options, allowed quantities, and price ranges.
/// </summary>
public class RestrictedItem
{
    public RestrictedItem()
    {
        Values = [];
    }
    
    /// <summary>
    /// Id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Minimum allowed quantity
    /// </summary>
    public int QuantityMin { get; set; }

    /// <summary>
    /// Maximum allowed quantity
    /// </summary>
    public int QuantityMax { get; set; }

    /// <summary>
    /// Minimum subtotal price allowed
    /// </summary>
    public decimal SubTotalMin { get; set; }

    /// <summary>
    /// Maximum subtotal price allowed
    /// </summary>
    public decimal SubTotalMax { get; set; }

    /// <summary>
    /// Values of specification attributes
    /// </summary>
    public IList<string> Values { get; set; }
}
