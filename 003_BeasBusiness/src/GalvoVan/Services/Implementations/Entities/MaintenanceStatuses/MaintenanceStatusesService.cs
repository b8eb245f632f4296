/*
 * Manages maintenance status rows keyed by their status ID. Create and update first map the DTO to
 * a domain object and validate it before touching the database. Create rejects duplicate IDs and
 * puts the new status at the end of the sort order. Update changes only description, percent and
 * locked, plus the audit fields. Delete removes a status by ID.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Maintenance;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MaintenanceStatuses;

public class MaintenanceStatusesService : IMaintenanceStatusesRepository
{
    private readonly BeasDbContext beasContext;

    public MaintenanceStatusesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<MaintenanceStatusDto?> GetByKeyAsync(string statusId)
    {
        // A read-only query without change tracking; an unknown ID returns null rather than
        // throwing.
        var entity = await beasContext.MaintenanceStatuses
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.StatusId == statusId);

        return entity == null ? null : MaintenanceStatusMapper.FromDbToDto.Compile()(entity);
    }

    public async Task<MaintenanceStatusDto> CreateAsync(MaintenanceStatusDto dto, string currentUser)
    {
        var domain = MaintenanceStatusMapper.FromDtoToDomain(dto);
        // Validation runs on the domain object before any query, so invalid input never reaches
        // the existence check or the insert.
        domain.Validate();

        // A duplicate status ID throws InvalidOperationException before anything is added.
        var exists = await beasContext.MaintenanceStatuses
            .AnyAsync(x => x.StatusId == domain.StatusId);

        if (exists)
        {
            throw new InvalidOperationException($"Maintenance status '{domain.StatusId}' already exists.");
        }

        // New statuses are placed after all existing ones: for example, with SortIds 1 to 4 the
        // next one is 5, and on an empty table it is 1.
        var nextSortId = (await beasContext.MaintenanceStatuses.MaxAsync(x => (int?)x.SortId) ?? 0) + 1;
        var now = DateTime.Now;

        var entity = new MaintenanceStatusDB
        {
            StatusId = domain.StatusId,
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

        beasContext.MaintenanceStatuses.Add(entity);
        await beasContext.SaveChangesAsync();

        return MaintenanceStatusMapper.FromDbToDto.Compile()(entity);
    }

    public async Task<MaintenanceStatusDto> UpdateAsync(string statusId, MaintenanceStatusDto dto, string currentUser)
    {
        var domain = MaintenanceStatusMapper.FromDtoToDomain(dto);
        domain.Validate();

        var entity = await beasContext.MaintenanceStatuses
            .FirstOrDefaultAsync(x => x.StatusId == statusId);

        if (entity == null)
        {
            throw new KeyNotFoundException($"Maintenance status '{statusId}' not found.");
        }

        // StatusId, SortId and the SetLocked fields are not changed here, so updating cannot
        // rename a status or move it in the order.
        entity.Description = domain.Description;
        entity.PercentId = domain.PercentId;
        entity.Locked = domain.Locked ? 1 : 0;
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return MaintenanceStatusMapper.FromDbToDto.Compile()(entity);
    }

    public async Task DeleteAsync(string statusId)
    {
        // An unknown ID throws KeyNotFoundException; otherwise the row is removed and saved at
        // once.
        var entity = await beasContext.MaintenanceStatuses
            .FirstOrDefaultAsync(x => x.StatusId == statusId);

        if (entity == null)
        {
            throw new KeyNotFoundException($"Maintenance status '{statusId}' not found.");
        }

        beasContext.MaintenanceStatuses.Remove(entity);
        await beasContext.SaveChangesAsync();
    }
}
