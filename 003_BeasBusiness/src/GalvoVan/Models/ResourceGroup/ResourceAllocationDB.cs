/*
 * Maps one row of BEAS_RESOURCEN through Entity Framework Core, keyed by INTNR. A row ties a
 * resource to a document, position and item, with a start and end, a calendar week and a time in
 * minutes, and records what caused it. The class registers no permission resource of its own and
 * points to 'resources' instead. Changes are audited under MasterData. StringLength and Precision
 * set the column sizes EF Core assumes: for example, Resource holds up to 30 characters, and the
 * quantities use 19 digits with 6 after the point.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ResourceGroup;

[NoPermissionResource("Covered by 'resources'")]
[Table("BEAS_RESOURCEN")]
[PrimaryKey(nameof(InternalNumber))]
[Auditable("ResourceAllocation", Category = "MasterData")]
internal class ResourceAllocationDB
{
    /// <summary>
    /// Both [Key] and the class-level PrimaryKey name InternalNumber, so the key is this single
    /// column.
    /// </summary>
    [Key]
    [Column("INTNR")]
    public int InternalNumber { get; set; }

    /// <summary>
    /// Allocation kind discriminator, loaded and persisted verbatim.
    /// </summary>
    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    [Column("NR")]
    public int? Number { get; set; }

    [Column("RESOURCENTYP")]
    [StringLength(1)]
    public string? ResourceType { get; set; }

    [Column("RESOURCE")]
    [StringLength(30)]
    public string? Resource { get; set; }

    [Column("RESOURCENR")]
    public int? ResourceNumber { get; set; }

    [Column("BELNR_ID")]
    public int? DocumentId { get; set; }

    [Column("BELPOS_ID")]
    public int? DocumentPositionId { get; set; }

    [Column("POS_ID")]
    public int? PositionId { get; set; }

    [Column("VON")]
    public DateTime? StartDate { get; set; }

    [Column("BIS")]
    public DateTime? EndDate { get; set; }

    [Column("KW")]
    public int? CalendarWeek { get; set; }

    /// <summary>
    /// ZEIT holds minutes; ResourceAllocationDto divides it by 60 to derive hours.
    /// </summary>
    [Column("ZEIT")]
    public int? TimeMinutes { get; set; }

    [Column("DocEntry")]
    public int? DocEntry { get; set; }

    [Column("LineNum")]
    public int? LineNumber { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("VERURSACHER")]
    [StringLength(1)]
    public string? Originator { get; set; }

    [Column("VERURSACHER_INFO")]
    [StringLength(255)]
    public string? OriginatorInfo { get; set; }

    [Column("VERURSACHER_AGBEZ")]
    [StringLength(50)]
    public string? OriginatorWorkGroup { get; set; }

    [Column("VERURSACHER_MENGE")]
    [Precision(19, 6)]
    public decimal? OriginatorQuantity { get; set; }

    [Column("VERURSACHER_BAUGRUPPE")]
    [StringLength(50)]
    public string? OriginatorAssembly { get; set; }

    [Column("VERURSACHER_BAUGRUPPEMENGE")]
    [Precision(19, 6)]
    public decimal? OriginatorAssemblyQuantity { get; set; }

    [Column("GRUPPE")]
    [StringLength(30)]
    public string? Group { get; set; }

    [Column("ANTEIL")]
    public int? Share { get; set; }

    [Column("DocType")]
    [StringLength(20)]
    public string? DocType { get; set; }

    /// <summary>
    /// ToolPositionId has no counterpart in ResourceAllocationDto, so it is not passed on when a
    /// row is mapped to that DTO.
    /// </summary>
    [Column("WKZPOS_ID")]
    public int? ToolPositionId { get; set; }
}
