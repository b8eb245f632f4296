/*
 * Manages interruption rows keyed by AplatzId plus a per-AplatzId IntNr, and keeps the matching
 * resource's calendar in step with them. After an insert, update or delete is saved, the service
 * decides whether to ask the calendar service to recompute that resource's calendar. Tool-type
 * rows never trigger this, and a DateTo in the sentinel year counts as open-ended and does not
 * trigger it either; the status and date rules differ per operation. A recompute also stamps the
 * resource's modified time and user, and it is skipped when no resource Code equals the AplatzId.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Interruption;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Interruptions;

public class InterruptionsService : IInterruptionsRepository
{
    /// <summary>
    /// The mapper stays an expression inside an untracked query, so callers can add filters before
    /// it executes.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Interruption.InterruptionDto> Get() => beasContext.Interruptions.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Interruption.InterruptionMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;
    /// <summary>
    /// Used only by RecomputeCalendarAsync to rebuild a resource's calendar after interruption
    /// changes.
    /// </summary>
    private readonly IBeasResourceCalendarService calendarService;

    /// <summary>
    /// Only the Year of this value is ever compared, so any DateTo that falls in that year is
    /// treated as open-ended.
    /// </summary>
    private static readonly DateTime IndefiniteSentinel = InterruptionSentinel.IndefiniteEnd;

    public InterruptionsService(
        BeasDbContext beasContext,
        IBeasResourceCalendarService calendarService)
    {
        this.beasContext = beasContext;
        this.calendarService = calendarService;
    }

    public async Task<InterruptionDto?> GetByKeyAsync(string aplatzId, int intNr)
    {
        var interruption = await beasContext.Interruptions
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.AplatzId == aplatzId && x.IntNr == intNr);
        if (interruption == null)
            return null;
        return InterruptionMapper.FromDbToDto.Compile().Invoke(interruption);
    }

    public async Task<InterruptionDto> CreateAsync(InterruptionDto dto, string currentUser)
    {
        DateTime now = DateTime.Now;
        string aplatzId = dto.AplatzId.Trim();

        int intNr = dto.IntNr;
        // A non-positive IntNr asks for the next number: the highest existing IntNr for this
        // AplatzId plus one. Existing 1, 2 and 5 give 6, and no rows give 1, because casting to
        // int? makes MaxAsync return null instead of throwing on an empty set.
        if (intNr <= 0)
        {
            int maxIntNr = await beasContext.Interruptions
                .Where(x => x.AplatzId == aplatzId)
                .Select(x => (int?)x.IntNr)
                .MaxAsync() ?? 0;
            intNr = maxIntNr + 1;
        }

        // Runs before anything is added, so an invalid range leaves nothing written.
        ValidateDateRange(dto.DateFrom, dto.DateTo);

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

        // The row is saved first and the calendar is recomputed afterwards in separate saves, so a
        // failure during recomputation leaves the interruption already stored.
        _ = beasContext.Interruptions.Add(dbEntity);
        _ = await beasContext.SaveChangesAsync();

        await PostTimeReservationAsync(dbEntity, currentUser);

        return InterruptionMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    /// <summary>
    /// Replaces all editable fields from the DTO while keeping the key and the creation audit
    /// fields; aplatzId is used as given, without trimming.
    /// </summary>
    public async Task<InterruptionDto> UpdateAsync(
        string aplatzId,
        int intNr,
        InterruptionDto dto,
        string currentUser)
    {
        InterruptionDB? dbEntity = await beasContext.Interruptions
            .FirstOrDefaultAsync(x => x.AplatzId == aplatzId && x.IntNr == intNr);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Interruption with key ('{aplatzId}', {intNr}) not found.");
        }

        // The old status and dates are captured before they are overwritten, so a recompute
        // happens if either the old or the new state affects the calendar. For example, moving an
        // interruption from status 1 to status 2 still triggers one, because the old state
        // counted.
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

        _ = await beasContext.SaveChangesAsync();

        // The tool check reads the ResourceType that was just written.
        if (!IsToolType(dbEntity))
        {
            if (AffectsCalendar(previousStatusId, previousDateFrom, previousDateTo)
                || AffectsCalendar(dbEntity.StatusId, dbEntity.DateFrom, dbEntity.DateTo))
            {
                await RecomputeCalendarAsync(dbEntity.AplatzId, currentUser);
            }
        }

        return InterruptionMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    /// <summary>
    /// Recomputes only when the removed row was not a tool, had both dates set and had a DateTo
    /// outside the sentinel year; unlike UpdateAsync, status is not considered.
    /// </summary>
    public async Task DeleteAsync(string aplatzId, int intNr)
    {
        InterruptionDB? dbEntity = await beasContext.Interruptions
            .FirstOrDefaultAsync(x => x.AplatzId == aplatzId && x.IntNr == intNr);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Interruption with key ('{aplatzId}', {intNr}) not found.");
        }

        _ = beasContext.Interruptions.Remove(dbEntity);
        _ = await beasContext.SaveChangesAsync();

        if (!IsToolType(dbEntity) &&
            dbEntity.DateFrom.HasValue &&
            dbEntity.DateTo.HasValue &&
            dbEntity.DateTo.Value.Year != IndefiniteSentinel.Year)
        {
            // DeleteAsync receives no user, so the recompute and the resource audit stamp use the
            // fixed name "System".
            await RecomputeCalendarAsync(dbEntity.AplatzId, "System");
        }
    }

    private static bool IsToolType(InterruptionDB entity)
    {
        return string.Equals(entity.ResourceType, "tool", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True when the status is below 2 (null counts as 0) and the range is closed, with both dates
    /// set and DateTo outside the sentinel year. Status 1 with dates in ordinary years gives true;
    /// status 2, or any DateTo in the sentinel year, gives false.
    /// </summary>
    private static bool AffectsCalendar(int? statusId, DateTime? dateFrom, DateTime? dateTo)
    {
        return (statusId ?? 0) < 2
            && dateFrom.HasValue
            && dateTo.HasValue
            && dateTo.Value.Year != IndefiniteSentinel.Year;
    }

    /// <summary>
    /// Checks only when both ends are present, so an open range passes; equal dates are allowed,
    /// and a reversed range throws ArgumentException.
    /// </summary>
    private static void ValidateDateRange(DateTime? dateFrom, DateTime? dateTo)
    {
        if (!dateFrom.HasValue || !dateTo.HasValue)
        {
            return;
        }

        if (dateTo.Value < dateFrom.Value)
        {
            throw new ArgumentException("Date To must not be before Date From.");
        }
    }

    /// <summary>
    /// Applies the create-time rule: it skips tools, a sentinel-year DateTo and a status of exactly
    /// 2. Unlike AffectsCalendar it does not require both dates, so status 3 or a missing DateTo
    /// still leads to a recompute.
    /// </summary>
    private async Task PostTimeReservationAsync(InterruptionDB entity, string currentUser)
    {
        if (IsToolType(entity))
            return;

        bool isIndefinite = entity.DateTo.HasValue && entity.DateTo.Value.Year == IndefiniteSentinel.Year;
        if (isIndefinite)
            return;

        if ((entity.StatusId ?? 0) == 2)
            return;

        await RecomputeCalendarAsync(entity.AplatzId, currentUser);
    }

    /// <summary>
    /// Does nothing when no resource has a Code equal to aplatzId; otherwise it asks the calendar
    /// service to recompute and then stamps and saves the resource.
    /// </summary>
    private async Task RecomputeCalendarAsync(string aplatzId, string currentUser)
    {
        var resource = await beasContext.Resources.FirstOrDefaultAsync(x => x.Code == aplatzId);
        if (resource == null)
            return;

        await calendarService.RecomputeAsync(aplatzId, currentUser);

        // The audit stamp is set only after RecomputeAsync returns, so if that call throws, the
        // resource keeps its previous modified values.
        resource.ModifiedTimestamp = DateTime.Now;
        resource.ModifiedUser = currentUser;
        _ = await beasContext.SaveChangesAsync();
    }
}
