/*
 * Maps WTR19 rows as the bin allocations of a stock transfer, keyed by DocEntry plus allocation
 * sequence. They have no permission resource of their own and fall under 'stock-transfers'.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.StockTransfer;

[Table("WTR19")]
[PrimaryKey(nameof(DocEntry), nameof(AllocationSequence))]
[NoPermissionResource("Covered by 'stock-transfers'")]
internal class StockTransferBinAllocationDB
{
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    /// <summary>
    /// Second half of the composite key, so one document can hold several allocation rows.
    /// </summary>
    [Column("BinAllocSe")]
    public int AllocationSequence { get; set; }

    [Column("LineNum")]
    public int LineNum { get; set; } // 0-based index into WTR1, not WTR1.LineNum

    [Column("BinAbs")]
    public int BinAbs { get; set; } // BIN.AbsEntry

    [Column("BinActTyp")]
    public int? ActionType { get; set; }

    [Column("SnBMDAbs")]
    public int? BatchOrSerialAbsEntry { get; set; }
}
