using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ItemAlternative;

/// <summary>
/// Alternative item relationship (OALI) — one row per material's recorded alternative, with
/// the match percentage SAP holds. Backs <c>MrpWizardService.GetMaterialAlternativesAsync</c>
/// (the Alternative tab).
/// </summary>
[Table("OALI")]
[PrimaryKey(nameof(OrigItem), nameof(AltItem))]
[NoPermissionResource("SAP alternative-items lookup for the MRP Wizard results (Alternative tab); covered by 'mrp-scenarios'")]
internal class ItemAlternativeDB
{
    /// <summary>
    /// Composite key with AltItem, so each original/alternative pair is recorded once.
    /// </summary>
    [Column("OrigItem"), StringLength(50)]
    public required string OrigItem { get; set; }

    [Column("AltItem"), StringLength(50)]
    public required string AltItem { get; set; }

    /// <summary>
    /// Nullable; null means no match value is stored.
    /// </summary>
    [Column("Match"), Precision(19, 6)]
    public decimal? Match { get; set; }

    [Column("Remarks"), StringLength(50)]
    public string? Remarks { get; set; }
}

/// <summary>
/// The Alternative tab's read model — a row's OALI fields plus its description/unit and its
/// stock. <see cref="Match"/> is whatever OALI.Match holds (null = no recorded match value).
/// </summary>
public class ItemAlternativeDto
{
    /// <summary>The scenario this alternative was read for — stamped server-side.</summary>
    public int ScenarioId { get; set; }
    /// <summary>
    /// The Alternative tab row combines OALI with item and stock data; Description and Uom come
    /// from the item.
    /// </summary>
    public required string OrigItem { get; set; }
    public required string AltItem { get; set; }
    public string? Description { get; set; }
    public string? Uom { get; set; }
    /// <summary>OITW rollup scoped to the scenario's <c>TargetWhsCode</c> — null when that
    /// scope is not known.</summary>
    public decimal? Inventory { get; set; }
    /// <summary>
    /// Nullable like Inventory; null when no stock figure is available.
    /// </summary>
    public decimal? Balance { get; set; }
    public decimal? Match { get; set; }
    public string? Remarks { get; set; }
}
