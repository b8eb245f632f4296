/*
 * Loads an item's reservations, transfer requests and batch stock from the database for the
 * inventory history views. Reservations are queried directly, with text fields trimmed. Transfer
 * requests start from a base query, then get grid filtering, sorting and paging through a shared
 * column map. Batch stock is read from a helper query of the same class.
 */
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService : IInventoryHistoryRepository
{
    public async Task<List<ReservationSummaryDto>> GetReservationsByItem(string itemCode, CancellationToken cancellationToken = default)
    {
        // Rows with a null or non-positive quantity are dropped. Ordering by document, then line,
        // keeps the order stable across calls. Null text fields stay null instead of failing on
        // Trim, and a missing item gives a null description.
        return await beasContext.Reservations
            .AsNoTracking()
            .Where(r => r.ItemCode == itemCode && (r.Quantity ?? 0) > 0)
            .OrderBy(r => r.DocEntry)
            .ThenBy(r => r.LineNumber)
            .Select(r => new ReservationSummaryDto
            {
                DocEntry = r.DocEntry,
                LineNum = r.LineNumber,
                BaseType = r.BaseType == null ? null : r.BaseType.Trim(),
                BaseDocEntry = r.BaseDocEntry,
                BaseLineNum = r.BaseLineNum,
                BaseLineNum2 = r.BaseLineNum2,
                ItemCode = r.ItemCode,
                Description = r.Item != null ? r.Item.ItemName : null,
                WarehouseCode = r.WarehouseCode,
                BinCode = r.BinCode == null ? null : r.BinCode.Trim(),
                DistNumber = r.DistNumber == null ? null : r.DistNumber.Trim(),
                Quantity = r.Quantity ?? 0,
                InvLockLevel = r.InvLockLevel == null ? null : r.InvLockLevel.Trim(),
                CreatedBy = r.CreatedBy == null ? null : r.CreatedBy.Trim(),
                ReservationType = r.ReservationType == null ? null : r.ReservationType.Trim()
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<List<TransferRequestSummaryDto>> GetTransferRequestsByItem(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken = default)
    {
        IQueryable<TransferRequestRow> query = BuildTransferRequestsQuery(itemCode);

        // Filtering runs before sorting and paging, so the page count reflects only matching rows.
        // Both steps use TransferRequestsMap to resolve grid column names.
        query = Formatters.BuildFilter(query, gridQuery.Filter, TransferRequestsMap);
        query = Formatters.BuildSort(query, gridQuery.Sort, TransferRequestsMap);

        // With no requested sort, the newest DocDate comes first, so Skip and Take page over a
        // defined order.
        if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
        {
            query = query.OrderByDescending(x => x.DocDate);
        }

        // Page is 1-based: page 3 with MaxToShow 20 skips 40 rows and returns rows 41 to 60.
        var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

        // Projection runs after paging, so only the page's rows are mapped, and a null quantity
        // becomes 0.
        return await query
            .Skip(skip)
            .Take(gridQuery.MaxToShow)
            .Select(x => new TransferRequestSummaryDto
            {
                DocEntry = x.DocEntry,
                DocNum = x.DocNum,
                DocDate = x.DocDate,
                ItemCode = x.ItemCode,
                FromWarehouse = x.FromWarehouse,
                ToWarehouse = x.ToWarehouse,
                Quantity = x.Quantity ?? 0
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<List<BatchStockDto>> GetBatchStockByItem(
        string itemCode,
        string? warehouseCode,
        CancellationToken cancellationToken = default)
    {
        // A null warehouseCode is passed unchanged to the query builder.
        return await BuildBatchStockQuery(itemCode, warehouseCode)
            .ToListAsync(cancellationToken);
    }
}
