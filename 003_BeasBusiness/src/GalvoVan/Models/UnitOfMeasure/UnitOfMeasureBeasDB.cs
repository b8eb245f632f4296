/*
 * Maps a BEAS_ME unit-of-measure row keyed by UomCode, with creation and modification stamps, to
 * an Entity Framework Core entity. The row links to the OUOM row that has the same code through
 * the UnitOfMeasureSap navigation. UnitOfMeasureDto combines fields from both tables into one
 * view.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UnitOfMeasure;

[Table("BEAS_ME")]
[PrimaryKey(nameof(UomCode))]
[Auditable("UnitOfMeasure", Category = "MasterData")]
[NoPermissionResource("Covered by 'units-of-measure'")]
internal class UnitOfMeasureBeasDB
{
    [Key]
    [Column("ME_ID")]
    [StringLength(20)]
    public required string UomCode { get; set; }

    [Column("TEXTSINGULAR")]
    [StringLength(30)]
    public string? TextSingular { get; set; }

    [Column("TEXTPLURAL")]
    [StringLength(30)]
    public string? TextPlural { get; set; }

    /// <summary>
    /// This column has precision (19,6), but UnitOfMeasureDomain.Validate accepts only values from
    /// 0 to 6.
    /// </summary>
    [Column("ANZDEZ")]
    [Precision(19, 6)]
    public required decimal Decimals { get; set; }

    /// <summary>
    /// Nullable. UnitOfMeasureDomain.Validate accepts only -1, 0, 1, 2 or 3 here and for
    /// BomRoundingType.
    /// </summary>
    [Column("MRPRUNDUNGTYP")]
    public int? MrpRoundingType { get; set; }

    [Column("MRPRUNDUNGDEC")]
    public int? MrpRoundingDecimals { get; set; }

    [Column("WORKORDERROUNDTYPEDEFAULT")]
    public int? BomRoundingType { get; set; }

    [Column("WORKORDERROUNDDECDEFAULT")]
    public int? BomRoundingDecimals { get; set; }

    /// <summary>
    /// The audit stamps appear here and in UnitOfMeasureDto, but not in UnitOfMeasureDomain, so
    /// Validate never checks them.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    // Navigation property (optional)
    internal virtual UnitOfMeasureSapDB? UnitOfMeasureSap { get; set; }
}
