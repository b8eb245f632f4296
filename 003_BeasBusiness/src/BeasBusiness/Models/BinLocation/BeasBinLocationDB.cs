/*
 * Maps the BEAS_WHSBIN table to an Entity Framework Core entity whose key is a warehouse code plus
 * a bin code. The class holds data only. Its attributes mark it as having no permission resource
 * of its own and as not audited, and each attribute gives a reason string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

[NoPermissionResource("Covered by 'warehouses'")]
[NotAuditable("Read-only BEAS bin master; written by the BEAS backend, not this service")]
[Table("BEAS_WHSBIN")]
[PrimaryKey(nameof(WhsCode), nameof(BinCode))]
internal class BeasBinLocationDB
{
    [Key]
    [Column("WhsCode", Order = 0)]
    [StringLength(8)]
    public required string WhsCode { get; set; }

    [Key]
    [Column("BINCODE", Order = 1)]
    [StringLength(20)]
    public required string BinCode { get; set; }

    [Column("AREACODE")]
    [StringLength(20)]
    public string? AreaCode { get; set; }

    [Column("INFO")]
    [StringLength(255)]
    public string? Info { get; set; }

    /// <summary>
    /// DeleteFlag and RemoveLocked stay as raw one-character strings and are not converted to bool
    /// here.
    /// </summary>
    [Column("DELETEFLAG")]
    [StringLength(1)]
    public string? DeleteFlag { get; set; }

    [Column("REMOVELOCKED")]
    [StringLength(1)]
    public string? RemoveLocked { get; set; }
}
