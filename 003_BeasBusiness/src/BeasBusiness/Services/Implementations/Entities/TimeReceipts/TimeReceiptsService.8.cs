/*
 * Fills a time receipt defaults object with planned and open quantities from booked production
 * times, and with resource name, outsourcing, cost and cost center data.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.ProductionOrder;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService : ITimeReceiptsRepository
{
    private async Task EnrichAsync(TimeReceiptDefaultsDto defaults, decimal? quantityPlanned, CancellationToken ct)
    {
        // The planned quantity is scaled by the unit factor, which falls back to 1 when missing or
        // not positive; factor 2 and planned 5 give 10, and a null planned quantity gives 0.
        var plannedTotal = (defaults.RUoMFactor is > 0 ? defaults.RUoMFactor.Value : 1m)
                           * (quantityPlanned ?? 0m);
        // Sums the good quantity, preferring MengeGutRm over MengeGut, of uncancelled bookings on
        // this document line and position that have no resource position.
        var confirmed = await beasContext.ProductionTimes.AsNoTracking()
            .Where(t => t.BelnrId == defaults.DocEntry
                     && t.BelposId == defaults.LineNumber
                     && t.PosId == defaults.LineNumber2
                     && (t.ResourcenposId == null || t.ResourcenposId == 0)
                     && (t.Cancel == null || t.Cancel == 0))
            .SumAsync(t => (decimal?)(t.MengeGutRm ?? t.MengeGut ?? 0m), ct) ?? 0m;

        defaults.PlannedQuantity = plannedTotal;
        // Clamped so that over-confirmation gives zero: planned 10 and confirmed 12 give 0.
        defaults.OpenQuantity = Math.Max(0, plannedTotal - confirmed);
    }

    private async Task EnrichResourceAsync(string? resourceId, TimeReceiptDefaultsDto defaults, CancellationToken ct)
    {
        // A blank id or an unknown resource leaves the defaults untouched.
        if (string.IsNullOrWhiteSpace(resourceId)) return;
        var resource = await beasContext.Resources.AsNoTracking()
            .Where(r => r.Code == resourceId)
            .Select(r => new { r.Description, r.Outsourcing, r.CostExtended, r.CostCenterId })
            .FirstOrDefaultAsync(ct);
        if (resource is null) return;
        defaults.ResourceId = resourceId.Trim();
        defaults.ResourceName = resource.Description;
        defaults.ExternalWork = IsYes(resource.Outsourcing);
        defaults.CostExtended = resource.CostExtended == 1;
        defaults.DefaultCostCenter = resource.CostCenterId?.Trim();
    }
}
