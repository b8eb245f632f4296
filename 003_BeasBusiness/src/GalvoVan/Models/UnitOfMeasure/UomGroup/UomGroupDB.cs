/*
 * Maps the OUGP unit-of-measure group header to an Entity Framework Core entity. Its Lines
 * collection holds the UGP1 rows that share its UgpEntry.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

namespace BeasBusiness.Models.UnitOfMeasure.UomGroup;

[Table("OUGP")]
[PrimaryKey(nameof(UgpEntry))]
[NoPermissionResource("Covered by 'units-of-measure'")]
internal class UomGroupDB
{
    [global::System.ComponentModel.DataAnnotations.Key]
    [Column("UgpEntry")]
    public required int UgpEntry { get; set; }

    [global::System.ComponentModel.DataAnnotations.Key]
    [Column("UgpCode")]
    [global::System.ComponentModel.DataAnnotations.StringLength(20)]
    public required string UgpCode { get; set; }

    [Column("UgpName")]
    [global::System.ComponentModel.DataAnnotations.StringLength(100)]
    public string? UgpName { get; set; }

    /// <summary>
    /// An int with no navigation declared. It has the same type as UnitOfMeasureSapDB.UomEntry, not
    /// the 20-character code.
    /// </summary>
    [Column("BaseUom")]
    public int? BaseUomEntry { get; set; }

    /// <summary>
    /// Pairs Lines with UomGroupLineDB.Group, so that Entity Framework Core builds one relationship
    /// over UgpEntry rather than two.
    /// </summary>
    [InverseProperty("Group")]
    public virtual ICollection<UomGroupLineDB> Lines { get; set; } = new HashSet<UomGroupLineDB>();
}
