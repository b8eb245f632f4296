/*
 * Stores and removes menu assignments, each linking a target, given as a type and an id, to a
 * preset with a priority. Upsert and delete normalise the target the same way, so both find the
 * same row for inputs that differ only in surrounding spaces or in the case of the type.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Menu;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Menu;

public class MenuAssignmentsService(BeasDbContext beasContext) : IMenuAssignmentsRepository
{
    public async Task<IReadOnlyList<MenuAssignmentDto>> GetAllAsync() =>
        await beasContext.MenuAssignments.AsNoTracking()
            .Select(MenuMappers.AssignmentFromDbToDto)
            .ToListAsync();

    public async Task<MenuAssignmentDto> UpsertAsync(string targetType, string targetId, string presetId, int priority)
    {
        // Example: " role " becomes "ROLE"; a null targetType throws here, while a null targetId
        // becomes an empty string on the next line.
        var normalizedTargetType = targetType.Trim().ToUpperInvariant();
        var normalizedTargetId = (targetId ?? "").Trim();
        var normalizedPresetId = presetId.Trim();

        var dbEntity = await beasContext.MenuAssignments
            .FirstOrDefaultAsync(x => x.TargetType == normalizedTargetType && x.TargetId == normalizedTargetId);

        // An existing row for the target keeps its target fields; only the preset, the priority
        // and the UTC timestamp change.
        if (dbEntity is not null)
        {
            dbEntity.PresetId = normalizedPresetId;
            dbEntity.Priority = priority;
            dbEntity.Modified = DateTime.UtcNow;
        }
        else
        {
            dbEntity = new MenuAssignmentDB
            {
                TargetType = normalizedTargetType,
                TargetId = normalizedTargetId,
                PresetId = normalizedPresetId,
                Priority = priority,
                Modified = DateTime.UtcNow,
            };
            beasContext.MenuAssignments.Add(dbEntity);
        }

        await beasContext.SaveChangesAsync();
        // The mapper expression is compiled so it can map the saved, tracked entity in memory.
        return MenuMappers.AssignmentFromDbToDto.Compile()(dbEntity);
    }

    public async Task DeleteAsync(string targetType, string targetId)
    {
        var normalizedTargetType = targetType.Trim().ToUpperInvariant();
        var normalizedTargetId = (targetId ?? "").Trim();

        var dbEntity = await beasContext.MenuAssignments
            .FirstOrDefaultAsync(x => x.TargetType == normalizedTargetType && x.TargetId == normalizedTargetId);

        if (dbEntity is null)
            return;

        beasContext.MenuAssignments.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
