/*
 * Stores menu assignments through the injected BeasDbContext; each row links a target type and
 * target id to a preset, with a priority. Upsert and delete clean up the key the same way before
 * looking up a row, so " u " and "U" name the same target. Listing maps rows to DTOs inside the
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Menu;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Menu {
    public class MenuAssignmentsService : IMenuAssignmentsRepository {
        private readonly BeasDbContext beasContext;

        public MenuAssignmentsService(BeasDbContext beasContext)
            => this.beasContext = beasContext;

        public async Task<IReadOnlyList<MenuAssignmentDto>> GetAllAsync()
            => await beasContext.MenuAssignments
                                .AsNoTracking()
                                .Select(MenuMappers.AssignmentFromDbToDto)
                                .ToListAsync();

        public async Task<MenuAssignmentDto> UpsertAsync(string targetType,
                                                         string targetId,
                                                         string presetId,
                                                         int priority) {
            // targetType and presetId must be non-null because Trim is called on them. A null
            // targetId becomes an empty string, so a key can have no id. The type is upper-cased
            // so that readers can compare it with fixed letters such as "U".
            var type = targetType.Trim().ToUpperInvariant();
            var id = (targetId ?? "").Trim();
            var preset = presetId.Trim();

            // The lookup is tracked, so setting fields on the found row is enough for
            // SaveChangesAsync to write an update.
            var dbEntity = await beasContext.MenuAssignments
                                            .FirstOrDefaultAsync(x => x.TargetType == type
                                                                   && x.TargetId == id);

            if (dbEntity is not null) {
                dbEntity.PresetId = preset;
                dbEntity.Priority = priority;
                dbEntity.Modified = DateTime.UtcNow;
            } else {
                dbEntity = new() {
                    TargetType = type,
                    TargetId = id,
                    PresetId = preset,
                    Priority = priority,
                    Modified = DateTime.UtcNow,
                };
                beasContext.MenuAssignments.Add(dbEntity);
            }

            await beasContext.SaveChangesAsync();
            // The mapping expression that GetAllAsync uses in its query is turned into a delegate
            // and applied to the saved entity, so this result has the same shape as the list.
            return MenuMappers.AssignmentFromDbToDto.CompileCached()(dbEntity);
        }

        public async Task DeleteAsync(string targetType,
                                      string targetId) {
            var type = targetType.Trim().ToUpperInvariant();
            var id = (targetId ?? "").Trim();

            var dbEntity = await beasContext.MenuAssignments
                                            .FirstOrDefaultAsync(x => x.TargetType == type
                                                                   && x.TargetId == id);
            // Deleting a key that has no row does nothing and raises no error.
            if (dbEntity is null)
                return;

            beasContext.MenuAssignments.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
