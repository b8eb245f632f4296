/*
 * Maps a BEAS_ME_UMR conversion row to an Entity Framework Core entity. A row holds a formula that
 * converts one unit code into another, together with creation and modification stamps. FromUom
 * links the source code to its BEAS_ME unit, while the target code has no navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.UnitOfMeasure.UomConversion;

[Table("BEAS_ME_UMR")]
[PrimaryKey(nameof(FromUomCode), nameof(ToUomCode), nameof(ConversionType))]
[Auditable("UomConversion", Category = "MasterData")]
[NoPermissionResource("Covered by 'units-of-measure'")]
internal class UomConversionDB
{
    [Key]
    [Column("ME1_ID")]
    [StringLength(20)]
    public required string FromUomCode { get; set; }

    [Key]
    [Column("ME2_ID")]
    [StringLength(20)]
    public required string ToUomCode { get; set; }

    /// <summary>
    /// ConversionType is part of the three-column key, so the same pair of source and target units
    /// can have several rows, one for each single-character type.
    /// </summary>
    [Key]
    [Column("U_form")]
    [StringLength(1)]
    public required string ConversionType { get; set; }

    /// <summary>
    /// The 200-character limit matches UomConversionFormulaCheck.MaxLength, which
    /// UomConversionDomain.Validate enforces before the formula is stored.
    /// </summary>
    [Column("UMRFORMEL")]
    [StringLength(200)]
    public string? Formula { get; set; }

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

    // Navigation property (optional): the source unit of measure
    [ForeignKey(nameof(FromUomCode))]
    internal virtual UnitOfMeasureBeasDB? FromUom { get; set; }
}
