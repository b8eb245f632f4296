/*
 * Creates, reads, updates and deletes work order statuses through the EF Core context, returning
 * DTOs. Writes first map the incoming DTO to a domain object and validate it. Create and update
 * stamp the given user and the local time on the row. Create rejects an existing id and puts the
 * new status at the end of the sort order. Delete refuses while any work order still uses the
 * status.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public class WorkOrderStatusesService : IWorkOrderStatusesRepository
    {
        private readonly BeasDbContext beasContext;

        public WorkOrderStatusesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<WorkOrderStatusDto?> GetByKeyAsync(string statusId)
        {
            var entity = await beasContext.WorkOrderStatuses
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.StatusId == statusId);
            // The mapping expression is compiled on every call; the result is null when no row
            // matches.
            return entity == null ? null : WorkOrderStatusMapper.FromDbToDto.Compile()(entity);
        }

        public async Task<WorkOrderStatusDto> CreateAsync(WorkOrderStatusDto dto, string currentUser)
        {
            var domain = WorkOrderStatusMapper.FromDtoToDomain(dto);
            // Validation runs before any database access, so an invalid DTO throws without
            // querying.
            domain.Validate();

            var statusId = domain.StatusId;
            var exists = await beasContext.WorkOrderStatuses.AnyAsync(x => x.StatusId == statusId);
            if (exists)
                throw new InvalidOperationException($"Work order status '{statusId}' already exists.");

            // The cast to int? lets MaxAsync return null on an empty table instead of throwing.
            // For example, an empty table gives SortId 1, and a current maximum of 7 gives 8.
            var maxSortId = await beasContext.WorkOrderStatuses.MaxAsync(x => (int?)x.SortId);
            var sortId = (maxSortId ?? 0) + 1;
            // One captured time fills both created and modified stamps, so they match on a new
            // row.
            var now = DateTime.Now;
            var entity = new WorkOrderStatusDB
            {
                StatusId = statusId,
                Description = domain.Description,
                PercentId = domain.PercentId,
                Locked = domain.Locked ? 1 : 0,
                SortId = sortId,
                SetLocked = null,
                SetLockedReason = null,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
            beasContext.WorkOrderStatuses.Add(entity);
            await beasContext.SaveChangesAsync();
            return WorkOrderStatusMapper.FromDbToDto.Compile()(entity);
        }

        public async Task<WorkOrderStatusDto> UpdateAsync(string statusId, WorkOrderStatusDto dto, string currentUser)
        {
            var domain = WorkOrderStatusMapper.FromDtoToDomain(dto);
            domain.Validate();

            // This query is tracked, unlike GetByKeyAsync, so SaveChangesAsync detects the edits
            // below.
            var entity = await beasContext.WorkOrderStatuses.FirstOrDefaultAsync(x => x.StatusId == statusId);
            if (entity == null)
                throw new KeyNotFoundException($"Work order status '{statusId}' not found.");

            // The status id, SortId and created fields keep their stored values; the DTO's own id
            // is not applied.
            entity.Description = domain.Description;
            entity.PercentId = domain.PercentId;
            entity.Locked = domain.Locked ? 1 : 0;
            entity.ModifiedTimestamp = DateTime.Now;
            entity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            return WorkOrderStatusMapper.FromDbToDto.Compile()(entity);
        }

        public async Task DeleteAsync(string statusId)
        {
            var entity = await beasContext.WorkOrderStatuses.FirstOrDefaultAsync(x => x.StatusId == statusId);
            if (entity == null)
                throw new KeyNotFoundException($"Work order status '{statusId}' not found.");

            // Any reference blocks deletion; for example, a count of 3 reports "used by 3 work
            // order(s)".
            var usedByCount = await beasContext.WorkOrders.CountAsync(w => w.StatusId == statusId);
            if (usedByCount > 0)
                throw new InvalidOperationException($"Work order status '{statusId}' cannot be deleted because it is used by {usedByCount} work order(s).");

            beasContext.WorkOrderStatuses.Remove(entity);
            await beasContext.SaveChangesAsync();
        }
    }
}
