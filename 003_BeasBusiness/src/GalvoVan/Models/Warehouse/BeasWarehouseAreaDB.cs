/*
 * Maps rows of the BEAS_WHSAREA table for Entity Framework Core; each row is identified by its
 * warehouse code together with its area code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Warehouse;

[Table("BEAS_WHSAREA")]
[PrimaryKey(nameof(WhsCode), nameof(AreaCode))]
[NotAuditable("Read-only BEAS area master; written by the BEAS backend, not this service")]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BeasWarehouseAreaDB
{
    [Key]
    [Column("WhsCode", Order = 0)]
    [StringLength(8)]
    public required string WhsCode { get; set; }

    [Key]
    [Column("AREACODE", Order = 1)]
    [StringLength(20)]
    public required string AreaCode { get; set; }

    [Column("REMOVELOCKED")]
    [StringLength(1)]
    public string? RemoveLocked { get; set; }
}
