/*
 * Maps the unit-of-measure group header table, with access covered by the "units-of-measure"
 * permission. Lines is the inverse of UomGroupLineDB.Group, so EF Core fills it from line rows
 * whose UgpEntry matches this group, and it starts empty otherwise.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UnitOfMeasure.UomGroup
{
  [Table("OUGP")]
  [PrimaryKey(nameof(UgpEntry))]
  [NoPermissionResource("Covered by 'units-of-measure'")]
  internal class UomGroupDB
  {
    [Key]
    [Column("UgpEntry")]
    public required int UgpEntry { get; set; }

    [Key]
    [Column("UgpCode"), StringLength(20)]
    public required string UgpCode { get; set; }

    [Column("UgpName"), StringLength(100)]
    public string? UgpName { get; set; }

    [Column("BaseUom")]
    public int? BaseUomEntry { get; set; }

    [InverseProperty(nameof(UomGroupLine.UomGroupLineDB.Group))]
    public virtual ICollection<UomGroupLine.UomGroupLineDB> Lines { get; set; } = [];
  }
}
