/*
 * Reads one item's reservations and transfer requests from the database context without change
 * tracking. Reservations come back whole, ordered by document and line, with their text fields
 * trimmed. Transfer requests start from BuildTransferRequestsQuery. They are then filtered and
 * sorted through Formatters using TransferRequestsMap, given a default order if needed, paged and
 * projected into summary rows.
 */
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Others.Shared;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService : IInventoryHistoryRepository
{
    public async Task<List<ReservationSummaryDto>> GetReservationsByItemCodeAsync(
     string itemCode,
     CancellationToken cancellationToken = default)
    {
        // A null quantity counts as zero and is left out. Nullable text columns are trimmed only
        // when present, so nulls stay null.
        return await beasContext.Reservations
            .AsNoTracking()
            .Where(r =>
                r.ItemCode == itemCode &&
                (r.Quantity ?? 0) > 0)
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
                Quantity = r.Quantity ?? 0m,
                InvLockLevel = r.InvLockLevel == null ? null : r.InvLockLevel.Trim(),
                CreatedBy = r.CreatedBy == null ? null : r.CreatedBy.Trim(),
                ReservationType = r.ReservationType == null ? null : r.ReservationType.Trim()
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<List<TransferRequestSummaryDto>> GetTransferRequestsByItemCodeAsync(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken = default)
    {
        // The filter wraps the base query before the sort is applied, so the sort acts only on
        // rows that pass the filter.
        IQueryable<TransferRequestRow> pending = Formatters.BuildSort(
            Formatters.BuildFilter(BuildTransferRequestsQuery(itemCode), gridQuery.Filter, TransferRequestsMap),
            gridQuery.Sort,
            TransferRequestsMap);

        // With no grid sort, rows fall back to newest document date first, so Skip and Take page
        // through a set order.
        if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
        {
            pending = pending.OrderByDescending(x => x.DocDate);
        }

        // Page is 1-based: page 3 with MaxToShow 20 skips 40 rows.
        var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

        // A null quantity becomes 0 in the returned rows.
        return await pending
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
                Quantity = x.Quantity ?? 0m
            })
            .ToListAsync(cancellationToken);
    }
}
