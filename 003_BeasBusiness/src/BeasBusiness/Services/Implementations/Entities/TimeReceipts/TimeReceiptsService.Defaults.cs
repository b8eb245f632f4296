/*
 * Fills a time-receipt defaults object from untracked beasContext queries. One step computes
 * planned and open quantity from the unit-of-measure factor and the bookings already made on the
 * same document line; the other copies attributes of a matching resource.
 */
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService
{
    private async Task SetPlannedAndOpenQuantityAsync(
        Models.TimeReceipt.TimeReceiptDefaultsDto defaults, decimal? quantityPlanned, CancellationToken ct)
    {
        // A missing, zero or negative factor falls back to 1, so the planned quantity stays
        // unscaled.
        var uomFactor = defaults.RUoMFactor > 0 ? defaults.RUoMFactor!.Value : 1m;
        var plannedQty = (quantityPlanned ?? 0m) * uomFactor;

        // Sums good quantity, preferring MengeGutRm over MengeGut, over uncancelled bookings
        // without a resource position; the nullable cast makes an empty set yield null.
        var bookedQty = await beasContext.ProductionTimes
            .AsNoTracking()
            .Where(t =>
                t.BelnrId == defaults.DocEntry &&
                t.BelposId == defaults.LineNumber &&
                t.PosId == defaults.LineNumber2 &&
                (t.ResourcenposId == null || t.ResourcenposId == 0) &&
                (t.Cancel == null || t.Cancel == 0))
            .SumAsync(t => (decimal?)(t.MengeGutRm ?? t.MengeGut ?? 0m), ct);

        defaults.PlannedQuantity = plannedQty;
        // Clamped at zero: planned 10 with 12 booked gives 0, not -2.
        defaults.OpenQuantity = Math.Max(0, plannedQty - (bookedQty ?? 0m));
    }

    private async Task EnrichWithResourceDetailsAsync(
        string? resourceId, Models.TimeReceipt.TimeReceiptDefaultsDto defaults, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(resourceId)) return;

        var resource = await beasContext.Resources
            .AsNoTracking()
            .Where(r => r.Code == resourceId)
            .Select(r => new
            {
                r.Description,
                r.Outsourcing,
                r.CostExtended,
                r.CostCenterId,
                r.IsGroupResource
            })
            .FirstOrDefaultAsync(ct);

        // An unknown resource code leaves defaults untouched.
        if (resource is null) return;

        defaults.ResourceId = resourceId.Trim();
        defaults.ResourceName = resource.Description;
        defaults.ExternalWork = IsYes(resource.Outsourcing);
        defaults.CostExtended = resource.CostExtended == 1;
        defaults.DefaultCostCenter = resource.CostCenterId?.Trim();
        defaults.GroupResource = IsYes(resource.IsGroupResource);
    }
}
