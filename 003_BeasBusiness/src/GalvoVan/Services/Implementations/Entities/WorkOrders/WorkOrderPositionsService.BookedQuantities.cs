/*
 * Recomputes the booked quantity on each material line of one work order position. Goods issue and
 * goods receipt quantities are loaded for the position, grouped by operation id, matched to
 * material lines by BomLineId, and all changes are saved in one call.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
  /// <summary>
  /// Aktualisiert die bisher gebuchten Mengen auf den Materialpositionen
  /// </summary>
  public async Task UpdateAllocatedAndBookedQuantityOnPositionsAsync(
    int docEntry, int lineNumber, CancellationToken ct = default)
  {
    // These lines are read-only, so they are not tracked. Lines without an operation id are
    // skipped.
    var children = await beasContext.GoodsIssueLines
      .AsNoTracking()
      .Where(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId != null)
      .Select(x => new { x.WoOperationId, x.Quantity })
      .ToListAsync(ct);

    var finalized = await beasContext.GoodsReceiptLines
      .AsNoTracking()
      .Where(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId != null)
      .Select(x => new { x.WoOperationId, x.Quantity })
      .ToListAsync(ct);

    // These entities are tracked because they are changed and saved below.
    var lines = await beasContext.WorkOrderMaterials
      .Where(m => m.DocEntry == docEntry && m.LineNumber == lineNumber)
      .ToListAsync(ct);

    foreach (var line in lines)
    {
      // Missing quantities count as zero. Example: issues of 10 and 5 minus a receipt of 3 gives
      // 12. A line with no matching rows gets 0.
      decimal booked =
        children.Where(x => x.WoOperationId == line.BomLineId).Sum(x => x.Quantity ?? 0)
        - finalized.Where(x => x.WoOperationId == line.BomLineId).Sum(x => x.Quantity ?? 0);

      // Writes only when the value differs or is unset, so unchanged lines are not marked
      // modified.
      if (line.BookedQuantity != booked || line.BookedQuantity == null)
        line.BookedQuantity = booked;
    }

    // One save covers every updated line.
    await beasContext.SaveChangesAsync(ct);
  }
}
