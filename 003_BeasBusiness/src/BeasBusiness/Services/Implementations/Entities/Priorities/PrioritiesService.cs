/*
 * Implements create, read, update and delete for priorities over the injected EF Core context,
 * mapping between database rows, domain objects and DTOs through PriorityMapper. Reads use
 * no-tracking queries, while update and delete load a tracked row so that SaveChangesAsync writes
 * the change. Create rejects an id that matches an existing one ignoring case, and delete is
 * refused while any open work order still references the priority. Each single-entity result
 * reuses the same cached compiled form of the mapping expression that Get projects with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;

using BeasBusiness.Data;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Mappings.Entities.Priority;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Utils;

namespace BeasBusiness.Services.Implementations.Entities.Priorities
{
    public class PrioritiesService : IPrioritiesRepository
    {
        /// <summary>
        /// The mapping stays an expression, so the query provider can translate it and callers can
        /// add filters before the query runs.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Priority.PriorityDto> Get() => beasContext.Priorities.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Priority.PriorityMapper.FromDbToDto);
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

            if (entity == null)
                return null;

            // FromDbToDto is an expression meant for query projection; the cache compiles it once
            // into a delegate for mapping an already loaded row.
            var map = ExpressionCompileCache.CompileCached<Func<PriorityDB, PriorityDto>>(PriorityMapper.FromDbToDto);
            return map(entity);
        }

        private Task<bool> KeyIsTakenAsync(string priorityId)
        {
            // Both sides are upper-cased, so "high" collides with an existing "HIGH", unlike the
            // exact comparison in GetByKeyAsync.
            var upperId = priorityId.ToUpperInvariant();
            return beasContext.Priorities
                .AsNoTracking()
                .AnyAsync(x => x.PriorityId.ToUpper() == upperId);
        }

        public async Task<PriorityDto> CreateAsync(PriorityDto dto, string currentUser)
        {
            // The id is trimmed before validation, so " P1 " is validated, checked and stored as
            // "P1".
            var domain = PriorityMapper.FromDtoToDomain(dto, dto.PriorityId.Trim());
            domain.ValidateForCreate();
            var id = domain.PriorityId;

            if (await KeyIsTakenAsync(id))
                throw new AlreadyExistsException("PRIORITY", id);

            // Created and modified stamps share one local time, so a new row starts with identical
            // audit values.
            var now = DateTime.Now;

            var dbEntity = new PriorityDB
            {
                PriorityId = id,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            PriorityMapper.ApplyDomainToDb(domain, dbEntity);

            beasContext.Priorities.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            var map = ExpressionCompileCache.CompileCached<Func<PriorityDB, PriorityDto>>(PriorityMapper.FromDbToDto);
            return map(dbEntity);
        }

        public async Task<PriorityDto> UpdateAsync(string priorityId, PriorityDto dto, string currentUser)
        {
            // Tracked on purpose: the property changes below are only saved because the context
            // tracks this row.
            var dbEntity = await beasContext.Priorities
                .FirstOrDefaultAsync(x => x.PriorityId == priorityId);

            if (dbEntity == null)
                throw new EntityNotFoundException("PRIORITY", priorityId);

            // The key comes from the stored row, not the DTO, so an update cannot change
            // PriorityId.
            var domain = PriorityMapper.FromDtoToDomain(dto, dbEntity.PriorityId.Trim());
            domain.ValidateForUpdate(dbEntity);

            PriorityMapper.ApplyDomainToDb(domain, dbEntity);

            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            var map = ExpressionCompileCache.CompileCached<Func<PriorityDB, PriorityDto>>(PriorityMapper.FromDbToDto);
            return map(dbEntity);
        }

        public async Task DeleteAsync(string priorityId)
        {
            var dbEntity = await beasContext.Priorities
                .FirstOrDefaultAsync(x => x.PriorityId == priorityId);

            if (dbEntity == null)
                throw new EntityNotFoundException("PRIORITY", priorityId);

            // Only work orders that are not closed block deletion; closed ones referencing this
            // priority do not.
            var inWorkOrders = await beasContext.WorkOrders
                .AsNoTracking()
                .AnyAsync(w => w.PriorityId == priorityId && !w.Closed);

            if (inWorkOrders)
                throw new EntityInUseException("PRIORITY", new object[] { priorityId }, ["WORK_ORDER"]);

            beasContext.Priorities.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
