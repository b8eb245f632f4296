using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.InterruptionReason;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InterruptionReasons;

public class InterruptionReasonsService(BeasDbContext beasContext) : IInterruptionReasonsRepository
{
    public async Task<InterruptionReasonDto?> GetByKeyAsync(string reasonId)
    {
        var entity = await beasContext.InterruptionReasons
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

        return entity == null
            ? null
            : InterruptionReasonMapper.FromDbToDto(entity);
    }

    public async Task<InterruptionReasonDto> CreateAsync(InterruptionReasonDto dto, string currentUser)
    {
        // The existence check and the insert both use the trimmed id, so " A" and "A" clash as
        // duplicates.
        var reasonId = dto.ReasonId.Trim();

        var exists = await beasContext.InterruptionReasons
            .AnyAsync(x => x.ReasonId == reasonId);

        // The check and the insert are separate round trips, so a parallel create can still pass
        // the check.
        if (exists)
            throw new AlreadyExistsException("INTERRUPTION_REASON", reasonId);

        var now = DateTime.Now;

        InterruptionReasonDB dbEntity = new()
        {
            ReasonId = reasonId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        // Mapping runs after the key and audit fields are set; the trimmed ReasonId is assigned
        // before it so the mapper's copy does not decide the key.
        InterruptionReasonMapper.ApplyDtoToDb(dto, dbEntity);
        // A reason without a base-type filter defaults to "all" on create only; update leaves
        // whatever the mapper writes.
        dbEntity.FilterBaseType ??= "all";

        beasContext.InterruptionReasons.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return InterruptionReasonMapper.FromDbToDto(dbEntity);
    }

    public async Task<InterruptionReasonDto> UpdateAsync(string reasonId, InterruptionReasonDto dto, string currentUser)
    {
        // Unlike create, the key is matched untrimmed here and in delete.
        var dbEntity = await beasContext.InterruptionReasons
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

        if (dbEntity == null)
            throw new EntityNotFoundException("INTERRUPTION_REASON", reasonId);

        InterruptionReasonMapper.ApplyDtoToDb(dto, dbEntity);

        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return InterruptionReasonMapper.FromDbToDto(dbEntity);
    }

    public async Task DeleteAsync(string reasonId)
    {
        var dbEntity = await beasContext.InterruptionReasons
            .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

        if (dbEntity == null)
            throw new EntityNotFoundException("INTERRUPTION_REASON", reasonId);

        beasContext.InterruptionReasons.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
