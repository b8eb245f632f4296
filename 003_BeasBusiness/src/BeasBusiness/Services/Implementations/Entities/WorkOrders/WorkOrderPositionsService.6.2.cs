/*
 * Reads, creates, updates and deletes work order position rows, each keyed by DocEntry and
 * LineNumber, for the IWorkOrderPositionsRepository interface. Each method opens its own
 * AppDbContext and disposes it when done, so no tracked state is shared between calls. A lookup
 * loads the parent work order together with the position. A delete also recomputes the parent's
 * Status in the same context before one SaveChangesAsync, so the removal and the new status are
 * saved together.
 */
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        public async Task<WorkOrderPositionDto?> GetWorkOrderPositionByDocEntryAndLineNumber(int docEntry, int lineNumber)
        {
            await using var context = new AppDbContext();

            // FirstOrDefaultAsync returns null when no row matches, and the method then returns
            // null without querying the parent.
            WorkOrderPositionDB? workOrderpositionDB = await context.WorkOrderPositions.Where(wop => wop.DocEntry == docEntry && wop.LineNumber == lineNumber).FirstOrDefaultAsync();

            if (workOrderpositionDB == null)
                return null;

            // The header is looked up separately by DocEntry, and its DTO, or null if none is
            // found, is passed into the position's ToDto.
            WorkOrderDB? workOrderDB = await context.WorkOrders.Where(wo => wo.DocEntry == docEntry).FirstOrDefaultAsync();

            return workOrderpositionDB?.ToDto(workOrderDB?.ToDto());
        }

        public async Task<bool> CreateWorkOrderPosition(int docEntry, int lineNumber, WorkOrderPositionDto dto)
        {
            await using var context = new AppDbContext();

            // The call returns false when no work order has this DocEntry; the new row's contents
            // come only from dto.
            WorkOrderDB? workOrderDB = context.WorkOrders.Where(wo => wo.DocEntry == docEntry).FirstOrDefault();

            if (workOrderDB == null)
                return false;

            WorkOrderPositionDB workOrderPositionDB = new(dto);

            await context.WorkOrderPositions.AddAsync(workOrderPositionDB);
            await context.SaveChangesAsync();

            return true;
        }

        public async Task<bool> UpdateWorkOrderPosition(int docEntry, int lineNumber, WorkOrderPositionDto dto)
        {
            await using var context = new AppDbContext();

            WorkOrderPositionDB? workOrderPositionDB = await context.WorkOrderPositions.Where(wop => wop.DocEntry == docEntry && wop.LineNumber == lineNumber).FirstOrDefaultAsync();

            if (workOrderPositionDB == null)
                return false;
             
            // Only these fields are copied from dto; DocEntry and LineNumber on the tracked row
            // stay as they are.
            workOrderPositionDB.ItemNumber = dto.ItemNumber;
            workOrderPositionDB.PlannedQuantity = dto.PlannedQuantity;
            workOrderPositionDB.PartNumber = dto.PartNumber;
            workOrderPositionDB.IsBatchNumberManaged = dto.IsBatchNumberManaged;
            workOrderPositionDB.IsSerialNumberManaged = dto.IsSerialNumberManaged;
            workOrderPositionDB.Warehouse = dto.Warehouse;
            workOrderPositionDB.BinLocation = dto.BinLocation;
            workOrderPositionDB.PostingDate = dto.PostingDate;
            workOrderPositionDB.TimeInSeconds = dto.TimeInSeconds;
            workOrderPositionDB.Comments = dto.Comments;
            
            await context.SaveChangesAsync();

            return true;
        }

        public async Task<bool> DeleteWorkOrderPosition(int docEntry, int lineNumber)
        {
            await using var context = new AppDbContext();

            WorkOrderPositionDB? workOrderPositionDB = context.WorkOrderPositions.Where(wop => wop.DocEntry == docEntry && wop.LineNumber == lineNumber).FirstOrDefault();

            if (workOrderPositionDB == null)
                return false;

            // This is the navigation property, which may be null; RecomputeWorkOrderStatusAsync
            // returns early in that case.
            WorkOrderDB workOrderDB = workOrderPositionDB.WorkOrder;

            context.WorkOrderPositions.Remove(workOrderPositionDB);

            await RecomputeWorkOrderStatusAsync(context, workOrderDB);

            await context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Status "R", compared case-insensitively, is never changed.
        /// </summary>
        private async Task RecomputeWorkOrderStatusAsync(AppDbContext context, WorkOrderDB? workOrder)
        {
            if (workOrder is null)
                return;

            if (string.Equals(workOrder.Status, "R", StringComparison.OrdinalIgnoreCase))
                return;

            // This count comes from the database, so it still includes rows whose removal is
            // tracked but not yet saved.
            int posCount = await context.WorkOrderPositions
                .AsNoTracking()
                .CountAsync(p => p.DocEntry == workOrder.DocEntry);

            // Pending deletions for this DocEntry are subtracted. For example, 3 stored rows minus
            // 1 deleted gives 2, so Status becomes "P". 1 stored row minus 1 deleted gives 0, so
            // Status becomes "O".
            posCount -= context.ChangeTracker.Entries<WorkOrderPositionDB>()
                .Count(e => e.State == EntityState.Deleted && e.Entity.DocEntry == workOrder.DocEntry);

            workOrder.Status = posCount > 0 ? "P" : "O";
        }
    }
}
