using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BeasInventoryMovement;

/// <summary>
/// No [PrimaryKey] here; the [Key] on TransNum alone defines the key.
/// </summary>
[Table("BEAS_OINM")]
[NotAuditable("Append-only inventory movement log; the table IS the audit")]
[NoPermissionResource("Covered by 'inventory-movements'")]
internal class BeasInventoryMovementDB
{
    /// <summary>Key of the movement entry.</summary>
    [Key]
    [Column("TransNum")]
    public int TransNum { get; set; }

    /// <summary>Base reference of the posting.</summary>
    [Column("BASE_REF")]
    public string? BaseRef { get; set; }

    /// <summary>Position within the inventory document.</summary>
    [Column("DocLineNum")]
    public int? DocLineNum { get; set; }

    /// <summary>Document date.</summary>
    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    /// <summary>Second reference.</summary>
    [Column("Ref2")]
    public string? Ref2 { get; set; }

    /// <summary>Transaction text.</summary>
    [Column("Comments")]
    public string? Comments { get; set; }

    /// <summary>Item code.</summary>
    [Column("ItemCode")]
    public string? ItemCode { get; set; }

    /// <summary>Movement direction: 0 = in, 1 = out.</summary>
    [Column("IN0OUT1")]
    public int? In0Out1 { get; set; }

    /// <summary>Movement quantity.</summary>
    [Column("Quantity")]
    public decimal? Quantity { get; set; }

    /// <summary>Warehouse code.</summary>
    [Column("Warehouse")]
    public string? Warehouse { get; set; }

    /// <summary>
    /// Document type code of the movement.
    /// </summary>
    [Column("TransType")]
    public int TransType { get; set; }

    /// <summary>Creating user.</summary>
    [Column("ERFUSER")]
    public string? ErfUser { get; set; }

    /// <summary>Personnel ID.</summary>
    [Column("PERS_ID")]
    public string? PersId { get; set; }

    /// <summary>
    /// Station of the posting, kept as plain text with no length limit.
    /// </summary>
    [Column("STATION_ID")]
    public string? StationId { get; set; }
}
