using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.StockTransfer;

// ─── Database models ────────────────────────────────────────────────────────

/// <summary>SAP OWTR header — Inventory Transfer, queried read-only.</summary>
[Table("OWTR")]
[PermissionResource("stock-transfers", Category = "Documents", Module = "Inventory", ReadOnly = true)]
internal class StockTransferDB
{
    /// <summary>
    /// Only the key and document number are mapped. Other header fields are not read.
    /// </summary>
    [Key, Column("DocEntry")]
    public int DocEntry { get; set; }
    [Column("DocNum")]
    public int? DocNum { get; set; }
}

/// <summary>SAP WTR1 line — links a stock transfer back to its production order via BEAS UDFs.</summary>
[Table("WTR1")]
[NoPermissionResource("Covered by 'stock-transfers'")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class StockTransferLineDB
{
    /// <summary>
    /// Composite key made of the document and its line number, so this order must stay in line with
    /// PrimaryKey.
    /// </summary>
    [Key, Column("DocEntry", Order = 0)]
    public int DocEntry { get; set; }
    [Key, Column("LineNum", Order = 1)]
    public int LineNum { get; set; }

    [Column("ItemCode"), StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>
    /// Precision 19,6 matches the column, so values with more decimals are rounded on write.
    /// </summary>
    [Column("Quantity"), Precision(19, 6)]
    public decimal? Quantity { get; set; }

    // BEAS UDFs — identify the source document line on the production order
    [Column("U_beas_basetype"), StringLength(20)]
    public string? BeasBaseType { get; set; }       // "OWOR"
    [Column("U_beas_basedocentry")]
    public int? BeasBaseDocEntry { get; set; }      // OWOR.DocEntry
    [Column("U_beas_baseline")]
    public int? BeasBaseLine { get; set; }          // WOR1.LineNum

    // Order-level BEAS UDFs — carry the production order keys directly
    [Column("U_belnrid")]
    public int? WoId { get; set; }
    [Column("U_belposid")]
    public int? WoPosId { get; set; }
    [Column("U_posid")]
    public int? WoOperationId { get; set; }

}
