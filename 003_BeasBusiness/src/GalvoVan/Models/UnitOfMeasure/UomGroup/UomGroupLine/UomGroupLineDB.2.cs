/*
 * Maps each group line to a unit of measure within a group, keyed by UgpEntry plus LineNumber, so
 * line numbers are unique only within one group.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine
{
  [Table("UGP1")]
  [PrimaryKey(nameof(UgpEntry), nameof(LineNumber))]
  [NoPermissionResource("Covered by 'units-of-measure'")]
  internal class UomGroupLineDB
  {
    [Key]
    [Column("UgpEntry", Order = 0)]
    public required int UgpEntry { get; set; }

    [ForeignKey(nameof(UgpEntry))]
    public virtual UomGroupDB? Group { get; set; }

    [Key]
    [Column("LineNum", Order = 1)]
    public required int LineNumber { get; set; }

    [Column("UomEntry")]
    public required int UomEntry { get; set; }

    /// <summary>
    /// UnitOfMeasure is joined on UomEntry, the integer key of UnitOfMeasureSapDB, not on a unit
    /// code.
    /// </summary>
    [ForeignKey(nameof(UomEntry))]
    internal virtual UnitOfMeasureSapDB UnitOfMeasure { get; set; }

    [Column("AltQty")]
    [Precision(19, 6)]
    public decimal? UnitQuantity { get; set; }

    [Column("BaseQty")]
    [Precision(19, 6)]
    public decimal? BaseQuantity { get; set; }
  }
}
