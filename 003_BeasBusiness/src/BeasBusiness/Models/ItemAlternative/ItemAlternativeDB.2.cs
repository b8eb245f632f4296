/*
 * Maps OALI pairs of an original item and an alternative item. The key comes only from the
 * class-level PrimaryKey attribute over both codes, so each pairing exists once while one item can
 * have several alternatives. Access is checked under 'mrp-scenarios'.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ItemAlternative;

// OALI - Alternative Items.
[Table("OALI")]
[PrimaryKey(nameof(OrigItem), nameof(AltItem))]
[NoPermissionResource("SAP alternative-items lookup for the MRP Wizard results (Alternative tab); covered by 'mrp-scenarios'")]
internal class ItemAlternativeDB
{
    [Column("OrigItem"), StringLength(50)]
    public required string OrigItem { get; set; }

    [Column("AltItem"), StringLength(50)]
    public required string AltItem { get; set; }

    /// <summary>
    /// Nullable decimal with precision 19, 6.
    /// </summary>
    [Column("Match"), Precision(19, 6)]
    public decimal? Match { get; set; }

    [Column("Remarks"), StringLength(50)]
    public string? Remarks { get; set; }
}
