/*
 * Stores interruptions keyed by a resource id and a per-resource number, and keeps that resource's
 * calendar in step. Create, update and delete save the row first. Then, when the change can close
 * the resource, they call the calendar service's recompute and stamp the resource row as modified.
 * Tool-type rows and rows ending in the indefinite sentinel's year never trigger a recompute.
 * Update tests both the old and the new state, so taking an interruption out of the calendar also
 * recomputes.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Interruptions;

public class InterruptionsService(BeasDbContext beasContext, IBeasResourceCalendarService calendarService)
    : IInterruptionsRepository
{
    /// <summary>
    /// Returns null instead of throwing when no row has this resource id and number.
    /// </summary>
    public async Task<InterruptionDto?> GetByKeyAsync(string aplatzId, int intNr)
    {
        var entity = await beasContext.Interruptions
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.AplatzId == aplatzId && x.IntNr == intNr);

        return entity == null
            ? null
            : BeasBusiness.Mappings.Entities.Interruption.InterruptionMapper.FromDbToDto(entity);
    }

    public async Task<InterruptionDto> CreateAsync(InterruptionDto dto, string currentUser)
    {
        DateTime now = DateTime.Now;
        string aplatzId = dto.AplatzId.Trim();

        int intNr = dto.IntNr;
        // A number of zero or less asks for the next free one for this resource: existing numbers
        // 1 and 3 give 4, and none at all gives 1.
        if (intNr <= 0)
        {
            // Casting to int? makes MaxAsync return null on an empty set instead of throwing,
            // which the line below turns into 0.
            int? max = await beasContext.Interruptions
                .Where(x => x.AplatzId == aplatzId)
                .Select(x => (int?)x.IntNr)
                .MaxAsync();
            intNr = (max ?? 0) + 1;
        }

        // Runs before anything is added or saved. An end before the start throws
        // ArgumentException, while a missing date passes.
        ValidateDateRange(dto.DateFrom, dto.DateTo);

        // DontStopTimeCounter defaults to 0 here, whereas update copies a null through unchanged.
        InterruptionDB dbEntity = new()
        {
            AplatzId = aplatzId,
            IntNr = intNr,
            ResourceType = dto.ResourceType,
            DateFrom = dto.DateFrom,
            DateTo = dto.DateTo,
            StatusId = dto.StatusId,
            ReasonId = dto.ReasonId,
            ReasonInfo = dto.ReasonInfo,
            DontStopTimeCounter = dto.DontStopTimeCounter ?? 0,
            PersonId = dto.PersonId,
            PersonName = dto.PersonName,
            PersonIdEnd = dto.PersonIdEnd,
            PersonNameEnd = dto.PersonNameEnd,
            BaseType = dto.BaseType,
            BaseDocNum = dto.BaseDocNum,
            BaseLine = dto.BaseLine,
            BaseLine2 = dto.BaseLine2,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        beasContext.Interruptions.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Runs after SaveChanges, so the new row is already stored when the calendar is
        // recomputed.
        await PostTimeReservationAsync(dbEntity, currentUser);

        return BeasBusiness.Mappings.Entities.Interruption.InterruptionMapper.FromDbToDto(dbEntity);
    }

    public async Task<InterruptionDto> UpdateAsync(string aplatzId, int intNr, InterruptionDto dto, string currentUser)
    {
        var dbEntity = await beasContext.Interruptions
            .FirstOrDefaultAsync(x => x.AplatzId == aplatzId && x.IntNr == intNr);

        if (dbEntity == null)
            throw new EntityNotFoundException("INTERRUPTION", aplatzId, intNr);

        // Old values are captured before they are overwritten. A change such as status 1 to 2 then
        // still triggers a recompute through the old state.
        int? previousStatusId = dbEntity.StatusId;
        DateTime? previousDateFrom = dbEntity.DateFrom;
        DateTime? previousDateTo = dbEntity.DateTo;

        ValidateDateRange(dto.DateFrom, dto.DateTo);
        dbEntity.ResourceType = dto.ResourceType;
        dbEntity.DateFrom = dto.DateFrom;
        dbEntity.DateTo = dto.DateTo;
        dbEntity.StatusId = dto.StatusId;
        dbEntity.ReasonId = dto.ReasonId;
        dbEntity.ReasonInfo = dto.ReasonInfo;
        dbEntity.DontStopTimeCounter = dto.DontStopTimeCounter;
        dbEntity.PersonId = dto.PersonId;
        dbEntity.PersonName = dto.PersonName;
        dbEntity.PersonIdEnd = dto.PersonIdEnd;
        dbEntity.PersonNameEnd = dto.PersonNameEnd;
        dbEntity.BaseType = dto.BaseType;
        dbEntity.BaseDocNum = dto.BaseDocNum;
        dbEntity.BaseLine = dto.BaseLine;
        dbEntity.BaseLine2 = dto.BaseLine2;
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;

        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        // For example, moving an interruption from a dated end to the sentinel year fails the
        // new-state test but passes the old one, so the calendar is still recomputed.
        if (!IsToolType(dbEntity) && (AffectsCalendar(previousStatusId, previousDateFrom, previousDateTo) ||
                AffectsCalendar(dbEntity.StatusId, dbEntity.DateFrom, dbEntity.DateTo)))
            await RecomputeCalendarAsync(dbEntity.AplatzId, currentUser);

        return BeasBusiness.Mappings.Entities.Interruption.InterruptionMapper.FromDbToDto(dbEntity);
    }

    public async Task DeleteAsync(string aplatzId, int intNr)
    {
        var dbEntity = await beasContext.Interruptions
            .FirstOrDefaultAsync(x => x.AplatzId == aplatzId && x.IntNr == intNr);

        if (dbEntity == null)
            throw new EntityNotFoundException("INTERRUPTION", aplatzId, intNr);

        beasContext.Interruptions.Remove(dbEntity);
        await beasContext.SaveChangesAsync();

        // Delete looks only at the tool type and the dates, not the status, and attributes the
        // recompute to "System".
        if (!IsToolType(dbEntity) && dbEntity.DateFrom.HasValue && dbEntity.DateTo.HasValue &&
            dbEntity.DateTo.Value.Year != IndefiniteSentinel.Year)
            await RecomputeCalendarAsync(dbEntity.AplatzId, "System");
    }

    /// <summary>
    /// Tool-type interruptions never close their resource: hand-tool breakdowns (e.g. a broken
    /// knife) must not cut off machine phases, so they trigger no calendar recompute.
    /// </summary>
    private static bool IsToolType(InterruptionDB entity) =>
        string.Equals(entity.ResourceType, "tool", StringComparison.OrdinalIgnoreCase);

    private static readonly DateTime IndefiniteSentinel = InterruptionSentinel.IndefiniteEnd;

    /// <summary>
    /// A null status counts as 0. Only the year of the end date is compared, so any end falling in
    /// the sentinel's year is treated as indefinite.
    /// </summary>
    private static bool AffectsCalendar(int? statusId, DateTime? dateFrom, DateTime? dateTo) =>
        (statusId ?? 0) < 2 && dateFrom.HasValue && dateTo.HasValue &&
        dateTo.Value.Year != IndefiniteSentinel.Year;

    private static void ValidateDateRange(DateTime? dateFrom, DateTime? dateTo)
    {
        if (!dateFrom.HasValue || !dateTo.HasValue)
            return;

        if (dateTo.Value < dateFrom.Value)
            throw new ArgumentException("Date To must not be before Date From.");
    }

    /// <summary>
    /// On create, only a status of exactly 2 is skipped and missing dates do not prevent a
    /// recompute, unlike AffectsCalendar.
    /// </summary>
    private async Task PostTimeReservationAsync(InterruptionDB entity, string currentUser)
    {
        if (IsToolType(entity))
            return;

        if (entity.DateTo.HasValue && entity.DateTo.Value.Year == IndefiniteSentinel.Year)
            return;

        if ((entity.StatusId ?? 0) == 2)
            return;

        await RecomputeCalendarAsync(entity.AplatzId, currentUser);
    }

    /// <summary>
    /// If no resource has this code, nothing is recomputed and nothing is reported. Otherwise the
    /// resource's modification stamp is saved in a second SaveChanges after the calendar service
    /// returns.
    /// </summary>
    private async Task RecomputeCalendarAsync(string aplatzId, string currentUser)
    {
        var resource = await beasContext.Resources.FirstOrDefaultAsync(x => x.Code == aplatzId);
        if (resource == null)
            return;

        await calendarService.RecomputeAsync(aplatzId, currentUser);

        resource.ModifiedTimestamp = DateTime.Now;
        resource.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();
    }
}
