/*
 * Attaches a work-order summary to each cockpit resource. The summary holds the number of distinct
 * open routing operations that start before today plus periodDays, and up to three of the earliest
 * as "DocEntry/LineNumber/PosId" strings. All matching operations for all resources are loaded in
 * one query and then grouped in memory per resource.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit;

public partial class CockpitService : ICockpitRepository
{
    public async Task EnrichResourcesAsync(List<ResourceDto> resources, int periodDays, CancellationToken cancellationToken)
    {
        // Returning early skips the database query entirely when there are no resources.
        if (resources.Count == 0)
            return;

        var resourceIds = resources.Select(r => r.Id).ToList();

        var today = DateTime.Today;
        // There is no lower bound, so operations that started earlier are included. With
        // periodDays 7 and today the 10th, starts before midnight of the 17th count.
        var windowEnd = today.AddDays(periodDays);

        var operations = await beasContext.WorkOrderRoutings
            .AsNoTracking()
            .Where(o => o.Closed == false
                     && o.StartDate != null
                     && o.StartDate < windowEnd
                     && o.ResourceId != null
                     && resourceIds.Contains(o.ResourceId))
            .Select(o => new
            {
                ResourceId = o.ResourceId!,
                StartDate = o.StartDate,
                o.DocEntry,
                o.LineNumber,
                o.PosId
            })
            .ToListAsync(cancellationToken);

        // The count removes duplicate (DocEntry, LineNumber, PosId) keys, so repeated rows for one
        // operation are counted once.
        var counts = operations
            .GroupBy(o => o.ResourceId)
            .ToDictionary(g => g.Key, g => g.Select(o => (o.DocEntry, o.LineNumber, o.PosId)).Distinct().Count());

        var recordsById = operations
            .GroupBy(o => o.ResourceId)
            .ToDictionary(g => g.Key, g => g
                .OrderBy(o => o.StartDate).ThenBy(o => o.DocEntry).ThenBy(o => o.LineNumber).ThenBy(o => o.PosId)
                .Take(3)
                .Select(o => $"{o.DocEntry}/{o.LineNumber}/{o.PosId}")
                .ToList());

        // Resources with no matching operations get Total 0 and an empty Results list.
        foreach (var resource in resources)
        {
            resource.WorkOrders = new ResourceWOsDto
            {
                Total = counts.TryGetValue(resource.Id, out var total) ? total : 0,
                Results = recordsById.TryGetValue(resource.Id, out var records) ? records : []
            };
        }
    }
}
