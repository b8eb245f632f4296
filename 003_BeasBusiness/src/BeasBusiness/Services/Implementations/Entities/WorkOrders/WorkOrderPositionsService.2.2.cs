using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    public async Task<decimal> ComputeEffectiveWasteRatePctAsync(decimal quantity, string itemCode, CancellationToken ct = default)
    {
        var code = (itemCode ?? string.Empty).Trim();
        if (code.Length == 0)
        {
            throw new ArgumentException("itemCode is required.");
        }
        if (quantity <= 0)
        {
            throw new ArgumentException("Quantity must be greater than zero.");
        }

        var item = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == code)
            .Select(i => new { i.ScrapTableCode, Scrap = i.Scrap * 1m })
            .FirstOrDefaultAsync(ct)
            ?? throw new KeyNotFoundException($"Item '{code}' not found.");

        // Item-level waste: solid percentage
        var wastePct = item.Scrap ?? 0m;
        decimal wasteQty = 0m;
        decimal volumeWastePct = 0m;

        var scrapTable = (item.ScrapTableCode ?? string.Empty).Trim();
        if (scrapTable.Length > 0)
        {
            // The band's From column is compared as a double while To is compared as decimal, so
            // the lower bound needs this converted copy of the quantity.
            var probe = (double)quantity;

            // Bands are inclusive at both ends and there is no ordering, so when bands overlap,
            // which row is picked is not fixed.
            var tableRow = await beasContext.ScrapTableValues
                .AsNoTracking()
                .Where(v => v.ScrapTableCode == scrapTable && v.From <= probe && v.To >= quantity)
                .Select(v => new { v.Quantity, v.Percent })
                .FirstOrDefaultAsync(ct);

            if (tableRow != null)
            {
                wasteQty = tableRow.Quantity;
                volumeWastePct = tableRow.Percent;
                // Scrap-table percent overrides item-level scrap when applicable
                if (wasteQty > 0 || volumeWastePct > 0)
                {
                    wastePct = 0m;
                }
            }
        }

        // The result is a waste quantity in item units, not a percentage. Both percentages apply
        // to the full quantity and the table's fixed quantity is added on top, e.g. quantity 200,
        // table 5% plus 3 gives 200/100*5 + 3 = 13.
        var effectiveWastePct = quantity / 100m * wastePct + quantity / 100m * volumeWastePct + wasteQty;
        return effectiveWastePct;
    }

    public async Task<WorkOrderPositionDeleteCheckDto> CheckDeleteAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        var position = await beasContext.WorkOrderPositions
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct);
        if (position == null)
        {
            throw new KeyNotFoundException($"Work order position not found for DocEntry {docEntry}, LineNumber {lineNumber}.");
        }

        var childDocEntries = await beasContext.WorkOrderPositions
            .AsNoTracking()
            .Where(p => p.BaseDocEntry == docEntry && p.BaseLineNumber == lineNumber)
            .Select(p => p.DocEntry)
            .Distinct()
            .OrderBy(e => e)
            .ToListAsync(ct);

        // Only child DocEntries that still have a work order header are reported, in ascending
        // order. A skipped query yields an empty list rather than null.
        var dependentWorkOrders = childDocEntries.Count == 0
            ? new List<int>()
            : await beasContext.WorkOrders
                .AsNoTracking()
                .Where(wo => childDocEntries.Contains(wo.DocEntry))
                .Select(wo => wo.DocEntry)
                .OrderBy(e => e)
                .ToListAsync(ct);

        // Any issued material line pointing at this position is reported separately from child
        // work orders.
        var issuedItemDocumentLine = await beasContext.WorkOrderItems
            .AsNoTracking()
            .AnyAsync(item => item.BaseDocEntry == docEntry && item.BaseLineNumber == lineNumber, ct);

        return new WorkOrderPositionDeleteCheckDto
        {
            HasIssuedItemDocumentLine = issuedItemDocumentLine,
            DependentWorkOrderDocEntries = dependentWorkOrders
        };
    }
}
