/*
 * Issues a quantity of one work order material line from stock by checking the order, position,
 * quantity, item and posting period in the local database, then posting a one-line goods issue to
 * the SAP Service Layer. A failed business check returns a refusal result with a reason key and
 * detail instead of throwing; a missing material, order or item, or a SAP response without an
 * integer DocEntry, throws. After posting, the booked quantity is read again and compared with the
 * required quantity computed from the material and position rows to report what is still open.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// Books the component from stock by posting a SAP Goods Issue
/// (<c>InventoryGenExits</c>).
/// </summary>
public class WorkOrderMaterialIssueService : IWorkOrderMaterialIssueRepository
{
    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;
    private readonly ILogger<WorkOrderMaterialIssueService> logger;

    public WorkOrderMaterialIssueService(BeasDbContext beasContext, ISapServiceLayerClient sapClient, ILogger<WorkOrderMaterialIssueService> logger)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
        this.logger = logger;
    }

    public async Task<WorkOrderMaterialIssueResultDto> IssueAsync(int docEntry, int lineNumber, int bomLineId, WorkOrderMaterialIssueRequestDto request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var material = await beasContext.WorkOrderMaterials.AsNoTracking()
            .FirstOrDefaultAsync(m => m.DocEntry == docEntry && m.LineNumber == lineNumber && m.BomLineId == bomLineId, ct)
            ?? throw new KeyNotFoundException($"Material line {docEntry}/{lineNumber}/{bomLineId} not found.");
        // A null item code becomes an empty string; trailing blanks are removed so the item lookup
        // and the SAP line use the same code.
        var itemCode = (material.ItemCode ?? "").TrimEnd();

        var order = await beasContext.WorkOrders.AsNoTracking()
            .Where(w => w.DocEntry == docEntry)
            .Select(w => new { w.Closed, w.Locked })
            .FirstOrDefaultAsync(ct) ?? throw new KeyNotFoundException($"WorkOrder with DocEntry '{docEntry}' not found.");

        // Closed is tested before Locked, so an order that is both is reported as closed.
        if (order.Closed) return Refuse("WORK_ORDERS.ISSUE_REFUSED_ORDER_CLOSED", $"work order {docEntry}");
        if (order.Locked) return Refuse("WORK_ORDERS.ISSUE_REFUSED_ORDER_BLOCKED", $"work order {docEntry}");

        // A missing position yields the default false, so only an existing closed position is
        // refused.
        var positionClosed = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
            .Select(p => p.Closed).FirstOrDefaultAsync(ct);
        if (positionClosed) return Refuse("WORK_ORDERS.ISSUE_REFUSED_POSITION_CLOSED", $"position {lineNumber}");

        // Zero and negative quantities are refused; the detail shows up to six decimals, e.g. -2.5
        // gives "-2.5".
        if (request.Quantity <= 0)
            return Refuse("WORK_ORDERS.ISSUE_REFUSED_QUANTITY", request.Quantity.ToString("0.######"));

        var item = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new { i.InventoryItem, i.ManageBatchNumbers, i.ManageSerialNumbers, i.DefaultWarehouse })
            .FirstOrDefaultAsync(ct) ?? throw new KeyNotFoundException($"Item '{itemCode}' not found.");

        // Each flag counts as set only when it trims to "Y" in any case; a null InventoryItem is
        // treated as not a stock item.
        if (!string.Equals(item.InventoryItem?.Trim(), "Y", StringComparison.OrdinalIgnoreCase))
            return Refuse("WORK_ORDERS.ISSUE_REFUSED_NOT_STOCK_ITEM", itemCode);
        // The issue line carries no batch or serial numbers, so batch and serial managed items are
        // refused here.
        if (string.Equals(item.ManageBatchNumbers?.Trim(), "Y", StringComparison.OrdinalIgnoreCase))
            return Refuse("WORK_ORDERS.ISSUE_REFUSED_BATCH_MANAGED", itemCode);
        if (string.Equals(item.ManageSerialNumbers?.Trim(), "Y", StringComparison.OrdinalIgnoreCase))
            return Refuse("WORK_ORDERS.ISSUE_REFUSED_SERIAL_MANAGED", itemCode);

        // Only the date part is used; without a requested date the local current day is taken.
        var documentDate = (request.DocumentDate ?? DateTime.Today).Date;
        if (!await IsPostingPeriodOpenAsync(documentDate, ct))
            return Refuse("WORK_ORDERS.ISSUE_REFUSED_PERIOD_CLOSED", documentDate.ToString("yyyy-MM-dd"));


        // Requested warehouse -> material line warehouse -> item default warehouse; empty is refused.
        var warehouseCode = FirstNonEmpty(request.WarehouseCode, material.WarehouseCode, item.DefaultWarehouse);
        // FirstNonEmpty returns an empty string only when all three candidates are null or blank.
        if (warehouseCode.Length == 0)
            return Refuse("WORK_ORDERS.ISSUE_REFUSED_NO_WAREHOUSE", itemCode);

        // U_belnrid / U_belposid / U_posid link the goods-issue line back to its
        // work order material line.
        var sap = new SapWorkOrderIssueDto
        {
            DocDate = documentDate.ToString("yyyy-MM-dd"),
            Comments = request.EntryReason,
            DocumentLines = new List<SapWorkOrderIssueLineDto>
            {
                new()
                {
                    ItemCode = itemCode,
                    Quantity = request.Quantity,
                    WarehouseCode = warehouseCode,
                    ProjectCode = EmptyToNull(request.ProjectCode),
                    CostingCode = EmptyToNull(request.CostCenter),
                    U_belnrid = docEntry,
                    U_belposid = lineNumber,
                    U_posid = bomLineId
                }
            }
        };

        // From here on a goods issue may exist in SAP, and later exceptions do not undo it; the
        // response document is disposed when the method returns.
        using var sapResponse = await sapClient.PostAndReadAsync("InventoryGenExits", sap);
        var documentNumber = ReadDocEntry(sapResponse);

        logger.LogInformation("Issued {Quantity} of {ItemCode} from {Warehouse} for work order {DocEntry}/{LineNumber}/{BomLineId} as goods issue {DocumentEntry}",
            request.Quantity, itemCode, warehouseCode, docEntry, lineNumber, bomLineId, documentNumber);

        // A null booked quantity, or a row no longer found, counts as 0.
        var bookedQuantity = await beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(m => m.DocEntry == docEntry && m.LineNumber == lineNumber && m.BomLineId == bomLineId)
            .Select(m => m.BookedQuantity ?? 0).FirstOrDefaultAsync(ct);
        var requiredQuantity = await RequiredQuantityAsync(docEntry, lineNumber, bomLineId, ct);

        // OpenQuantity is clamped at zero, e.g. required 10 and booked 12 gives 0 rather than -2.
        return new WorkOrderMaterialIssueResultDto
        {
            Issued = true,
            DocumentEntry = documentNumber,
            Quantity = request.Quantity,
            WarehouseCode = warehouseCode,
            BookedQuantity = bookedQuantity,
            OpenQuantity = Math.Max(0, requiredQuantity - bookedQuantity)
        };
    }

    // ---------------------------------------------------------------- helpers

    private async Task<bool> IsPostingPeriodOpenAsync(DateTime date, CancellationToken ct)
    {
        // A period is open when it is not 'Y' (closed) and the document date lies
        // inside the posting, the due and the tax date range.
        return await beasContext.PostingPeriods.AsNoTracking().AnyAsync(p =>
            p.PeriodStatus != "Y"
            && p.PostingDateFrom <= date && p.PostingDateTo >= date
            && p.DueDateFrom <= date && p.DueDateTo >= date
            && p.TaxDateFrom <= date && p.TaxDateTo >= date, ct);
    }

    /// <summary>
    /// Scales the material's consumption by the position's planned total (consumption plus waste)
    /// per QuantityPer, adds waste and scrap, then divides by the unit conversion factor. Example:
    /// position 8 + 2 gives 10, QuantityPer 5 gives factor 2, consumption 3, waste 1, scrap 0.5 and
    /// conversion 2 give (2·3 + 1 + 0.5) / 2 = 3.75.
    /// </summary>
    private async Task<decimal> RequiredQuantityAsync(int docEntry, int lineNumber, int bomLineId, CancellationToken ct)
    {
        var m = await beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.BomLineId == bomLineId)
            .Select(x => new { x.Closed, x.ConsumptionQuantity, x.QuantityPer, x.WasteQuantity, x.Scrap, x.DontBookScrap, x.UnitConversionFactor })
            .FirstOrDefaultAsync(ct);
        // A missing or closed material line requires nothing, which makes the open quantity 0.
        if (m is null || m.Closed) return 0;

        var p = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => new { x.QuantityConsumption, x.QuantityWaste })
            .FirstOrDefaultAsync(ct);
        var planned = (p?.QuantityConsumption ?? 0) + (p?.QuantityWaste ?? 0);

        // A null or zero QuantityPer uses factor 1 instead of dividing by zero.
        var factor = (m.QuantityPer ?? 0) == 0 ? 1m : planned / m.QuantityPer!.Value;
        // Any nonzero DontBookScrap drops the scrap from the requirement.
        var scrap = (m.DontBookScrap ?? 0) != 0 ? 0m : (m.Scrap ?? 0);
        // A null or zero conversion factor is treated as 1, leaving the quantity in its own unit.
        var uom = (m.UnitConversionFactor ?? 0) == 0 ? 1m : m.UnitConversionFactor!.Value;
        return (factor * (m.ConsumptionQuantity ?? 0) + (m.WasteQuantity ?? 0) + scrap) / uom;
    }

    /// <summary>
    /// Builds the non-issued result that every business-rule check returns.
    /// </summary>
    private static WorkOrderMaterialIssueResultDto Refuse(string reasonKey, string detail) =>
        new() { Issued = false, ReasonKey = reasonKey, ReasonDetail = detail };

    /// <summary>
    /// Trims each candidate and returns the first that is not empty, e.g. (null, " ", " W01 ")
    /// gives "W01".
    /// </summary>
    private static string FirstNonEmpty(params string?[] candidates)
    {
        return candidates
            .Select(c => (c ?? "").Trim())
            .FirstOrDefault(c => c.Length > 0) ?? "";
    }

    /// <summary>
    /// Blank or whitespace-only values become null; others are trimmed.
    /// </summary>
    private static string? EmptyToNull(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Expects an integer DocEntry on the root of SAP's response; if it is missing or not an int,
    /// this throws even though SAP accepted the posting.
    /// </summary>
    private static int ReadDocEntry(JsonDocument document)
    {
        if (!document.RootElement.TryGetProperty("DocEntry", out var node) || !node.TryGetInt32(out var documentEntry))
            throw new InvalidOperationException("SAP accepted the goods issue but returned no DocEntry; the document may exist without being reported here.");

        return documentEntry;
    }
}
