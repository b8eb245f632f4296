/*
 * Maps priority records between the database and DTOs, keyed by the string PriorityId. A read runs
 * untracked and returns null for an unknown id. Create builds a new entity from the DTO with audit
 * fields filled. Update and delete first load the tracked entity, throw KeyNotFoundException if it
 * is absent, and then save through the shared context.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Priority;
using BeasBusiness.Models.Priority;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Priorities
{
    /// <summary>
    /// Provides operations for managing priorities.
    /// </summary>
    public class PrioritiesService : IPrioritiesRepository
    {
        private readonly BeasDbContext beasContext;

        public PrioritiesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<PriorityDto?> GetByKeyAsync(string priorityId)
        {
            var entity = await beasContext.Priorities
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.PriorityId == priorityId);

            // The mapper expression is compiled on each call, so every read pays that cost.
            return entity is null ? null : PriorityMapper.FromDbToDto.Compile().Invoke(entity);
        }

        public async Task<PriorityDto> CreateAsync(PriorityDto dto, string currentUser)
        {
            // One captured time keeps CreatedTimestamp and ModifiedTimestamp identical on a new
            // row.
            var now = DateTime.Now;

            // Only PriorityId is trimmed, so a DTO id of " P1 " is stored as "P1". The lookups in
            // this class compare the passed id as given, without trimming.
            var dbEntity = new PriorityDB
            {
                PriorityId = dto.PriorityId.Trim(),
                Description = dto.Description,
                CapacityUtilizationPercent = dto.CapacityUtilizationPercent,
                TransitionTimePercent = dto.TransitionTimePercent,
                PoolFactor = dto.PoolFactor,
                ImmediateOrder = dto.ImmediateOrder,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.Priorities.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // Maps the entity that was just saved, with no second query.
            return PriorityMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<PriorityDto> UpdateAsync(string priorityId, PriorityDto dto, string currentUser)
        {
            // Tracked query, because the assignments below must be detected when the context
            // saves.
            var dbEntity = await beasContext.Priorities
                .FirstOrDefaultAsync(x => x.PriorityId == priorityId);

            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Priority with ID '{priorityId}' not found.");
            }

            // PriorityId and the created audit fields are never changed here, so the key of a
            // record stays fixed once created.
            dbEntity.Description = dto.Description;
            dbEntity.CapacityUtilizationPercent = dto.CapacityUtilizationPercent;
            dbEntity.TransitionTimePercent = dto.TransitionTimePercent;
            dbEntity.PoolFactor = dto.PoolFactor;
            dbEntity.ImmediateOrder = dto.ImmediateOrder;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return PriorityMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string priorityId)
        {
            var dbEntity = await beasContext.Priorities
                .FirstOrDefaultAsync(x => x.PriorityId == priorityId);

            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Priority with ID '{priorityId}' not found.");
            }

            // The removal only reaches the database when SaveChangesAsync runs on the next line.
            beasContext.Priorities.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
