using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ResourceGroup;

/// <summary>
/// Entity for BEAS_RESOURCEN, keyed by InternalNumber alone. Every column but the key is nullable,
/// so readers must treat each field as possibly absent. The single-character columns Type,
/// ResourceType and Originator are held to length 1 by the mapping, and string limits here must
/// stay in step with the table widths. Permission checks for this entity fall under the 'resources'
/// permission rather than one of its own. Changes are audited in the MasterData category. The DTO
/// has no ToolPositionId, so that column never reaches API callers.
/// </summary>
[NoPermissionResource("Covered by 'resources'")]
[Auditable("ResourceAllocation", Category = "MasterData")]
[Table("BEAS_RESOURCEN")]
[PrimaryKey(nameof(InternalNumber))]
internal class ResourceAllocationDB
{
    /// <summary>
    ///     Internal number of resource allocation (target key).
    /// </summary>
    [Key]
    [Column("INTNR")]
    public int InternalNumber { get; set; }

    /// <summary>
    ///     Type.
    /// </summary>
    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    /// <summary>
    ///     Number.
    /// </summary>
    [Column("NR")]
    public int? Number { get; set; }

    /// <summary>
    ///     Resource type.
    /// </summary>
    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }

    /// <summary>
    ///     Resource.
    /// </summary>
    [Column("RESOURCE")]
    [StringLength(30)]
    public string? Resource { get; set; }

    /// <summary>
    ///     Resource number.
    /// </summary>
    [Column("RESOURCENR")]
    public int? ResourceNumber { get; set; }

    /// <summary>
    ///     Document id.
    /// </summary>
    [Column("BELNR_ID")]
    public int? DocumentId { get; set; }

    /// <summary>
    ///     Document position id.
    /// </summary>
    [Column("BELPOS_ID")]
    public int? DocumentPositionId { get; set; }

    /// <summary>
    ///     Position id.
    /// </summary>
    [Column("POS_ID")]
    public int? PositionId { get; set; }

    /// <summary>
    ///     Start date.
    /// </summary>
    [Column("VON")]
    public DateTime? StartDate { get; set; }

    /// <summary>
    ///     End date.
    /// </summary>
    [Column("BIS")]
    public DateTime? EndDate { get; set; }

    /// <summary>
    ///     Calendar week.
    /// </summary>
    [Column("KW")]
    public int? CalendarWeek { get; set; }

    /// <summary>
    ///     Time in minutes.
    /// </summary>
    [Column("ZEIT")]
    public int? TimeMinutes { get; set; }

    /// <summary>
    ///     DocEntry.
    /// </summary>
    [Column("DocEntry")]
    public int? DocEntry { get; set; }

    /// <summary>
    ///     LineNum.
    /// </summary>
    [Column("LineNum")]
    public int? LineNumber { get; set; }

    /// <summary>
    ///     ItemCode.
    /// </summary>
    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>
    ///     Originator.
    /// </summary>
    [Column("VERURSACHER")]
    [StringLength(1)]
    public string? Originator { get; set; }

    /// <summary>
    ///     Originator info.
    /// </summary>
    [Column("VERURSACHER_INFO")]
    [StringLength(255)]
    public string? OriginatorInfo { get; set; }

    /// <summary>
    ///     Originator work group.
    /// </summary>
    [Column("VERURSACHER_AGBEZ")]
    [StringLength(50)]
    public string? OriginatorWorkGroup { get; set; }

    /// <summary>
    ///     Originator quantity.
    /// </summary>
    [Column("VERURSACHER_MENGE")]
    [Precision(19, 6)]
    public decimal? OriginatorQuantity { get; set; }

    /// <summary>
    ///     Originator assembly.
    /// </summary>
    [Column("VERURSACHER_BAUGRUPPE")]
    [StringLength(50)]
    public string? OriginatorAssembly { get; set; }

    /// <summary>
    ///     Originator assembly quantity.
    /// </summary>
    [Column("VERURSACHER_BAUGRUPPEMENGE")]
    [Precision(19, 6)]
    public decimal? OriginatorAssemblyQuantity { get; set; }

    /// <summary>
    ///     Group.
    /// </summary>
    [Column("GRUPPE")]
    [StringLength(30)]
    public string? Group { get; set; }

    /// <summary>
    ///     Share.
    /// </summary>
    [Column("ANTEIL")]
    public int? Share { get; set; }

    /// <summary>
    ///     DocType.
    /// </summary>
    [Column("DocType")]
    [StringLength(20)]
    public string? DocType { get; set; }

    /// <summary>
    ///     Tool position id.
    /// </summary>
    [Column("WKZPOS_ID")]
    public int? ToolPositionId { get; set; }
}
