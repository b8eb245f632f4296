using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item.ItemMaterial;

/// <summary>
/// A null DefaultBomTemplate means no template; string settings default to "N" and "error" when not
/// supplied.
/// </summary>
public class ItemMaterialSettingsDto
{
    /// <summary>
    /// Default bom template code
    /// </summary>
    public string? DefaultBomTemplate { get; set; }

    /// <summary>
    /// Default position step, typically 10
    /// </summary>
    public int PositionStep { get; set; } = 10;

    /// <summary>
    /// Item operations specific weight usage, Y or N
    /// </summary>
    public string UseItemSpecificWeight { get; set; } = "N";

    /// <summary>
    /// Item error mode, typically "error"
    /// </summary>
    public string ItemErrorMode { get; set; } = "error";
}
