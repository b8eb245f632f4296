/*
 * Manages maintenance statuses directly in the database, including their SortId list position.
 * CreateAsync and UpdateAsync validate the mapped domain object, change tracked entities and save
 * once, so renumbering done by PlaceAndRenumberAsync on other rows is committed in the same
 * SaveChangesAsync. InListOrder sets the order that renumbering starts from. DeleteAsync refuses a
 * status that a maintenance object still references.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Maintenance;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MaintenanceStatuses
{
    public class MaintenanceStatusesService : IMaintenanceStatusesRepository
    {
        public IQueryable<global::BeasBusiness.Models.Maintenance.MaintenanceStatus.MaintenanceStatusDto> Get() => beasContext.MaintenanceStatuses.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Maintenance.MaintenanceStatusMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public MaintenanceStatusesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<MaintenanceStatusDto?> GetByKeyAsync(string statusId)
        {
            var status = await beasContext.MaintenanceStatuses
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.StatusId == statusId);

            // Maps the one loaded row with the same expression Get uses, compiled through
            // ExpressionCompileCache; null when no status has this id.
            return status == null ? null : ExpressionCompileCache.CompileCached<Func<MaintenanceStatusDB, MaintenanceStatusDto>>(MaintenanceStatusMapper.FromDbToDto).Invoke(status);
        }

        public async Task<MaintenanceStatusDto> CreateAsync(MaintenanceStatusDto dto, string currentUser)
        {
            var domain = MaintenanceStatusMapper.FromDtoToDomain(dto);
            domain.Validate();

            // A duplicate id is rejected before anything is added.
            if (await beasContext.MaintenanceStatuses.AnyAsync(x => x.StatusId == domain.StatusId))
            {
                throw new AlreadyExistsException("MAINTENANCE_STATUS", domain.StatusId);
            }

            var now = DateTime.Now;

            var entity = new MaintenanceStatusDB
            {
                StatusId = domain.StatusId,
                Description = domain.Description,
                PercentId = domain.PercentId,
                Locked = domain.Locked ? 1 : 0,
                SortId = domain.SortId ?? await NextSortIdAsync(),
                SetLocked = null,
                SetLockedReason = null,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            if (domain.SortId != null)
            {
                // The new entity is not yet added, but PlaceAndRenumberAsync only needs it in
                // memory and leaves its id out of the query.
                await PlaceAndRenumberAsync(entity, domain.SortId);
            }

            beasContext.MaintenanceStatuses.Add(entity);
            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached<Func<MaintenanceStatusDB, MaintenanceStatusDto>>(MaintenanceStatusMapper.FromDbToDto).Invoke(entity);
        }

        public async Task<MaintenanceStatusDto> UpdateAsync(string statusId, MaintenanceStatusDto dto, string currentUser)
        {
            var domain = MaintenanceStatusMapper.FromDtoToDomain(dto);
            domain.Validate();

            var entity = await beasContext.MaintenanceStatuses
                .FirstOrDefaultAsync(x => x.StatusId == statusId);

            if (entity == null)
            {
                throw new EntityNotFoundException("MAINTENANCE_STATUS", statusId);
            }

            // StatusId itself never changes; the route id picks the row.
            entity.Description = domain.Description;
            entity.PercentId = domain.PercentId;
            entity.Locked = domain.Locked ? 1 : 0;

            // Two nulls count as equal, so nothing moves; changing SortId to null moves the status
            // to the end, where renumbering gives it the last number.
            if (domain.SortId != entity.SortId)
            {
                await PlaceAndRenumberAsync(entity, domain.SortId);
            }

            entity.ModifiedTimestamp = DateTime.Now;
            entity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached<Func<MaintenanceStatusDB, MaintenanceStatusDto>>(MaintenanceStatusMapper.FromDbToDto).Invoke(entity);
        }

        internal static IQueryable<MaintenanceStatusDB> InListOrder(IQueryable<MaintenanceStatusDB> statuses)
        {
            // Statuses with a SortId come first in ascending order, those without follow, and
            // StatusId breaks ties.
            return statuses
                .OrderByDescending(x => x.SortId != null)
                .ThenBy(x => x.SortId)
                .ThenBy(x => x.StatusId);
        }

        private async Task<int> NextSortIdAsync()
        {
            return (await beasContext.MaintenanceStatuses.MaxAsync(x => x.SortId) ?? 0) + 1;
        }

        private async Task PlaceAndRenumberAsync(MaintenanceStatusDB status, int? place)
        {
            var statusId = status.StatusId;
            // Loaded with tracking, so the new numbers set below are saved by the caller's
            // SaveChangesAsync.
            var others = await InListOrder(beasContext.MaintenanceStatuses.Where(x => x.StatusId != statusId))
                .ToListAsync();

            // Example: with A1 B2 C3 D4, moving B to 4 leaves others A1 C3 D4 and sets movingDown,
            // so insertAt counts SortId <= 4, giving 3, and the order becomes A C D B.
            var movingDown = place != null && status.SortId != null && place > status.SortId;

            int position = place ?? others.Count;
            // Moving D from 4 to 2 counts SortId < 2, giving 1, so the order becomes A D B C; rows
            // without a SortId are never counted, so the placed status lands before them.
            int insertAt = place == null ? others.Count : others.Count(x => x.SortId != null && (movingDown
                ? x.SortId <= position
                : x.SortId < position));

            others.Insert(insertAt, status);

            // Every status, including the one placed, gets its index plus one.
            for (int i = 0; i < others.Count; i++)
            {
                others[i].SortId = i + 1;
            }
        }

        public async Task DeleteAsync(string statusId)
        {
            // The id is trimmed, and null becomes empty, before the lookup.
            statusId = (statusId ?? "").Trim();

            var entity = await beasContext.MaintenanceStatuses
                .FirstOrDefaultAsync(x => x.StatusId == statusId);

            if (entity == null)
            {
                throw new EntityNotFoundException("MAINTENANCE_STATUS", statusId);
            }

            // Stored statuses are trimmed before comparing, so padded values still count as a
            // reference.
            var inUse = await beasContext.MaintenanceObjects
                .AnyAsync(x => x.Status != null && x.Status.Trim() == statusId);

            if (inUse)
            {
                throw new EntityInUseException("MAINTENANCE_STATUS", new object[] { statusId }, new[] { "MAINTENANCE_OBJECT" });
            }

            // The remaining SortId values are not renumbered, so a gap can be left.
            beasContext.MaintenanceStatuses.Remove(entity);
            await beasContext.SaveChangesAsync();
        }
    }
}
