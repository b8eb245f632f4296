/*
 * Entity for the OBIN table, with one bin per integer AbsEntry, holding its code, warehouse code,
 * description and a one-character Disabled flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

[Table("OBIN")]
[PrimaryKey(nameof(AbsEntry))]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BinLocationDB {

    [Key]
    [Column("AbsEntry")]
    public int AbsEntry { get; set; }

    [Column("BinCode")]
    [StringLength(228)]
    public string? BinCode { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("Descr")]
    [StringLength(50)]
    public string? Description { get; set; }

    /// <summary>
    /// Disabled is a one-character string, not a bool, and this class does not interpret its
    /// values.
    /// </summary>
    [Column("Disabled")]
    [StringLength(1)]
    public string? Disabled { get; set; }

}
