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
        public async Task<List<CockpitWorkOrderDto>> GetWorkOrders(GridQuery gridQuery, CancellationToken cancellationToken)
        {
            // Filter → Sort (fallback DocEntry/LineNumber) → Paginação, aplicados no SQL.
            var query = Formatters.BuildFilter(BuildWorkOrdersBaseQuery(), gridQuery.Filter, WorkOrdersGridMap);
            query = Formatters.BuildSort(query, gridQuery.Sort, WorkOrdersGridMap);

            // Skip and Take need a defined order, so DocEntry then LineNumber is applied only when
            // the client sends no sort.
            if (gridQuery.Sort is null or { Count: 0 })
            {
                query = query
                    .OrderBy(p => p.DocEntry)
                    .ThenBy(p => p.LineNumber);
            }

            // Page is 1-based: Page 3 with MaxToShow 20 skips 40 rows.
            var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

            var workOrders = await query
                .Skip(skip)
                .Take(gridQuery.MaxToShow)
                // Select() evita trazer linhas inteiras de WorkOrderPositionDB: EF traduz a
                // projeção para uma query enxuta (SELECT colA, colB, ... ) em vez de SELECT *.
                .Select(p => new CockpitWorkOrderDto
                {
                    WoId = p.DocEntry,
                    WoPosId = p.LineNumber,
                    ItemCode = p.ItemCode ?? string.Empty,
                    ItemName = p.ItemName,
                    StartDate = p.StartDate,
                    DeliveryDate = p.DeliveryDate,
                    QuantityPlanned = p.QuantityPlanned ?? 0,
                    QuantityMade = p.QuantityMade ?? 0,
                    UnitOfMeasure = p.UnitOfMeasureCode
                })
                .ToListAsync(cancellationToken);

            await PopulateOperationProgress(cancellationToken, workOrders);

            return workOrders;
        }

        /// <summary>
        /// Preenche <see cref="CockpitWorkOrderDto.ProductionProgress"/> de cada OS com os
        /// registros de status do roteiro (posições "master") que casam com
        /// <c>DocEntry == WoId</c> e <c>LineNumber == WoPosId</c>.
        /// </summary>


        private async Task PopulateOperationProgress(CancellationToken cancellationToken, List<CockpitWorkOrderDto> workOrders)
        {
            // An empty page skips the routing query entirely.
            if (workOrders.Count == 0)
            {
                return;
            }

            // Apenas as OSs retornadas na página atual.
            var woKeys = workOrders.Select(w => (w.WoId, w.WoPosId)).ToHashSet();
            var docEntries = workOrders.Select(w => w.WoId).Distinct().ToList();

            // The SQL filter narrows only by DocEntry, so it can return positions outside the
            // page; the exact (DocEntry, LineNumber) match happens in memory at the progressMap
            // step.
            var routingStatus = await beasContext.WorkOrderRoutingStatus.AsNoTracking()
                .Where(r => r.PositionType == "master" && docEntries.Contains(r.DocEntry))
                .OrderBy(r => r.DocEntry)
                .ThenBy(r => r.LineNumber)
                .ThenBy(r => r.LineNumber2)
            .Select(r=> new
                {
                    r.DocEntry,
                    r.LineNumber,
                    r.LineNumber2,
                    r.InWork,
                    r.Closed

                }).ToListAsync(cancellationToken);

            var progressMap = routingStatus
                .Where(r => woKeys.Contains((r.DocEntry, r.LineNumber)))
                .GroupBy(r => (r.DocEntry, r.LineNumber))
                .ToDictionary(
                    g => g.Key,
                    g =>
                    {
                        // LineNumber2 (sequência de operações no roteiro) é o critério
                        // de ordenação: o resultado global e a lista usada para calcular
                        // a fase atual seguem a mesma ordem.
                        var tasks = g.OrderBy(x => x.LineNumber2).ToList();
                        // Total counts every master operation of the position, but only the first
                        // 10 by LineNumber2 are detailed; 14 operations give Total 14 and 10
                        // results.
                        var details = tasks.Take(10)
                            .Select(x => new WorkOrderProgressResultDto
                            {
                                WoId = x.DocEntry,
                                WoPosId = x.LineNumber,
                                WoOperationId = x.LineNumber2,
                                ProgressionId = (x.InWork, x.Closed) switch
                                {
                                    (2, 1) => 3, // finalizado
                                    (1, 0) => 2, // em andamento
                                    (2, 0) => 1, // iniciado
                                    _ => 0    // não iniciado
                                }
                            })
                            .ToList();
                        return (Total: tasks.Count, Details: details);
                    });

            foreach (var wo in workOrders)
            {
                if (progressMap.TryGetValue((wo.WoId, wo.WoPosId), out var progress))
                {
                    wo.ProductionProgress = new WorkOrderProgressDto
                    {
                        Total = progress.Total,
                        Results = progress.Details
                    };
                }
                else
                {
                    // Orders with no master routing rows still get a non-null progress object with
                    // Total 0 and an empty list.
                    wo.ProductionProgress = new WorkOrderProgressDto
                    {
                        Total = 0,
                        Results = []
                    };
                }
            }
        }

        /// <summary>
        /// Appends to each resource's Temporal list in place, in the order the database returns
        /// rows, since the query sets no ordering.
        /// </summary>
        private async Task GetResourcesTemporalAsync(CancellationToken cancellationToken, List<ResourceDto> resources, int periodDays)
        {
            if (resources.Count == 0)
            {
                return;
            }

            var resourceCodes = resources.Select(x => x.ResourceCode).Distinct().ToList();

            // Both bounds are midnight UTC, so with periodDays 7 the window runs from seven days
            // ago at 00:00 to today at 00:00, and readings later today fall outside it.
            var endDate = DateTime.UtcNow.Date;
            var startDate = endDate.AddDays(-periodDays);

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


                // ProducingTime 45 and TotalTime 60 give 75; a missing value or a TotalTime of
                // zero or less yields null, which avoids dividing by zero.
                decimal? utilization = x.ProducingTime != null &&
                                     x.TotalTime != null &&
                                     x.TotalTime.Value > 0
                    ? (x.ProducingTime.Value / x.TotalTime.Value) * 100m
                    : null;

                // The cast truncates, so 66.67 becomes 66, and a null utilization is stored as 0.
                temporal.UtilizationPercent = utilization == null ? 0 : (int)utilization.Value;

                // Rows whose code matches no resource are dropped, and with duplicate codes only
                // the first matching resource receives the entry.
                var resource = resources.FirstOrDefault(r => r.ResourceCode == x.ResourceCode);

                resource?.Temporal.Add(temporal);
            }
        }
    }
}
