/*
 * Maps OITL log rows as a keyless Entity Framework entity, so the context never tracks them and
 * they can only be queried, not updated through it. Access is checked under the
 * 'inventory-history' resource instead of a resource of its own.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.InventoryTransactionLog;

// OITL - Inventory Transaction Log header. Mapped as a keyless, read-only entity.
[Keyless]
[Table("OITL")]
[NoPermissionResource("Covered by 'inventory-history'")]
internal class InventoryTransactionLogDB
{
    [Column("LogEntry")]
    public int? LogEntry { get; set; }

    [Column("ItemCode")]
    public string? ItemCode { get; set; }

    [Column("DocType")]
    public int DocType { get; set; }

    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocLine")]
    public int DocLine { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("CardCode")]
    public string? CardCode { get; set; }

    [Column("CardName")]
    public string? CardName { get; set; }

    /// <summary>
    /// The stored column is LocCode, but queries and callers use the WarehouseCode property name.
    /// </summary>
    [Column("LocCode")]
    public string? WarehouseCode { get; set; }
}
