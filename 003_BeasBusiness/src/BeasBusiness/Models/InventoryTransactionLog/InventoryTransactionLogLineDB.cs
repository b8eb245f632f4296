using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.InventoryTransactionLog;

// ITL1 - Inventory Transaction Log Line (per serial/batch quantities of a log entry). Keyless.
[Keyless]
[Table("ITL1")]
[NoPermissionResource("Covered by 'inventory-history'")]
internal class InventoryTransactionLogLineDB
{
    /// <summary>
    /// Joins to InventoryTransactionLogDB.LogEntry. A log entry can have several lines, one per
    /// SysNumber.
    /// </summary>
    [Column("LogEntry")]
    public int? LogEntry { get; set; }

    [Column("ItemCode")]
    public string? ItemCode { get; set; }

    [Column("SysNumber")]
    public int? SysNumber { get; set; }

    /// <summary>
    /// Nullable, so treat null as absent rather than zero when summing quantities.
    /// </summary>
    [Column("Quantity")]
    public decimal? Quantity { get; set; }
}
