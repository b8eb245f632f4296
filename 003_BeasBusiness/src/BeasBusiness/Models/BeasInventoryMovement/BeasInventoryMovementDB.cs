using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BeasInventoryMovement;

/// <summary>
/// Entity model for BEAS_OINM table — append-only log of inventory movements.
///
/// Populated by DI Server when a Work Order Item Issue or Goods Receipt
/// document is posted, including the Bachteil auto-receipt that follows a
/// WorkOrderType=3 issue. Independent of OINM/OIGE inventory posting,
/// serves as a short-circuit for Bachteil auto-receipts (so they appear in
/// history with a null BASE_REF) and as a fallback for overcoverage
/// displays (post-ERP consumption of a work order).
///
/// Two BEAS_OINM schema variants exist across releases: PT databases have
/// no CardCode column and one fewer constraint than legacy DEV/TEST.
/// The entity maps only columns common to both.
/// </summary>
[Table("BEAS_OINM")]
[NotAuditable("Append-only inventory movement log; the table IS the audit")]
[NoPermissionResource("Covered by 'inventory-movements'")]
internal class BeasInventoryMovementDB
{
    /// <summary>
    /// No [PrimaryKey] attribute here, unlike the other entities; [Key] on TransNum alone defines
    /// the key.
    /// </summary>
    [Key]
    [Column("TransNum")]
    public int TransNum { get; set; }

    /// <summary>
    /// Null for Bachteil auto-receipts, so filters on BASE_REF must also handle null.
    /// </summary>
    [Column("BASE_REF")]
    public string? BaseRef { get; set; }

    [Column("DocLineNum")]
    public int? DocLineNum { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("Ref2")]
    public string? Ref2 { get; set; }

    [Column("Comments")]
    public string? Comments { get; set; }

    [Column("ItemCode")]
    public string? ItemCode { get; set; }

    /// <summary>
    /// Direction flag whose meaning follows the column name, 0 for in and 1 for out; consumers
    /// should check both values and treat null separately.
    /// </summary>
    [Column("IN0OUT1")]
    public int? In0Out1 { get; set; }

    [Column("Quantity")]
    public decimal? Quantity { get; set; }

    [Column("Warehouse")]
    public string? Warehouse { get; set; }

    /// <summary>
    /// Non-nullable, so a row with a NULL TransType would fail to materialise.
    /// </summary>
    [Column("TransType")]
    public int TransType { get; set; }

    [Column("ERFUSER")]
    public string? ErfUser { get; set; }

    [Column("PERS_ID")]
    public string? PersId { get; set; }

    [Column("STATION_ID")]
    public string? StationId { get; set; }
}
