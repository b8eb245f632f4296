/*
 * Updates one work order position from a DTO, then the parent work order header sent with it. The
 * position is loaded, and the quantities, warehouse and dates are validated before any field
 * changes, so a rejected request writes nothing. The DTO fields are copied onto the tracked
 * entity, the schedule may be cleared, and the position is saved. If a header exists, it is saved
 * separately, close and reopen transitions publish webhooks, and project and print flag changes
 * are pushed to related rows by bulk updates. Quantity follow-ups and capacity handling run last,
 * and the response is mapped from the in-memory entity.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq.Expressions;
using BeasBusiness.Database;
using BeasBusiness.Mappings.Entities.Items;
using BeasBusiness.Mappings.Entities.System;
using BeasBusiness.Mappings.Entities.WorkOrder.Material;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.Entities.InventoryDocuments.Transfers;
using BeasBusiness.Models.Entities.Items;
using BeasBusiness.Models.Entities.System;
using BeasBusiness.Models.Entities.WorkOrder.CumulatedQuantity;
using BeasBusiness.Models.Entities.WorkOrder.Labor;
using BeasBusiness.Models.Entities.WorkOrder.Labor.Dto;
using BeasBusiness.Models.Entities.WorkOrder.LaborVariance;
using BeasBusiness.Models.Entities.WorkOrder.MachineVariance;
using BeasBusiness.Models.Entities.WorkOrder.Material;
using BeasBusiness.Models.Entities.WorkOrder.MaterialVariance;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.Filters;
using BeasBusiness.Others.CapacityPlanning;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.InventoryDocuments.Transfers;
using BeasBusiness.Services.Repositories.Items;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.WorkOrder.Distribution;
using BeasBusiness.Services.Repositories.WorkOrder.Labor;
using BeasBusiness.Services.Repositories.WorkOrder.Material;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using LinqKit;
using BeasBusiness.Models.Entities.WorkOrder;
using BeasBusiness.Models.Entities.WorkOrder.CumulatedQuantity.Dto;
using BeasBusiness.Models.Entities.WorkOrder.MachineVariance.Dto;
using BeasBusiness.Models.Entities.WorkOrder.MaterialVariance.Dto;
using BeasBusiness.Models.System;
using System.Data.Common;
using BeasBusiness.Mappings.Entities.WorkOrder.CumulatedQuantity;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    /// <summary>
    /// Service layer responsible for managing Work Order Positions (subitems of production orders).
    /// </summary>
    public partial class WorkOrderPositionsService(IBeasContext beasContext, BeasLogger logger, IUnitOfWork unitOfWork, IWarehouseRepository warehouseRepository, IWorkOrderMaterialrepository workOrderMaterialRepository, IItemsRepository itemsRepository, IWorkOrderMaterialLogService workOrderMaterialLogService, IWebhookPublisher webhookPublisher, IWorkOrderPositionMaterialSyncRepository materialSyncRepository, IWorkOrderPositionLaborSyncService laborSyncService, IU_BE_AWKService beAwkSyncService) : IWorkOrderPositionsRepository
    {
        #region ------------------------------- ODATA -------------------------------

        /// <summary>
        /// Updates an existing work order position.
        /// </summary>
        /// <remarks>
        /// Business rules and known edge cases:
        /// <para>- Quantity changes on a position of a COLLECTIVE order are rejected (409).</para>
        /// <para>- A quantity change may clear the position's schedule, depending on the capacity planning settings.</para>
        /// <para>- Work order header changes (project, print flag) are propagated to the positions.</para>
        /// </remarks>
        public async Task<WorkOrderPositionDto?> UpdateAsync(int docEntry, int lineNumber, WorkOrderPositionDto dto, string? currentUser)
        {
            // The position is looked up by both keys and stays tracked, so the assignments below
            // are written by the later SaveChangesAsync; a missing row raises
            // EntityNotFoundException carrying both keys.
            var existing = await beasContext.WorkOrdersPositions
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                ?? throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);

            // This is computed before any field is overwritten, so it compares incoming with
            // stored values. For example, stored 10 and incoming 10 gives false, and the zero
            // check and collective-order check below then do not apply.
            var modifiesQuantity = dto.QuantityConsumption != existing.QuantityConsumption;

            // Validate quantity:
            // 1) quantity must not be negative
            // 2) if quantity changed, require value > 0 (zero is invalid for production)
            EnsureNotNegative(dto.QuantityConsumption, "Qty. to produce");
            EnsureNotNegative(dto.QuantityPlanned, "Qty. planned");
            EnsureNotNegative(dto.QuantityOrdered, "Qty. ordered");

            // Zero is only rejected when the quantity actually changes. Stored 0 sent back as 0
            // passes, while stored 5 sent as 0 throws.
            if (modifiesQuantity && dto.QuantityConsumption == 0)
            {
                throw new ArgumentException("Please enter production quantity.");
            }

            // Both codes are trimmed and compared ordinally. " W1" against "W1", or null against
            // null, counts as unchanged and skips the warehouse check, but "w1" against "W1"
            // triggers it.
            if (!string.Equals(existing.WarehouseCode?.Trim(), dto.WarehouseCode?.Trim(), StringComparison.Ordinal))
            {
                await EnsureWarehouseAvailableForItemAsync(existing.ItemCode, dto.WarehouseCode, CancellationToken.None);
            }

            // The stored and incoming delivery dates are both passed here, before the position is
            // overwritten.
            PlanningWindow.ValidateIfChanged(existing.DeliveryDate, dto.DeliveryDate,
                "Delivery date");

            // The header may be missing. In that case wo?.CollectiveOrder is null, so the 409
            // check cannot fire and the whole header block after the first save is skipped.
            var wo = await beasContext.WorkOrders
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry);
            // A collective order is rejected only when the quantity changes; other fields of its
            // positions can still be edited.
            if (modifiesQuantity && wo?.CollectiveOrder == 1)
            {
                throw new RenrizaOperationException("The quantity of a collective order position cannot be changed.", 409);
            }

            if (wo != null)
            {
                // This is the last validation, and it runs before the first assignment, so any
                // exception up to here leaves the tracked entity untouched.
                PlanningWindow.ValidateIfChanged(wo.DeliveryDate, dto.WoDeliveryDate,
                    "Work order delivery date");
            }

            // Most fields are overwritten as sent, including nulls. Only QuantityPlanned,
            // QuantityWaste and UnitConversionFactor keep their stored value when the DTO leaves
            // them null.
            existing.StatusId = dto.StatusId;
            existing.WarehouseCode = dto.WarehouseCode;
            existing.QuantityOrdered = dto.QuantityOrdered;
            existing.QuantityConsumption = dto.QuantityConsumption;
            existing.QuantityPlanned = dto.QuantityPlanned ?? existing.QuantityPlanned;
            existing.QuantityWaste = dto.QuantityWaste ?? existing.QuantityWaste;
            existing.UnitConversionFactor = dto.UnitConversionFactor ?? existing.UnitConversionFactor;
            existing.Project = dto.Project;
            // The task number from the DTO is stored as a resolved uid; GetTaskNumberAsync
            // converts it back for the response.
            existing.ProjectTaskUid = await ResolveProjectTaskUidAsync(dto.Project, dto.ProjectTask);
            existing.AdditionalText = dto.AdditionalText;
            // Boolean DTO flags are persisted as 1 or 0 integers.
            existing.Confirmed = dto.Approved ? 1 : 0;
            existing.CanModifyWo = dto.AllowChanges ? 1 : 0;
            existing.StartCapacityPlanning = dto.CapacityPlanning ? 1 : 0;
            existing.StartDisposition = dto.MaterialPlanning ? 1 : 0;
            existing.StartBooking = dto.StartBooking ? 1 : 0;
            existing.StartTimeRequest = dto.StartTimeRequest ? 1 : 0;
            // The print flag is stored as text "J" or "N"; readers below trim it before comparing
            // with "J".
            existing.PrintFlag = dto.PrintFlag ? "J" : "N";
            existing.PrintDate = dto.PrintDate;
            existing.RevisionLevel = dto.RevisionLevel;
            existing.StartDatePlanned = dto.StartDatePlanned;
            existing.StartStructureDate = dto.StartStructureDate;
            existing.RawMaterialId = dto.RawMaterialId;
            existing.MatchCode = dto.MatchCode;
            existing.Din = dto.Din;
            existing.BranchId = dto.BranchId;
            existing.QcInspectionPlanId = dto.QcInspectionPlanId;
            existing.SchemaId = dto.SchemaId;
            existing.AccountWip = dto.AccountWip?.Trim();
            existing.AccountVariance = dto.AccountVariance?.Trim();
            existing.StlItemCode = dto.StlItemCode;
            existing.VariantRoutingIndex = dto.VariantRoutingIndex;
            existing.SalesPrice = dto.SalesPrice;
            existing.StandardCostId = dto.StandardCostId;
            existing.BatchId = dto.BatchId;
            existing.SortOrder = dto.SortOrder;
            // StartDate and EndDate taken from the DTO may be overridden to null just below.
            existing.StartDate = dto.StartDate;
            existing.EndDate = dto.EndDate;
            existing.DeliveryDate = dto.DeliveryDate;

            // A quantity change may invalidate the schedule of the position, depending on capacity planning.
            var capacityPlanner = new PositionCapacityPlanner(beasContext, logger);
            // Because of short-circuiting, IsCapacityPlanningActiveAsync is only awaited when the
            // quantity changed. The decision also takes the header's TimeCalculate (null without a
            // header) and the position's Closed value.
            var clearsSchedule = modifiesQuantity
                && PositionCapacityPlanner.ClearsScheduleOnQuantityChange(await capacityPlanner.IsCapacityPlanningActiveAsync(), wo?.TimeCalculate, existing.Closed);

            if (clearsSchedule)
            {
                // Clearing the schedule wins over any start and end dates the caller sent.
                existing.StartDate = null;
                existing.EndDate = null;
            }

            // The stored documents are only replaced when a list is supplied; a null list keeps
            // the current value.
            if (dto.DocumentEntries != null)
                existing.Documents = WorkOrderPositionDocumentsCodec.Serialize(dto.DocumentEntries);

            existing.UDF1 = dto.UDF1;
            existing.UDF2 = dto.UDF2;
            existing.UDF3 = dto.UDF3;
            existing.UDF4 = dto.UDF4;
            existing.UDF5 = dto.UDF5;
            existing.UDF6 = dto.UDF6;
            existing.UDF7 = dto.UDF7;
            existing.UDF8 = dto.UDF8;
            existing.UDF9 = dto.UDF9;
            existing.UDF10 = dto.UDF10;
            existing.UDF11 = dto.UDF11;
            existing.UDF12 = dto.UDF12;
            existing.UDF13 = dto.UDF13;
            existing.UDF14 = dto.UDF14;
            existing.UDF15 = dto.UDF15;

            // The timestamp uses local time.
            existing.ModifiedTimestamp = DateTime.Now;
            existing.ModifiedUser = currentUser;

            // The position is committed here, before any header change. A failure in the header
            // section afterwards leaves this save in place.
            await beasContext.SaveChangesAsync();

            // Work order header fields sent with the position are saved on the header and
            // propagated to the positions where needed.
            if (wo != null)
            {
                // Prior values are captured before the header is overwritten, so that transitions
                // can be detected. A null or non-"J" print flag counts as not printed.
                var previousProject = wo.Project;
                var previousPrintFlag = wo.PrintFlag != null && wo.PrintFlag.Trim() == "J";
                var wasClosed = wo.Closed;

                // All header fields are overwritten from the Wo* DTO properties, including nulls.
                wo.DeliveryDate = dto.WoDeliveryDate;
                wo.Closed = dto.WoClosed;
                wo.Locked = dto.WoLocked;
                wo.AdditionalText = dto.WoAdditionalText;
                wo.Project = dto.WoProject;
                wo.StatusId = dto.WoStatusId;
                wo.PrintFlag = dto.WoPrintFlag ? "J" : "N";

                await beasContext.SaveChangesAsync();

                await SyncHeaderItemCodeAsync(docEntry, wo);

                // Events fire only on a transition; closed to closed, or open to open, publishes
                // nothing.
                if (!wasClosed && dto.WoClosed)
                {
                    await webhookPublisher.PublishWorkOrderEventAsync("workorders.closed", docEntry);
                }
                else if (wasClosed && !dto.WoClosed)
                {
                    await webhookPublisher.PublishWorkOrderEventAsync("workorders.reopened", docEntry);
                }

                // This is a plain string comparison, so null against an empty project counts as a
                // change.
                var projectWasChanged = dto.WoProject != previousProject;
                if (projectWasChanged)
                {
                    // ExecuteUpdateAsync issues a set-based UPDATE directly in the database,
                    // bypassing the change tracker. It covers every position of the document,
                    // including the one just saved, but does not update the in-memory existing
                    // entity.
                    await beasContext.WorkOrdersPositions
                        .Where(x => x.DocEntry == docEntry)
                        .ExecuteUpdateAsync(s => s.SetProperty(x => x.Project, dto.WoProject));

                    await beasContext.WorkOrderMaterials
                        .Where(x => x.DocEntry == docEntry)
                        .ExecuteUpdateAsync(s => s.SetProperty(x => x.Project, dto.WoProject));
                }

                // WO print-flag propagation: when the work order print flag changed, the open
                // positions of that work order take over the new print flag.
                if (dto.WoPrintFlag != previousPrintFlag)
                {
                    // Only open positions take over the header print flag; if none are open,
                    // nothing is updated.
                    var groupLineNumbers = await OpenLineNumbersAsync(docEntry);

                    if (groupLineNumbers.Count > 0)
                    {
                        if (dto.WoPrintFlag)
                        {
                            // Only positions not already marked "J" are updated. This keeps the
                            // original print date of positions that were already printed, while
                            // null flags are treated as not printed.
                            await beasContext.WorkOrdersPositions
                                .Where(x => x.DocEntry == docEntry
                                    && groupLineNumbers.Contains(x.LineNumber)
                                    && (x.PrintFlag == null
                                    || x.PrintFlag.Trim() != "J"))
                                .ExecuteUpdateAsync(s => s
                                    .SetProperty(x => x.PrintFlag, "J")
                                    .SetProperty(x => x.PrintDate, DateTime.Now));
                        }
                        else
                        {
                            // back to not printed: the print date is cleared as well
                            await beasContext.WorkOrdersPositions
                                .Where(x => x.DocEntry == docEntry
                                    && groupLineNumbers.Contains(x.LineNumber)
                                    && x.PrintFlag != null
                                    && x.PrintFlag.Trim() == "J")
                                .ExecuteUpdateAsync(s => s
                                    .SetProperty(x => x.PrintFlag, "N")
                                    .SetProperty(x => x.PrintDate, (DateTime?)null));
                        }
                    }
                }
            }

            // Follow-ups run after all saves and bulk updates, with the flag computed before the
            // fields were copied.
            await RunQuantityChangeFollowUpsAsync(docEntry, modifiesQuantity);
            // Capacity handling receives the tracked position as saved, which may have its
            // schedule cleared.
            await ApplyCapacityAfterSaveAsync(capacityPlanner, existing, false);

            // The compiled mapping is cached across calls. It reads the in-memory entity, so
            // project or print flag values changed only by the bulk updates above are not
            // reflected in the response.
            var responseDto = ExpressionCompileCache.CompileCached(WorkOrderPositionMapper.FromDbToDto)(existing);
            // The stored task uid is converted back into a task number so that the response
            // matches the input format.
            responseDto.ProjectTask = await GetTaskNumberAsync(existing.ProjectTaskUid);
            return responseDto;
        }
        #endregion
    }
}
