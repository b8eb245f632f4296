/*
 * Provides create, read, update and delete for work order statuses through the EF Core context.
 * Reads use no tracking and project rows to DTOs with the mapper's expression. Writes first map
 * the DTO to a domain object and call Validate. They then copy its fields onto a database entity,
 * save, and map the saved entity back to a DTO.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public class WorkOrderStatusesService(BeasDbContext beasContext) : IWorkOrderStatusesRepository
{
    /// <summary>
    /// Returns an unexecuted query, so the mapper projection is translated into the query and runs
    /// only when the caller enumerates it.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.WorkOrder.WorkOrderStatus.WorkOrderStatusDto> Get() => beasContext.WorkOrderStatuses.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderStatusMapper.FromDbToDto);
    public async Task<WorkOrderStatusDto?> GetByKeyAsync(string statusId)
    {
        var entity = await beasContext.WorkOrderStatuses
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.StatusId == statusId);

        // FromDbToDto is an expression tree; Compile turns it into a delegate so it can map one
        // in-memory entity.
        return entity is null ? null : WorkOrderStatusMapper.FromDbToDto.Compile()(entity);
    }

    public async Task<WorkOrderStatusDto?> CreateAsync(WorkOrderStatusDto dto, string currentUser)
    {
        var domain = WorkOrderStatusMapper.FromDtoToDomain(dto);
        domain.Validate();
        var statusId = domain.StatusId;

        // A status key may exist only once; a match throws before anything is added.
        if (await beasContext.WorkOrderStatuses.AnyAsync(x => x.StatusId == statusId))
            throw new AlreadyExistsException("WORK_ORDER_STATUS", statusId);

        // Max over the nullable SortId gives null on an empty table, so the first status gets 0 +
        // 1 = 1; a current maximum of 7 gives 8.
        var nextSortId = (await beasContext.WorkOrderStatuses.MaxAsync(x => x.SortId)).GetValueOrDefault() + 1;
        var now = DateTime.Now;

        var entity = new WorkOrderStatusDB
        {
            StatusId = statusId,
            Description = domain.Description,
            PercentId = domain.PercentId,
            Locked = domain.Locked ? 1 : 0,
            SortId = nextSortId,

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

    public async Task<WorkOrderStatusDto?> UpdateAsync(string statusId, WorkOrderStatusDto dto, string currentUser)
    {
        var domain = WorkOrderStatusMapper.FromDtoToDomain(dto);
        domain.Validate();

        // The entity is tracked here, so the assignments below are written by SaveChangesAsync.
        var entity = await beasContext.WorkOrderStatuses
            .FirstOrDefaultAsync(x => x.StatusId == statusId);

        if (entity == null)
            throw new EntityNotFoundException("WORK_ORDER_STATUS", statusId);

        // Only description, percent, lock flag and modification fields change; key, SortId and
        // creation fields keep their stored values.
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
        var entity = await beasContext.WorkOrderStatuses
            .FirstOrDefaultAsync(x => x.StatusId == statusId);

        if (entity == null)
            throw new EntityNotFoundException("WORK_ORDER_STATUS", statusId);

        // Any work order still using this status blocks the delete and names WORK_ORDER as the
        // referencing entity.
        var isInUse = await beasContext.WorkOrders.CountAsync(w => w.StatusId == statusId) > 0;

        if (isInUse)
            throw new EntityInUseException("WORK_ORDER_STATUS", new object[] { statusId }, new[] { "WORK_ORDER" });

        beasContext.WorkOrderStatuses.Remove(entity);
        await beasContext.SaveChangesAsync();
    }
}
