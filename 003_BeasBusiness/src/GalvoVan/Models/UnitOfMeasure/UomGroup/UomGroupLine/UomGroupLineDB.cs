/*
 * Maps one UGP1 line of a unit-of-measure group to an Entity Framework Core entity, keyed by
 * UgpEntry and LineNum. Each line points back to its group and to the OUOM unit it uses through
 * UomEntry.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;

namespace BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

[Table("UGP1")]
[PrimaryKey(nameof(UgpEntry), nameof(LineNumber))]
[NoPermissionResource("Covered by 'units-of-measure'")]
internal class UomGroupLineDB
{
    [global::System.ComponentModel.DataAnnotations.Key]
    [Column("UgpEntry", Order = 0)]
    public required int UgpEntry { get; set; }

    /// <summary>
    /// UomGroupDB.Lines declares this property as its inverse, so the two navigations describe the
    /// same relationship.
    /// </summary>
    [ForeignKey(nameof(UgpEntry))]
    public virtual UomGroupDB? Group { get; set; }

    [global::System.ComponentModel.DataAnnotations.Key]
    [Column("LineNum", Order = 1)]
    public required int LineNumber { get; set; }

    /// <summary>
    /// References the integer key UnitOfMeasureSapDB.UomEntry, not the unit code.
    /// </summary>
    [Column("UomEntry")]
    public required int UomEntry { get; set; }

    // Navigation property
    [ForeignKey(nameof(UomEntry))]
    internal virtual UnitOfMeasureSapDB? UnitOfMeasure { get; set; }

    [Column("AltQty")]
    [Precision(19, 6)]
    public decimal? UnitQuantity { get; set; }

    [Column("BaseQty")]
    [Precision(19, 6)]
    public decimal? BaseQuantity { get; set; }

    /// <summary>
    /// A single-character column; the entity does not restrict its values.
    /// </summary>
    [Column("IsActive")]
    [global::System.ComponentModel.DataAnnotations.StringLength(1)]
    public string? IsActive { get; set; }
}
