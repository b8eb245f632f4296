using BeasBusiness.Models.Reservation;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    /// <summary>
    /// Turns each request line into an issue line owned by its work order raw material. Returns a
    /// refusal with an empty list on the first failed access check or missing material, so the
    /// caller never receives a partial set of lines.
    /// </summary>
    private async Task<(InventoryTransactionResultDto? Refusal, List<IssueLine> Lines)> ToAllocationLinesAsync(
        WorkOrderAllocationTransferRequestDto request, CancellationToken ct)
    {
        // Every referenced work order position must be one the caller may operate on.
        foreach (var workOrderId in request.Lines.Select(l => l.WorkOrderPositionId).Distinct())
        {
            // Checked once per distinct position, so repeated positions cost a single access
            // resolution.
            var origin = new TransactionOrigin(WorkOrderTransactionType,
                WorkOrderId: request.WorkOrderId, PositionId: workOrderId, BomLineId: null);
            var resolved = await ResolveContextAsync(origin, ct);
            if (resolved.Refusal is not null)
                return (resolved.Refusal, []);
        }

        // Items are looked up once per raw material, however many lines draw on it.
        var materialItems = new Dictionary<(int Position, int BomLine), string?>();

        var lines = new List<IssueLine>(request.Lines.Count);
        foreach (var line in request.Lines)
        {
            // Keyed by position and BOM line, so two lines drawing the same raw material share one
            // lookup; a null result is cached too and refuses on every line that uses it.
            var key = (line.WorkOrderPositionId, line.BomLineId);
            if (!materialItems.TryGetValue(key, out var item))
            {
                item = await ResolveOriginItemCodeAsync(request.WorkOrderId, line.WorkOrderPositionId, line.BomLineId, ct);
                materialItems[key] = item;
            }
            // A line whose raw material does not exist refuses the whole request, and the refusal
            // names work order, position and BOM line, for example "100/2/5".
            if (item is null)
                return (Refuse("INVENTORY_TRANSACTIONS.REFUSED_MATERIAL_NOT_FOUND",
                    $"{request.WorkOrderId}/{line.WorkOrderPositionId}/{line.BomLineId}"), []);

            // The owner ties the line back to the reservation it allocates against.
            lines.Add(new IssueLine(line, new WorkOrderReservationOwner(
                request.WorkOrderId, line.WorkOrderPositionId, line.BomLineId), item));
        }

        return (null, lines);
    }

    /// <summary>
    /// Resolves the destination warehouse and bin as one unit, since a bin code
    /// carries no meaning without its warehouse.
    /// </summary>
    private async Task<TargetResolution> ResolveTargetAsync(string warehouseCode, string? binCode, CancellationToken ct)
    {
        // An empty warehouse code passes as an empty string, so it reaches the lookup and is
        // refused there rather than being skipped.
        var warehouse = await ResolveWarehouseAsync(EmptyToNull(warehouseCode) ?? "", true, ct);
        if (warehouse.Refusal is not null)
            return TargetResolution.From(warehouse.Refusal);

        // The bin lookup needs the resolved warehouse, so it runs only after the warehouse
        // succeeds.
        var bin = await ResolveBinAsync(warehouse.Value, binCode, false, ct);
        return bin.Refusal is not null
            ? TargetResolution.From(bin.Refusal)
            : new TargetResolution(null, warehouse.Value.Code, bin.Value!.Code,
                bin.Value.AbsEntry, warehouse.Value.BeasBins);
    }

    /// <summary>
    /// Lists every BeasERP bin balance an allocation transfer must keep coherent:
    /// each drawn line that sits on a BeasERP bin, and every line again on the
    /// destination side when the destination is a BeasERP bin.
    /// </summary>
    private static List<BeasBinMovement> AllocationBinMovements(
        IReadOnlyList<ResolvedLine> lines, TargetResolution target)
    {
        var movements = new List<BeasBinMovement>();
        for (var i = 0; i < lines.Count; i++)
        {
            // Source movements keep the line's own warehouse and bin, flagged true, and the index
            // points back to the line.
            if (lines[i].BeasBins)
                movements.Add(new BeasBinMovement(i, lines[i], lines[i].WarehouseCode, lines[i].BinCode, true));
        }
        // With a BeasERP destination, every line gets a second movement into the target, flagged
        // false; two lines that both sit on BeasERP bins yield four movements.
        if (target.BeasBin)
        {
            for (var i = 0; i < lines.Count; i++)
                movements.Add(new BeasBinMovement(i, lines[i], target.WarehouseCode, target.BinCode, false));
        }
        return movements;
    }

    private static readonly string[] TransactionTypes = ["M", "F", "C", "I",];

    private static readonly string[] BeasLockedWarehouseFlags = ["Y", "J"];

            /// <summary>A serial line's issue quantity — exactly one physical unit per serial number.</summary>
        private const decimal SerialQuantity = 1m;
        
        /// <summary>OBTN/OBTQ Status values keyed by their SAP Configuration setting.</summary>
        private static readonly Dictionary<string, string> BatchStatusBySetting = new(StringComparer.Ordinal)
        {
            ["0"] = "released",
            ["1"] = "notAccessible",
            ["2"] = "locked",
        };
        
        /// <summary>User-defined field tables by document type.</summary>
        internal static readonly IReadOnlyDictionary<string, string> UserFieldTables =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["GoodsIssue"] = "OIGE",
                ["GoodsReceipt"] = "OIGN",
                ["StockTransfer"] = "OWTR",
            };

    private sealed record ExistingBatch(int? SysNumber, string Version);

    private sealed record ResolvedLine(string ItemCode, string ItemDescription, string Version, string WarehouseCode, string BinCode,
        int? BinAbsEntry, int SysNumber, string BatchNumber, bool SerialManaged, string SerialNumber, decimal Quantity,
        string? ProjectCode, string? CostCenter, bool BeasBins, string? BeasBatchKey,
        decimal? Price = null, WorkOrderReservationOwner? WorkOrder = null, string Rfid = "",
        NewBatchDates? NewBatch = null, string? Notes = null);

    /// <summary>
    /// Batch dates the caller supplies for a line that introduces a new batch instead of
    /// drawing an existing one.
    /// </summary>
    private sealed partial record NewBatchDates(DateTime AdmissionDate, DateTime? ExpiryDate, string? SupplierSerial = null,
        string? InternalSerial = null, DateTime? ManufacturingDate = null);
}
