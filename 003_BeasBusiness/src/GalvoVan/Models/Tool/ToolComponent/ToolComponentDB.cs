/*
 * Maps BEAS_WKZ_STL rows, the components of a tool, keyed by the parent tool code plus a position
 * number so that one tool can list several components. Each row names a component code, an
 * optional quantity and info text, and created and modified stamps. Access falls under 'tools',
 * and changes are audited as ToolComponent master data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Tool.ToolComponent;

[NoPermissionResource("Covered by 'tools'")]
[Auditable("ToolComponent", Category = "MasterData")]
[Table("BEAS_WKZ_STL")]
[PrimaryKey(nameof(ToolCode), nameof(PositionId))]
internal class ToolComponentDB
{
    [Column("WKZ_ID"), StringLength(20)] public required string ToolCode { get; set; }
    [Column("POS_ID")] public int PositionId { get; set; }
    [Column("WKZ1_ID"), StringLength(20)] public required string ComponentCode { get; set; }
    /// <summary>
    /// Precision(19, 6) allows 13 integer and 6 fractional digits, so a quantity of 1.5 is stored
    /// as 1.500000.
    /// </summary>
    [Column("MENGE"), Precision(19, 6)] public decimal? Quantity { get; set; }
    [Column("INFO"), StringLength(255)] public string? Info { get; set; }
    [Column("ERFTSTAMP")] public DateTime? CreatedTimestamp { get; set; }
    [Column("ERFUSER"), StringLength(25)] public string? CreatedUser { get; set; }
    [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER"), StringLength(25)] public string? ModifiedUser { get; set; }
}
