/*
 * Checks a transaction's origin and its batch or serial number before any stock is moved, and
 * gives back either a resolved value or a refusal with a message key and a detail string.
 * ResolveContextAsync normalises the transaction type and, for work-order transactions only,
 * checks the work order, its position and an optional material line in that order.
 * ResolveExistingBatchAsync matches a requested batch or serial number to one that already exists
 * for the item. Both methods read without tracking and stop at the first failing check.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    private async Task<Resolution<TransactionContext>> ResolveContextAsync(
        TransactionOrigin origin,
        CancellationToken ct)
    {
        // A blank type counts as a manual transaction, so " wo " and "WO" name the same type.
        string type = string.IsNullOrWhiteSpace(origin.Type) ? ManualTransactionType : origin.Type.Trim().ToUpperInvariant();
        if (!TransactionTypes.Contains(type))
        {
            return Resolution<TransactionContext>.Refused("INVENTORY_TRANSACTIONS.REFUSED_TYPE", type);
        }

        // Other types need no owner or item code, so every check below applies only to work-order
        // transactions.
        if (type != WorkOrderTransactionType)
            return Resolution<TransactionContext>.Resolved(new TransactionContext(type, null, null));

        // A missing id becomes 0, so absent and non-positive ids get the same refusal.
        int workOrderId = origin.WorkOrderId ?? 0;
        if (workOrderId <= 0)
        {
            return Resolution<TransactionContext>.Refused("INVENTORY_TRANSACTIONS.REFUSED_WORK_ORDER_REQUIRED", string.Empty);
        }

        // Only the closed and locked flags are read, and the order is refused when either one is
        // set.
        var workOrderState = await beasContext.WorkOrders
            .AsNoTracking()
            .Where(w => w.DocEntry == workOrderId)
            .Select(w => new { w.Closed, w.Locked })
            .FirstOrDefaultAsync(ct);
        if (workOrderState == null)
        {
            return Resolution<TransactionContext>.Refused("INVENTORY_TRANSACTIONS.REFUSED_WORK_ORDER_NOT_FOUND", workOrderId.ToString());
        }

        if (workOrderState.Closed)
        {
            return Resolution<TransactionContext>.Refused("INVENTORY_TRANSACTIONS.REFUSED_WORK_ORDER_CLOSED", workOrderId.ToString());
        }

        if (workOrderState.Locked)
        {
            return Resolution<TransactionContext>.Refused("INVENTORY_TRANSACTIONS.REFUSED_WORK_ORDER_LOCKED", workOrderId.ToString());
        }

        if (!origin.PositionId.HasValue || origin.PositionId.Value <= 0)
        {
            return Resolution<TransactionContext>.Refused("INVENTORY_TRANSACTIONS.REFUSED_POSITION_REQUIRED", workOrderId.ToString());
        }

        int positionId = origin.PositionId.Value;
        // A position is found by work-order entry plus line number, so the same line number under
        // another order never matches.
        var position = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == workOrderId && p.LineNumber == positionId)
            .Select(p => new { p.Closed })
            .FirstOrDefaultAsync(ct);
        if (position == null)
        {
            return Resolution<TransactionContext>.Refused("INVENTORY_TRANSACTIONS.REFUSED_POSITION_NOT_FOUND", $"{workOrderId}/{positionId}");
        }

        if (position.Closed)
        {
            return Resolution<TransactionContext>.Refused("INVENTORY_TRANSACTIONS.REFUSED_POSITION_CLOSED", $"{workOrderId}/{positionId}");
        }

        int? bomLineId = origin.BomLineId is >= 0 ? origin.BomLineId : null;
        string? itemCode = null;
        if (bomLineId.HasValue)
        {
            // A material line that is given must resolve to an item code, or the origin is refused
            // rather than falling back to no line.
            itemCode = await ResolveOriginItemCodeAsync(workOrderId, positionId, bomLineId.Value, ct);
            if (itemCode == null)
            {
                return Resolution<TransactionContext>.Refused(
                    "INVENTORY_TRANSACTIONS.REFUSED_MATERIAL_NOT_FOUND",
                    $"{workOrderId}/{positionId}/{bomLineId}");
            }
        }

        return Resolution<TransactionContext>.Resolved(new TransactionContext(type, new WorkOrderReservationOwner(workOrderId, positionId, bomLineId), itemCode));
    }

    private async Task<Resolution<ResolvedBatch>> ResolveExistingBatchAsync(
        ResolvedItem item,
        string? requested,
        CancellationToken ct)
    {
        if (!item.BatchManaged && !item.SerialManaged)
        {
            return Resolution<ResolvedBatch>.Resolved(ResolvedBatch.None);
        }

        // An item that is both batch- and serial-managed is labelled BATCH in its message keys,
        // but it still gets the serial quantity check below.
        string kind = item.BatchManaged ? "BATCH" : "SERIAL";
        string? value = EmptyToNull(requested);
        if (value == null)
        {
            return Resolution<ResolvedBatch>.Refused($"INVENTORY_TRANSACTIONS.REFUSED_{kind}_REQUIRED", item.ItemCode);
        }

        // A serial number covers exactly one unit, so a quantity of 2 or 0.5 is refused before any
        // lookup.
        if (item.SerialManaged && item.Quantity != 1m)
        {
            return Resolution<ResolvedBatch>.Refused("INVENTORY_TRANSACTIONS.REFUSED_SERIAL_QUANTITY", value);
        }

        var existing = await FindExistingBatchAsync(item, value, ct);
        // A match without a system number is refused like a missing one, because the result needs
        // that number.
        if (existing?.SysNumber == null)
        {
            return Resolution<ResolvedBatch>.Refused($"INVENTORY_TRANSACTIONS.REFUSED_{kind}_NOT_FOUND", value);
        }

        string? version = EmptyToNull(existing.Version);
        // Versions are compared only when both sides have one, and the comparison is
        // case-sensitive, so "a" and "A" do not match.
        if (version != null && item.Version != null && !string.Equals(item.Version, version, StringComparison.Ordinal))
        {
            return Resolution<ResolvedBatch>.Refused("INVENTORY_TRANSACTIONS.REFUSED_VERSION_BATCH_MISMATCH", $"{value} ({version})");
        }

        // The stored batch version replaces the one set by For, and it is null when the batch has
        // none.
        return Resolution<ResolvedBatch>.Resolved(ResolvedBatch.For(item, value, existing.SysNumber.Value) with { Version = version });
    }
}
