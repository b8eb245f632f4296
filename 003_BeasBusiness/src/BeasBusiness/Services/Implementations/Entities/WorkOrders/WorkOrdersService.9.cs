/*
 * Builds default values for a new work order from company setup, and gathers and checks the
 * reference data needed to turn a precalculation structure into a work order.
 * GetNewWorkOrderSettingsAsync reads three setup keys and resolves the priority and production
 * type against the database. It then maps the production type's numeric flags onto a fresh DTO.
 * GetWorkOrderStructureLookupsAsync resolves single ids, then batch-queries warehouse items and
 * precalculation positions for the distinct values found in the structure. It passes everything to
 * ValidateWorkOrderStructureLookups and returns the lookups with its results attached.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.ProductionOrder;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Others.WorkOrders.FromCalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        public async Task<WorkOrderDto> GetNewWorkOrderSettingsAsync(CancellationToken ct = default)
        {
            Dictionary<string, string> setup = await ReadCompanySetupAsync(["auftr_typ", "auftr_name", "auftr_prior_id"]);

            string workOrderType = setup.GetValueOrDefault("auftr_typ");
            string customerName = setup.GetValueOrDefault("auftr_name");

            string priorityId = setup.GetValueOrDefault("auftr_prior_id");
            PriorityDB? priority = null;
            // The lookup is skipped when FitsColumn rejects the value for a width of 20. Priority
            // then stays null and the fallback below runs.
            if (FitsColumn(priorityId, 20))
            {
                priority = await FindPriorityAsync(priorityId, ct);
            }
            // A configured id that was not found becomes null here, so an unknown setup value
            // never reaches the DTO.
            priorityId = priority?.PriorityId.Trim();
            if (priorityId == null)
            {
                // The fallback takes the first priority id in the database's ordering. It stays
                // null when the table is empty.
                priorityId = await beasContext.Priorities.AsNoTracking()
                                    .OrderBy(p => p.PriorityId)
                                    .Select(p => p.PriorityId)
                                    .FirstOrDefaultAsync(ct);
                priorityId = priorityId?.Trim();
            }

            ProductionTypeDB? productionType = null;
            if (FitsColumn(workOrderType, 20))
            {
                productionType = await FindProductionTypeAsync(workOrderType, ct);
                // An unknown code also becomes null rather than keeping the raw setup text.
                workOrderType = productionType?.Code.Trim();
            }
            else
            {
                workOrderType = null;
            }

            // Both dates share one value, today at midnight local time.
            DateTime today = DateTime.Today;

            return new WorkOrderDto
            {
                DocEntry = 0,
                Type = workOrderType,
                PriorityId = priorityId,
                CustomerName = customerName,
                OrderDate = today,
                DeliveryDate = today,
                Status = "Open",
                Closed = false,
                TimeCalculate = (productionType?.TimeCalculate ?? 1) == 1,
                Overhead = (productionType?.OverheadCosts ?? 0) == 1,
                PlanningOrder = (productionType?.PlanningOrder ?? 0) == 1,
                Unvisible = (productionType?.Invisible ?? 0) == 1,
                Locked = (productionType?.Locked ?? 0) == 1
            };


        }

        internal async Task<WorkOrderFromCalculationLookups> GetWorkOrderStructureLookupsAsync(List<PrecalculationStructureDB> structure, PrecalculationDB calculation, CancellationToken ct = default)
        {
            // Production type and work center come only from the first structure row. An empty
            // structure passes null to both finders.
            WorkOrderFromCalculationLookups lookups = new WorkOrderFromCalculationLookups
            {
                ProductionTypeId = await FindProductionTypeIdAsync(structure.FirstOrDefault()?.ProductionTypId, ct),
                WorkCenterId = await FindWorkCenterIdAsync(structure.FirstOrDefault()?.WorkCenterId, ct),
                PriorityId = await FindPriorityIdAsync(calculation.ExpressPriority, ct)
            };

            // Rows without Pos are dropped. Item type is trimmed and upper-cased, and step ids go
            // through NormalizeCode, so the step filter below compares normalized codes.
            var positions = structure.Where(i => i.Pos != null).Select(i => new
            {
                Pos = i.Pos!.Value,
                ItemId = i.ItemId?.Trim(),
                ItemType = i.ItemType?.Trim().ToUpperInvariant(),
                WorkingStepValue = WorkOrdersService.NormalizeCode(i.WorkingStepId)
            }).ToList();

            // OfType<string> removes null ids. The distinct lists are used with Contains inside
            // the queries below.
            List<string> itemIds = positions.Select(i => i.ItemId).OfType<string>().Distinct().ToList();
            List<int> positionsKeys = positions.Select(i => i.Pos).Distinct().ToList();
            List<string> workingStepValues = positions.Select(i => i.WorkingStepValue).OfType<string>().Distinct().ToList();

            // When either list is empty, no item query runs and empty collections are assigned, so
            // validation always receives non-null sets.
            if (itemIds.Count > 0 && positionsKeys.Count > 0)
            {
                // The set holds trimmed ids of the items that exist in the warehouse.
                lookups.ItemIds = await beasContext.WareHouseItems.AsNoTracking()
                    .Where(i => itemIds.Contains(i.ItemId))
                    .Select(i => i.ItemId.Trim())
                    .Distinct()
                    .ToHashSetAsync(ct);

                var items = await beasContext.WareHouseItems.AsNoTracking()
                        .Where(i => itemIds.Contains(i.ItemId))
                        .Select(i => new
                        {
                            i.ItemId,
                            i.PurchaseUnitAmount,
                            i.Cost
                        })
                        .ToListAsync(ct);

                // Keys are trimmed ids compared case-insensitively. The two text-like columns are
                // turned into nullable weight and price by ParseNullableDecimal.
                lookups.ItemWeights = items
                    .Select(i => new
                    {
                        ItemId = i.ItemId.Trim(),
                        Weight = ParseNullableDecimal(i.PurchaseUnitAmount),
                        Price = ParseNullableDecimal(i.Cost)
                    }).ToDictionary(
                        i => i.ItemId,
                        i => (Weight: i.Weight, Price: i.Price),
                        StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                lookups.ItemIds = [];
                lookups.ItemWeights = new Dictionary<string, (decimal?, decimal?)>(StringComparer.OrdinalIgnoreCase);
            }

            // Steps are looked up only when there are both positions and step codes to match.
            bool lookupWorkingSteps = positionsKeys.Count > 0 && workingStepValues.Count > 0;
            if (!lookupWorkingSteps)
            {
                lookups.WorkingStepIdsByPosition = new Dictionary<int, HashSet<string>>();
            }

            else
            {
                // Only internal-assembly positions of this precalculation count. A stored step id
                // is accepted only when its position and its normalized code were both collected
                // from the structure.
                var workingSteps = await beasContext.PrecalculationPositions.AsNoTracking()
                    .Where(i => i.PrecalculationId == calculation.Id
                             && positionsKeys.Contains(i.Pos)
                             && i.Assembly == WorkOrderAssemblyMode.Internal
                             && workingStepValues.Contains(i.WsId))
                    .Select(i => new
                    {
                        i.Pos,
                        i.WsId
                    })
                    .ToListAsync(ct);

                // Rows are grouped by position, and blank ids are dropped after trimming. For
                // example, (10,"A "), (10,"a") and (20,"B") give {10:{"A"}, 20:{"B"}}, because the
                // case-insensitive set keeps only one of "A" and "a".
                lookups.WorkingStepIdsByPosition = workingSteps
                    .GroupBy(i => i.Pos)
                    .ToDictionary(
                        g => g.Key,
                        g => g.Select(i => i.WsId.Trim())
                              .Where(v => !string.IsNullOrWhiteSpace(v))
                              .ToHashSet(StringComparer.OrdinalIgnoreCase));
            }

            // The full structure is passed in, including rows without Pos, together with every
            // collection built above.
            lookups.ValidationResults = ValidateWorkOrderStructureLookups(
                structure,
                lookups.ProductionTypeId,
                lookups.WorkCenterId,
                lookups.PriorityId,
                lookups.ItemIds,
                lookups.ItemWeights,
                lookups.WorkingStepIdsByPosition);



            // Callers read ValidationResults from the returned object to see whether the structure
            // can be used.
            return lookups;
        }
    }
}
