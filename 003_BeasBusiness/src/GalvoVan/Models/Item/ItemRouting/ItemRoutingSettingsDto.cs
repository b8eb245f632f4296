namespace BeasBusiness.Models.Item.ItemRouting;

/// <summary>
/// Defaults apply whenever a setting is absent, so an empty object yields type "", factors of 1 and
/// step 10.
/// </summary>
public class ItemRoutingSettingsDto
{
    /// <summary>
    /// Default operation type
    /// </summary>
    public string DefaultOperationType { get; set; } = string.Empty;

    /// <summary>
    /// Default quantity per time
    /// </summary>
    public int DefaultQuantityPerTime { get; set; } = 1;

    /// <summary>
    /// Default factor per production uom
    /// </summary>
    public int DefaultFactorPerProductionUoM { get; set; } = 1;

    /// <summary>
    /// Position step
    /// </summary>
    public int PositionStep { get; set; } = 10;
}
