/*
 * Updates and deletes work order positions and works out cut-off quantities, using the shared
 * beasContext change tracker and the followUps runner. UpdateAsync loads a position, copies the
 * DTO through ApplyTypedFields and saves. When the item code changed, it then pushes the new item
 * into materials, allocations, demand, reservations and the header, and returns the re-read
 * position. DeleteAsync first asks CanDeleteAsync, then bulk-deletes dependent rows for every
 * affected line inside one transaction, removes the positions children-first and brings the header
 * item in line. CollectPositionAndSubassembliesAsync gathers a position and all its descendants,
 * and CalculateCutOffQuantityAsync rounds a quantity up to the next hundred and subtracts a
 * converted cut-off.
 */
using BeasBusiness.Models.WorkOrder.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Exceptions;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Models.WorkOrder.WorkOrderAllocation;
using BeasBusiness.Models.Business.BusinessDocument;
using BeasBusiness.Services.Implementations.Entities.WorkOrders.Templates;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Copies the editable DTO fields onto a tracked position and stamps it with the local time
        /// and the given user; the caller still has to call SaveChangesAsync.
        /// </summary>
        private static void ApplyTypedFields(
            WorkOrderPositionDB db,
            WorkOrderPositionDto dto,
            int? projectTaskUid,
            DateTime? deliveryDate,
            string currentUser)
        {
            // Plain assignments overwrite even when the DTO value is null, so a null here clears
            // the stored value.
            db.MatchCode               = dto.MatchCode;
            db.Din                     = dto.Din;
            db.RevisionLevel           = dto.RevisionLevel;
            db.BatchId                 = dto.BatchId;
            db.AdditionalText          = dto.AdditionalText;
            db.RawMaterialId           = dto.RawMaterialId;
            // From here, fields using ?? keep the stored value when the DTO leaves them null, so
            // these fields can be left untouched by a partial DTO.
            db.StatusId                = dto.StatusId ?? db.StatusId;
            db.SortOrder               = dto.SortOrder ?? db.SortOrder;
            db.BranchId                = dto.BranchId ?? db.BranchId;
            db.QcInspectionPlanId      = dto.QcInspectionPlanId ?? db.QcInspectionPlanId;
            db.SalesPrice              = dto.SalesPrice ?? db.SalesPrice;
            db.SchemaId                = dto.SchemaId ?? db.SchemaId;
            // Account codes are trimmed, so a whitespace-only value is stored as an empty string
            // rather than keeping the old one.
            db.AccountWip              = dto.AccountWip?.Trim() ?? db.AccountWip;
            db.AccountVariance         = dto.AccountVariance?.Trim() ?? db.AccountVariance;
            db.StartStructureDate      = dto.StartStructureDate;
            db.StartDatePlanned        = dto.StartDatePlanned;
            db.StartDate               = dto.StartDate;
            db.EndDate                 = dto.EndDate;
            db.DeliveryDate            = deliveryDate;
            db.Project                 = dto.Project;
            db.ProjectTaskUid          = projectTaskUid;
            // The boolean flags are stored in database form: "J"/"N" for the print flag and 1/0
            // for the other switches.
            db.PrintFlag               = dto.PrintFlag ? "J" : "N";
            db.PrintDate               = dto.PrintDate;
            db.Confirmed               = dto.Approved ? 1 : 0;
            db.CanModifyWo             = dto.AllowChanges ? 1 : 0;
            db.StartCapacityPlanning   = dto.CapacityPlanning ? 1 : 0;
            db.StartDisposition        = dto.MaterialPlanning ? 1 : 0;
            db.StartBooking            = dto.StartBooking ? 1 : 0;
            db.StartTimeRequest        = dto.StartTimeRequest ? 1 : 0;
            db.UDF1                    = dto.UDF1;
            db.UDF2                    = dto.UDF2;
            db.UDF3                    = dto.UDF3;
            db.UDF4                    = dto.UDF4;
            db.UDF5                    = dto.UDF5;
            db.UDF6                    = dto.UDF6;
            db.UDF7                    = dto.UDF7;
            db.UDF8                    = dto.UDF8;
            db.UDF9                    = dto.UDF9;
            db.UDF10                   = dto.UDF10;
            db.UDF11                   = dto.UDF11;
            db.UDF12                   = dto.UDF12;
            db.UDF13                   = dto.UDF13;
            db.UDF14                   = dto.UDF14;
            db.UDF15                   = dto.UDF15;
            db.ModifiedTimestamp       = DateTime.Now;
            db.ModifiedUser            = currentUser;
        }

        /// <summary>
        /// Walks the parent/child links of one work order breadth-first, starting at lineNumber,
        /// and returns that line plus all its descendants with parents before their children.
        /// </summary>
        private async Task<List<int>> CollectPositionAndSubassembliesAsync(
            int docEntry, int lineNumber, CancellationToken ct)
        {
            // Loads only line and parent numbers without tracking, then builds a
            // parent-to-children map in memory; lines with no parent are left out of the map.
            var edges = (await beasContext.WorkOrdersPositions.AsNoTracking()
                    .Where(p => p.DocEntry == docEntry)
                    .Select(p => new { p.LineNumber, p.ParentLineNumber })
                    .ToListAsync(ct))
                .Where(p => p.ParentLineNumber != null)
                .GroupBy(p => p.ParentLineNumber!.Value)
                .ToDictionary(g => g.Key, g => g.Select(p => p.LineNumber).ToList());

            var visited = new List<int>();
            var seen = new HashSet<int>();
            var queue = new Queue<int>([lineNumber]);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                // The seen set stops duplicate or cyclic links from visiting a line twice or
                // looping forever.
                if (!seen.Add(current)) continue;
                visited.Add(current);
                if (edges.TryGetValue(current, out var children))
                    foreach (var child in children) queue.Enqueue(child);
            }
            return visited;
        }


        /// <summary>
        /// Throws InvalidOperationException when CanDeleteAsync refuses, using its ReasonKey, or a
        /// built message when no key is set.
        /// </summary>
        public async Task DeleteAsync(
            int docEntry, int lineNumber, string currentUser, CancellationToken ct = default)
        {
            var check = await CanDeleteAsync(docEntry, lineNumber, ct);
            if (!check.CanDelete)
                throw new InvalidOperationException(
                    check.ReasonKey ?? $"WorkOrderPosition {docEntry}-{lineNumber} cannot be deleted ({check.Blocker}).");

            // The header is loaded and tracked before the deletes, so it can be cleared or
            // re-synced afterwards in the same transaction.
            var header = await beasContext.WorkOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct);
            var affected = check.AffectedLineNumbers;
            // The reversed list puts deeper lines first, provided AffectedLineNumbers lists
            // parents before children. For example, [1, 2, 3, 4] becomes [4, 3, 2, 1].
            var deepestFirst = affected.AsEnumerable().Reverse().ToList();

            // A transaction is opened only for relational providers, because ExecuteDeleteAsync
            // hits the database at once and bypasses SaveChanges. Disposing it uncommitted after
            // an exception rolls back all the deletes.
            await using var tx = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(ct)
                : null;

            // Dependent rows of every affected line are bulk-deleted before the positions
            // themselves are removed.
            await beasContext.WorkOrderRoutingTools.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.ResourceAllocations.Where(x => x.DocumentId == docEntry && x.DocumentPositionId != null && affected.Contains(x.DocumentPositionId.Value)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPools.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPlanningLinks.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPlannings.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderRoutings.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderMaterials.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            // Reservations are matched through their base document fields and the work order base
            // type, rather than through DocEntry and LineNumber.
            await beasContext.Reservations.Where(x => x.BaseType == ReservationWorkOrderBaseType && x.BaseDocEntry == docEntry && x.BaseLineNum != null && affected.Contains(x.BaseLineNum.Value)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPositionParameters.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderCalculationSchemas.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPositionJournals.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderAllocations.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderConfigVarEntries.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPositionReservations.Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)).ExecuteDeleteAsync(ct);
            var positions = await beasContext.WorkOrdersPositions
                .Where(p => p.DocEntry == docEntry && affected.Contains(p.LineNumber))
                .ToListAsync(ct);
            // Self-reference is RESTRICT; remove children before their parents.
            beasContext.WorkOrdersPositions.RemoveRange(
                positions.OrderBy(p => deepestFirst.IndexOf(p.LineNumber)));
            // Only the position removals go through the change tracker and are written here.
            await beasContext.SaveChangesAsync(ct);

            if (header is not null)
            {
                var remaining = await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .AnyAsync(p => p.DocEntry == docEntry, ct);
                // If positions remain, the header item is re-synced from them. If none remain, the
                // header item is cleared, and saved only when it was set.
                if (remaining)
                    await SyncHeaderItemCodeAsync(docEntry, header, ct);
                else if (header.Item is not null)
                {
                    header.Item = null;
                    await beasContext.SaveChangesAsync(ct);
                }
            }

            // Commit comes last, so the header change and all the deletes succeed or fail
            // together.
            if (tx is not null) await tx.CommitAsync(ct);
        }

        /// <summary>
        /// Marks the check result as blocked and sets a translation key for the reason, then
        /// returns the same instance. Blockers other than the two named ones fall back to the
        /// generic in-use key, and None yields a null key.
        /// </summary>
        private static WorkOrderPositionDeleteCheckDto Blocked(
            WorkOrderPositionDeleteCheckDto result, WorkOrderPositionDeleteBlocker blocker)
        {
            result.CanDelete = false;
            result.Blocker   = blocker;
            result.ReasonKey = blocker switch
            {
                WorkOrderPositionDeleteBlocker.None                => null,
                WorkOrderPositionDeleteBlocker.LinkedToProject     => "WORK_ORDER_POSITIONS.DELETE_BLOCKED_LINKED_TO_PROJECT",
                WorkOrderPositionDeleteBlocker.ChangesNotAllowed   => "WORK_ORDER_POSITIONS.DELETE_BLOCKED_CHANGES_NOT_ALLOWED",
                _                                                    => "WORK_ORDER_POSITIONS.DELETE_BLOCKED_IN_USE"
            };
            return result;
        }

        /// <summary>
        /// Throws NotFoundException when the position does not exist. Returns the re-read position,
        /// or the input DTO if the re-read finds nothing.
        /// </summary>
        public async Task<WorkOrderPositionDto> UpdateAsync(
            int docEntry,
            int lineNumber,
            WorkOrderPositionDto dto,
            string currentUser)
        {
            var position = await beasContext.WorkOrdersPositions
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                ?? throw new NotFoundException($"WorkOrderPosition {docEntry}-{lineNumber} not found.");

            int? projectTaskUid = dto.ProjectTaskUid;
            // A task code is resolved to a UID only when no UID was sent and both the position
            // company and the DTO project code are non-blank. Otherwise the sent UID, possibly
            // null, is stored.
            if (dto.ProjectTaskCode is not null &&
                !projectTaskUid.HasValue &&
                !string.IsNullOrWhiteSpace(position.Company) &&
                !string.IsNullOrWhiteSpace(dto.ProjectCode))
            {
                projectTaskUid = await ResolveProjectTaskUidAsync(position.Company, dto.ProjectCode!, dto.ProjectTaskCode!);
            }

            // Both values are captured before ApplyTypedFields so the later follow-ups can compare
            // old and new state.
            var quantityChanged = position.Quantity != dto.Quantity;
            var oldRawMaterialId = position.RawMaterialId;
            var processedTargets = new Dictionary<int, WorkOrderProcessedHeaderTarget>();
            string? oldItemCode = null;
            string? oldExternalItemCode = null;
            string? newItemCode = null;
            string? newExternalItemCode = null;
            int? newItemsGroupCode = position.ItemsGroupCode;

            var itemChanged = position.ItemCode != dto.ItemCode;
            if (itemChanged)
            {
                // The old item code and its external UDF value are read before the new item code
                // is set, for use when the materials and header are refreshed.
                oldItemCode = position.ItemCode;
                oldExternalItemCode = await UdfValueAsync(LegacyWorkOrderMaterialRefreshUdfs.ItemCode1, docEntry, LegacyWorkOrderMaterialRefreshUdfs.LineTableName, lineNumber);
                var itemInfo = await GetItemInformationAsync(dto.ItemCode);
                newItemCode = dto.ItemCode;
                position.ItemCode = dto.ItemCode;
                // If item information is not found, the current items group is kept.
                newItemsGroupCode = itemInfo?.ItemsGroupCode ?? position.ItemsGroupCode;
                // Processed header targets are captured before anything changes and reapplied at
                // the end of the update.
                processedTargets = await GetProcessedHeaderTargetsAsync(docEntry, 0);
                await ClearConfigVarEntriesAsync(docEntry, lineNumber);
            }

            ApplyTypedFields(position, dto, projectTaskUid, dto.DeliveryDate, currentUser);

            // This save also writes the new ItemCode set in the item-change block.
            await beasContext.SaveChangesAsync();

            // External UDFs are written only when the DTO carries a collection; null leaves them
            // as they are.
            if (dto.ExternUdfs is { } externUdfs)
            {
                await UpsertExternUdfsAsync(docEntry, lineNumber, externUdfs);
            }

            // itemChanged is true only when the item code differed, so this block runs only after an
            // item change; ApplyTypedFields does not copy ItemCode itself.
            if (itemChanged)
            {
                await ReflectItemChangeInMaterialsAndHeaderAsync(docEntry, lineNumber, oldItemCode, position.ItemCode, quantityChanged, oldExternalItemCode);
                // The new items group is set only after the materials and header have been updated
                // with the new item.
                position.ItemsGroupCode = newItemsGroupCode;
                await SaveDemandPositionChangeAsync(position.Company ?? GetCurrentCompanyDb(), position.DemandId, position.DemandPos, position.ItemCode);
                var allocations = await beasContext.WorkOrderAllocations
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ToListAsync();
                // Every allocation of this line takes the new item and items group.
                foreach (var allocation in allocations)
                {
                    allocation.ItemCode = position.ItemCode;
                    allocation.ItemsGroupCode = newItemsGroupCode;
                }
                if (allocations.Count > 0)
                {
                    var demand = await beasContext.WorkOrderDemands
                        .FirstOrDefaultAsync(x => x.DemandId == position.DemandId && x.DemandPos == position.DemandPos);
                    if (demand is not null)
                    {
                        // The demand quantity and the allocated quantity are both set to the
                        // allocation total; for example, allocations of 5 and 3 give 8 for each.
                        demand.DemandQuantity = allocations.Sum(x => x.AllocationQuantity);
                        demand.QuantityAllocation = allocations.Sum(x => x.AllocationQuantity);
                    }
                }
                await beasContext.SaveChangesAsync();
            }
            await RunQuantityChangeFollowUpsAsync(docEntry, quantityChanged);
            // Completed quantities are refreshed for statuses 3 and 4, and the flag passed is true
            // only for status 4.
            if (position.StatusId is 3 or 4)
                await RefreshAndPersistCompletedQuantitiesAsync(docEntry, position.StatusId == 4);

            await SyncPlannedPublicationForChangedFieldsAsync(
                position,
                quantityChanged: quantityChanged,
                rawMaterialChanged: oldRawMaterialId != dto.RawMaterialId,
                routingSideChangeUserId: currentUser);
            // Runs after every update, not only item changes, so the header item follows the
            // current positions.
            await SyncHeaderItemCodeAsync(docEntry, null, position);

            // The supplier, machine reservation and plant reservation refreshes run only after an
            // item change, and only after everything above has been saved.
            if (itemChanged)
            {
                await RefreshRawMaterialSuppliersAsync(docEntry);
                await RefreshMachineReservationsAsync(docEntry);
                await followUps.RunAsync(
                    [$"/odata4/v1/Reservation/PlantReservation({docEntry},{lineNumber})"],
                    TimeSpan.FromSeconds(15),
                    "Work order position item change follow-ups");
            }

            if (processedTargets.Count > 0)
            {
                await ApplyCreateTimeProcessedHeaderChangesAsync(docEntry, 0, processedTargets);
            }

            return await GetByIdAsync(docEntry, lineNumber) ?? dto;
        }

        /// <summary>
        /// Returns a completed task when the quantity is unchanged. Otherwise it hands the two
        /// OData paths, the QuantityFollowUpBudget time limit and a label to followUps.
        /// </summary>
        private Task RunQuantityChangeFollowUpsAsync(int docEntry, bool quantityChanged)
        {
            if (!quantityChanged)
            {
                return Task.CompletedTask;
            }

            return followUps.RunAsync(
                [
                    $"/odata4/v1/WorkorderBom/CalcTotalQuantity({docEntry},0,0)",
                    $"/odata4/v1/WorkorderPos/SerialNumberReservation({docEntry},0)",
                ],
                QuantityFollowUpBudget,
                "Quantity-change follow-up");
        }

        /// <summary>
        /// Blank item codes and zero or negative quantities return the quantity unchanged.
        /// </summary>
        public async Task<decimal> CalculateCutOffQuantityAsync(
            string itemCode,
            decimal quantity,
            CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(itemCode) || quantity <= 0)
                return quantity;

            var company = beasContext.Database.GetConnectionString() ?? "";
            var item = await beasContext.Items
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode)
                .Select(x => new { x.CutOffUom, x.CutOff })
                .FirstOrDefaultAsync(ct);

            // Unit conversion factors are tried in turn until one is positive; if none is, a
            // factor of 1 is used.
            var factor = await ConvertUomFactorAsync(company, item?.CutOffUom, "PCE", itemCode, ct);
            if (factor <= 0)
                factor = await ConvertUomFactorAsync(company, item?.CutOffUom, "STK", itemCode, ct);
            if (factor <= 0)
                factor = await ConvertUomFactorAsync(company, item?.CutOffUom, "UN", itemCode, ct);
            if (factor <= 0)
                factor = 1m;

            // If the item is not found, the cut-off is 0 and the result is just the quantity
            // rounded up to the next hundred.
            var convertedCutOff = (item?.CutOff ?? 0m) * factor;
            // Example: quantity 250 with cut-off 20 and factor 1 gives Math.Ceiling(2.5) * 100 -
            // 20 = 280.
            return Math.Ceiling(quantity / 100m) * 100m - convertedCutOff;
        }
    }
}
