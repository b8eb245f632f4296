/*
 * Loads resource status history from the database for the given resources over the last periodDays
 * days and appends one utilization entry per row to the matching resource's Temporal list. The
 * method fills the caller's list in place and returns nothing.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderOperation;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        /// <summary>
        /// Preenche <see cref="CockpitWorkOrderDto.ProductionProgress"/> de cada OS com os
        /// registros de status do roteiro (posições "master") que casam com
        /// <c>DocEntry == WoId</c> e <c>LineNumber == WoPosId</c>.
        /// </summary>


        private async Task GetResourcesTemporalAsync(CancellationToken cancellationToken, List<ResourceDto> resources, int periodDays)
        {
            // An empty list returns before any query is sent to the database.
            if (resources.Count == 0)
            {
                return;
            }

            // Codes are made distinct so the Contains filter carries each code once.
            var resourceCodes = resources.Select(x => x.ResourceCode).Distinct().ToList();

            // Both bounds are UTC midnights, so with periodDays 7 the window runs from midnight
            // seven days ago to midnight today. A timestamp later than midnight today falls
            // outside the window.
            var endDate = DateTime.UtcNow.Date;
            var startDate = endDate.AddDays(-periodDays);

            // Rows are not ordered, so entries reach Temporal in whatever order the query returns
            // them.
            var rows = await beasContext.ResourceStatusDetails
                .AsNoTracking()
                .Where(r =>
                    r.CurrentDateTime != null &&
                    r.CurrentDateTime >= startDate &&
                    r.CurrentDateTime <= endDate &&
                    r.ResourceCode != null &&
                    resourceCodes.Contains(r.ResourceCode))
                .Select(r => new
                {
                    r.ResourceCode,
                    r.CurrentDateTime,
                    r.ProducingTime,
                    r.TotalTime
                })
                .ToListAsync(cancellationToken);

            foreach (var x in rows)
            {

                var temporal = new ResourceTemporalDto
                {
                    RegisteredAt = x.CurrentDateTime,
                };


                // ProducingTime 30 and TotalTime 120 give 25. A null time or a TotalTime of zero
                // or less gives null.
                decimal? utilization = x.ProducingTime != null &&
                                     x.TotalTime != null &&
                                     x.TotalTime.Value > 0
                    ? (x.ProducingTime.Value / x.TotalTime.Value) * 100m
                    : null;

                // The cast truncates, so 33.9 becomes 33. A null utilization is stored as 0.
                temporal.UtilizationPercent = utilization == null ? 0 : (int)utilization.Value;

                // If several resources share a code, only the first one receives entries. Rows
                // whose code matches no resource are dropped.
                var resource = resources.FirstOrDefault(r => r.ResourceCode == x.ResourceCode);

                resource?.Temporal.Add(temporal);
            }
        }
    }
}
