/*
 * Gives each resource its count of open work-order routings starting before the end of a period,
 * plus the keys of up to three with the earliest start. Data for all resources is loaded in one
 * query and then grouped in memory.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        // Adds `workOrders = { total, results }` to each resource in place. We fetch the whole
        // window once and split it in memory: `total` counts distinct operations — one
        // (DocEntry, LineNumber, PosId) triple per WO — while `results` keeps the closest WOs as
        // their composite keys (`$"{DocEntry}/{LineNumber}/{PosId}"`).
        private async Task LoadWorkOrders(List<ResourceDto> resources, int periodDays, CancellationToken cancellationToken)
        {
            // An empty list returns at once, so no query runs with an empty Contains.
            if (resources.Count == 0)
            {
                return;
            }

            var resourceIds = resources.Select(r => r.Id).ToList();
            // The window has no lower bound, so overdue open operations count too. On the 10th
            // with periodDays 7, rows qualify when StartDate is before midnight of the 17th.
            var windowEnd = DateTime.Today.AddDays(periodDays);

            var rows = await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(o => o.Closed == false
                    && o.StartDate != null && o.StartDate < windowEnd
                    && o.ResourceId != null && resourceIds.Contains(o.ResourceId))
                .Select(o => new
                {
                    o.ResourceId,
                    o.StartDate,
                    o.DocEntry,
                    o.LineNumber,
                    o.PosId,
                })
                .ToListAsync(cancellationToken);

            // Distinct ensures that several routing rows sharing one (DocEntry, LineNumber, PosId)
            // triple count once.
            var totals = rows.GroupBy(o => o.ResourceId)
                .ToDictionary(g => g.Key, g => g.Select(o => new { o.DocEntry, o.LineNumber, o.PosId }).Distinct().Count());

            // Here rows are not made distinct. Two rows with the same triple could both appear
            // among the three keys.
            var results = rows.GroupBy(o => o.ResourceId)
                .ToDictionary(g => g.Key, g => g
                    .OrderBy(o => o.StartDate).ThenBy(o => o.DocEntry).ThenBy(o => o.LineNumber).ThenBy(o => o.PosId)
                    .Take(3)
                    .Select(o => $"{o.DocEntry}/{o.LineNumber}/{o.PosId}")
                    .ToList());

            foreach (var resource in resources)
            {
                resource.WorkOrders = new ResourceWOsDto
                {
                    Total = totals.TryGetValue(resource.Id, out var total) ? total : 0,
                    Results = results.TryGetValue(resource.Id, out var ids) ? ids : [],
                };
            }
        }
    }
}
