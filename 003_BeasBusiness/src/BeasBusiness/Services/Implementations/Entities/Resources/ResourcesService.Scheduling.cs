/*
 * Computes planned capacity hours per resource from today forward, summing calendar rows in the
 * database, then merging codes that differ only by case or surrounding spaces.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.Resources
{
    public partial class ResourcesService : IResourcesRepository
    {
        public async Task<List<ResourceSchedulingDto>> GetSchedulingAsync()
        {
            int futureDays = await GetSchedulingPeriodDaysAsync();
            var windowStart = DateTime.Today;
            // Both bounds are inclusive, so a 7-day period spans today through today plus seven.
            var windowEnd = windowStart.AddDays(futureDays);

            // Each calendar row adds daily hours times machine/person count, with missing values
            // counted as zero.
            var rows = await beasContext.ResourceCalendars.AsNoTracking()
                .Where(rc => rc.DateId >= windowStart && rc.DateId <= windowEnd)
                .GroupBy(rc => rc.Resource)
                .Select(g => new
                {
                    Resource = g.Key,
                    Hours = g.Sum(rc => (rc.CapacityHoursPerDay ?? 0m) * (rc.MachinePersonCount ?? 0m))
                })
                .ToListAsync();

            // Regrouping in memory merges codes such as " ab " and "AB" under the key "AB".
            var grouped = rows
                .Select(x => (x.Resource, x.Hours))
                .ToList()
                .GroupBy(x => x.Resource.Trim().ToUpperInvariant())
                .Select(g => new ResourceSchedulingDto
                {
                    Code = g.Key,
                    PlannedCapacityHours = g.Sum(x => x.Hours)
                })
                .ToList();

            return grouped;
        }
    }
}
