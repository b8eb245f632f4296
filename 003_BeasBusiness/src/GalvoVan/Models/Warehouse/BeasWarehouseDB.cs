/*
 * Maps the BEAS_WHS table for Entity Framework Core, one row per warehouse code, carrying a
 * one-character bin type and nullable creation and change stamps with their user names.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Warehouse;

[Table("BEAS_WHS")]
[PrimaryKey(nameof(WhsCode))]
[NotAuditable("Read-only BEAS warehouse extension; written by BEAS backend, not this service")]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BeasWarehouseDB
{
    [Key]
    [Column("WhsCode")]
    [StringLength(8)]
    public required string WhsCode { get; set; }

    /// <summary>
    /// Holds at most one character, and loads as null when the column is empty.
    /// </summary>
    [Column("BINTYP")]
    [StringLength(1)]
    public string? BinType { get; set; }

    /// <summary>
    /// Every stamp and user column is nullable, so rows missing them still load.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedAt { get; set; }

    [Column("ERFUSER")]
    [StringLength(10)]
    public string? CreatedBy { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedAt { get; set; }

    [Column("ANDUSER")]
    [StringLength(10)]
    public string? ModifiedBy { get; set; }
}
