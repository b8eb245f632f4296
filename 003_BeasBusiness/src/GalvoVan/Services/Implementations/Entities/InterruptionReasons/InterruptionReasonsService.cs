/*
 * Reads and writes interruption reason rows through BeasDbContext and returns them as DTOs built
 * by the mapper's FromDbToDto expression. Get exposes an untracked IQueryable that a caller can
 * compose further before it runs. The key lookup returns null for an unknown id, while update and
 * delete throw KeyNotFoundException. Create and update stamp the acting user and the local time
 * into the audit columns.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.InterruptionReason;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InterruptionReasons;

public class InterruptionReasonsService : IInterruptionReasonsRepository
{
    /// <summary>
    /// The mapper is handed to Select as an expression, so the projection stays part of the query
    /// and nothing runs until the caller enumerates it.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.InterruptionReason.InterruptionReasonDto> Get() => beasContext.InterruptionReasons.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.InterruptionReason.InterruptionReasonMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public InterruptionReasonsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<InterruptionReasonDto?> GetByKeyAsync(string reasonId)
    {
        var c = await beasContext.InterruptionReasons
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);
        if (c == null)
            return null;
        // Outside a query, the expression is compiled into a delegate on each call before the
        // loaded row is mapped.
        return InterruptionReasonMapper.FromDbToDto.Compile().Invoke(c);
    }

    /// <summary>
    /// ReasonId is trimmed on insert, and several nullable DTO fields fall back to defaults, so
    /// those columns always get a value.
    /// </summary>
    public async Task<InterruptionReasonDto> CreateAsync(
        InterruptionReasonDto dto,
        string currentUser)
    {
        // One timestamp is captured so the created and modified times match on insert; it is local
        // time, not UTC.
        DateTime now = DateTime.Now;

        // For example, a DTO with AllowChanges, Active and FilterBaseType all null is stored with
        // "J", "J" and "all", and a null DontStopTimeCounter or CreateMaintenance is stored as 0.
        InterruptionReasonDB dbEntity = new()
        {
            ReasonId = dto.ReasonId.Trim(),
            Description = dto.Description,
            AllowChanges = dto.AllowChanges ?? "J",
            Active = dto.Active ?? "J",
            FilterBaseType = dto.FilterBaseType ?? "all",
            FilterProductionType = dto.FilterProductionType,
            FilterResourceId = dto.FilterResourceId,
            FilterPersonId = dto.FilterPersonId,
            DontStopTimeCounter = dto.DontStopTimeCounter ?? 0,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            BitmapName = dto.BitmapName,
            CreateMaintenance = dto.CreateMaintenance ?? 0,
            Color = dto.Color,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        _ = beasContext.InterruptionReasons.Add(dbEntity);
        _ = await beasContext.SaveChangesAsync();

        return InterruptionReasonMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    /// <summary>
    /// Overwrites every editable field from the DTO, nulls included, with no defaults substituted;
    /// ReasonId and the creation audit fields are left as they were. The lookup uses reasonId
    /// exactly as given, without trimming.
    /// </summary>
    public async Task<InterruptionReasonDto> UpdateAsync(
        string reasonId,
        InterruptionReasonDto dto,
        string currentUser)
    {
        // Loaded with tracking, so the assignments below are detected and saved by
        // SaveChangesAsync.
        InterruptionReasonDB? dbEntity = await beasContext.InterruptionReasons
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Interruption reason with ID '{reasonId}' not found.");
        }

        dbEntity.Description = dto.Description;
        dbEntity.AllowChanges = dto.AllowChanges;
        dbEntity.Active = dto.Active;
        dbEntity.FilterBaseType = dto.FilterBaseType;
        dbEntity.FilterProductionType = dto.FilterProductionType;
        dbEntity.FilterResourceId = dto.FilterResourceId;
        dbEntity.FilterPersonId = dto.FilterPersonId;
        dbEntity.DontStopTimeCounter = dto.DontStopTimeCounter;
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.BitmapName = dto.BitmapName;
        dbEntity.CreateMaintenance = dto.CreateMaintenance;
        dbEntity.Color = dto.Color;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        _ = await beasContext.SaveChangesAsync();

        return InterruptionReasonMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    /// <summary>
    /// An unknown id throws KeyNotFoundException instead of being ignored.
    /// </summary>
    public async Task DeleteAsync(string reasonId)
    {
        InterruptionReasonDB? dbEntity = await beasContext.InterruptionReasons
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Interruption reason with ID '{reasonId}' not found.");
        }

        _ = beasContext.InterruptionReasons.Remove(dbEntity);
        _ = await beasContext.SaveChangesAsync();
    }
}
