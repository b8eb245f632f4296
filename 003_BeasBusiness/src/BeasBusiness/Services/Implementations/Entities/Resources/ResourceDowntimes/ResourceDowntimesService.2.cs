/*
 * Keeps resource downtime (interruption) records: it lists them with their reason's display data,
 * looks one up by resource code and internal number, and creates, updates, deletes, starts and
 * stops them. Creating and starting pick the next internal number per resource inside a
 * serializable transaction. When a change adds, removes or moves a bounded downtime that is not
 * stopped, on a resource that is not a tool, the resource calendar is rebuilt through the injected
 * calendar service. Status 0 counts as active (null is read as 0), 1 as planned, and stopping sets
 * 2.
 */
using System.Data;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.ResourceDowntime;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceDowntimes;

public class ResourceDowntimesService : IResourceDowntimesRepository
{
    /// <summary>
    /// Tracked context shared by every method here, so a SaveChangesAsync in one step also writes
    /// any other pending changes on the same context.
    /// </summary>
    private readonly BeasDbContext beasContext;
    /// <summary>
    /// Used only by RecomputeCalendarAsync to rebuild a resource's calendar.
    /// </summary>
    private readonly IBeasResourceCalendarService calendarService;
    /// <summary>
    /// Cached indefinite-end value; a DateTo in its year marks an open-ended interruption that
    /// never feeds the calendar.
    /// </summary>
    private static readonly DateTime IndefiniteSentinel = InterruptionSentinel.IndefiniteEnd;

    public ResourceDowntimesService(BeasDbContext beasContext, IBeasResourceCalendarService calendarService)
    {
        this.beasContext = beasContext;
        this.calendarService = calendarService;
    }

    /// <summary>
    /// Returns a composable query that runs only when the caller enumerates it, so filters and
    /// paging added by callers are translated to SQL.
    /// </summary>
    public IQueryable<ResourceDowntimeDto> Get()
    {
        // GroupJoin plus SelectMany over DefaultIfEmpty is a left outer join: downtimes with no
        // matching reason are still returned, with null ReasonColor and ReasonBitmapName. The join
        // matches the stored, untrimmed ReasonId, while the output trims ResourceCode and
        // ReasonId.
        return beasContext.ResourceDowntimes
            .AsNoTracking()
            .GroupJoin(
                beasContext.InterruptionReasons,
                downtime => downtime.ReasonId,
                reason => reason.ReasonId,
                (downtime, matchingReasons) => new { downtime, matchingReasons })
            .SelectMany(
                x => x.matchingReasons.DefaultIfEmpty(),
                (x, reason) => new ResourceDowntimeDto
                {
                    ResourceCode = x.downtime.ResourceCode.Trim(),
                    InternalNumber = x.downtime.InternalNumber,
                    ResourceType = x.downtime.ResourceType,
                    DateFrom = x.downtime.DateFrom,
                    DateTo = x.downtime.DateTo,
                    StatusId = x.downtime.StatusId,
                    ReasonId = x.downtime.ReasonId != null ? x.downtime.ReasonId.Trim() : null,
                    ReasonInfo = x.downtime.ReasonInfo,
                    DontStopTimeCounter = x.downtime.DontStopTimeCounter,
                    PersonnelId = x.downtime.PersonnelId,
                    PersonnelName = x.downtime.PersonnelName,
                    PersonnelEndId = x.downtime.PersonnelEndId,
                    PersonnelEndName = x.downtime.PersonnelEndName,
                    BaseType = x.downtime.BaseType,
                    BaseDocumentNumber = x.downtime.BaseDocumentNumber,
                    BaseLine = x.downtime.BaseLine,
                    BaseLine2 = x.downtime.BaseLine2,
                    UDF1 = x.downtime.UDF1,
                    UDF2 = x.downtime.UDF2,
                    UDF3 = x.downtime.UDF3,
                    UDF4 = x.downtime.UDF4,
                    CreatedTimestamp = x.downtime.CreatedTimestamp,
                    CreatedUser = x.downtime.CreatedUser,
                    ModifiedTimestamp = x.downtime.ModifiedTimestamp,
                    ModifiedUser = x.downtime.ModifiedUser,
                    ReasonColor = reason != null ? reason.Color : null,
                    ReasonBitmapName = reason != null ? reason.BitmapName : null
                });
    }

    /// <summary>
    /// Matches both key parts exactly, with no trimming, and returns null rather than throwing when
    /// no row matches.
    /// </summary>
    public async Task<ResourceDowntimeDto?> GetByKeyAsync(string resourceCode, int internalNumber)
    {
        var entity = await beasContext.ResourceDowntimes
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ResourceCode == resourceCode && x.InternalNumber == internalNumber);

        // Compiles the mapping expression and applies it in memory to the single loaded entity.
        return entity is null ? null : ResourceDowntimeMapper.FromDbToDto.Compile().Invoke(entity);
    }

    /// <summary>
    /// Creates a downtime for an existing resource and returns it with its new internal number and
    /// audit fields filled in.
    /// </summary>
    public async Task<ResourceDowntimeDto> CreateAsync(ResourceDowntimeDto dto, string currentUser)
    {
        var now = DateTime.Now;
        var resourceCode = dto.ResourceCode.Trim();

        // Checks run before the transaction opens; an unknown resource or reason throws
        // ArgumentException and nothing is written.
        await ValidateResourceExistsAsync(resourceCode);
        await ValidateReasonIdAsync(dto.ReasonId);

        // Serialize the MAX(InternalNumber)+1 allocation with a transaction so two concurrent calls
        // cannot read the same max and collide on the composite primary key.
        await using var tx = await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable);

        // Projecting to int? makes MaxAsync yield null for a resource with no rows instead of
        // throwing; for example, stored numbers 1, 2 and 5 give 6, and no rows give 1.
        var maxNumber = await beasContext.ResourceDowntimes
            .Where(x => x.ResourceCode == resourceCode)
            .Select(x => (int?)x.InternalNumber)
            .MaxAsync();
        var internalNumber = (maxNumber ?? 0) + 1;

        // A missing status defaults to 1 (planned), and a missing start defaults to today at
        // midnight.
        var statusId = dto.StatusId ?? 1;
        var dateFrom = dto.DateFrom ?? now.Date;
        // For status 1 with no DateTo, the helper returns null, so the range falls back to the
        // zero-length window DateFrom..DateFrom. Status 0 gets the indefinite end and status 2
        // gets now.
        var dateTo = DefaultDateToForStatus(statusId, dateFrom, dto.DateTo, now)
            ?? dateFrom;
        ValidateDateRange(dateFrom, dateTo);

        var dbEntity = new ResourceDowntimeDB
        {
            ResourceCode = resourceCode,
            InternalNumber = internalNumber,
            ResourceType = string.IsNullOrWhiteSpace(dto.ResourceType) ? "resource" : dto.ResourceType,
            DateFrom = dateFrom,
            DateTo = dateTo,
            StatusId = statusId,
            ReasonId = dto.ReasonId?.Trim(),
            ReasonInfo = dto.ReasonInfo,
            DontStopTimeCounter = dto.DontStopTimeCounter ?? 0,
            PersonnelId = dto.PersonnelId,
            PersonnelName = dto.PersonnelName,
            PersonnelEndId = dto.PersonnelEndId,
            PersonnelEndName = dto.PersonnelEndName,
            BaseType = dto.BaseType,
            BaseDocumentNumber = dto.BaseDocumentNumber,
            BaseLine = dto.BaseLine,
            BaseLine2 = dto.BaseLine2,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        beasContext.ResourceDowntimes.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Committing before the calendar rebuild keeps that rebuild, and its own save, out of the
        // serializable transaction. If anything above throws, disposing the uncommitted
        // transaction rolls it back.
        await tx.CommitAsync();

        // Status-0 rows with the indefinite end and status-2 rows return early there, so only
        // bounded downtimes that are not stopped trigger a rebuild.
        await PostTimeReservationAsync(dbEntity, currentUser);

        return ResourceDowntimeMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    /// <summary>
    /// Overwrites every editable field from the DTO, null values included, and keeps the key,
    /// resource type and creation stamps as they were.
    /// </summary>
    public async Task<ResourceDowntimeDto> UpdateAsync(string resourceCode, int internalNumber, ResourceDowntimeDto dto, string currentUser)
    {
        var dbEntity = await beasContext.ResourceDowntimes
            .FirstOrDefaultAsync(x => x.ResourceCode == resourceCode && x.InternalNumber == internalNumber);

        if (dbEntity is null)
            throw new KeyNotFoundException($"Resource downtime '{resourceCode}/{internalNumber}' not found.");

        await ValidateReasonIdAsync(dto.ReasonId);

        // The old status and dates are captured before the overwrite so the calendar check can see
        // whether the downtime counted before the change.
        var previousStatusId = dbEntity.StatusId;
        var previousDateFrom = dbEntity.DateFrom;
        var previousDateTo = dbEntity.DateTo;

        var now = DateTime.Now;
        // Unlike creation, no default status or start is applied, so a null status with no DateTo
        // leaves DateTo null, and the range check is skipped when either end is null.
        var effectiveDateTo = DefaultDateToForStatus(dto.StatusId, dto.DateFrom, dto.DateTo, now);
        ValidateDateRange(dto.DateFrom, effectiveDateTo);

        dbEntity.DateFrom = dto.DateFrom;
        dbEntity.DateTo = effectiveDateTo;
        dbEntity.StatusId = dto.StatusId;
        dbEntity.ReasonId = dto.ReasonId?.Trim();
        dbEntity.ReasonInfo = dto.ReasonInfo;
        dbEntity.DontStopTimeCounter = dto.DontStopTimeCounter;
        dbEntity.PersonnelId = dto.PersonnelId;
        dbEntity.PersonnelName = dto.PersonnelName;
        dbEntity.PersonnelEndId = dto.PersonnelEndId;
        dbEntity.PersonnelEndName = dto.PersonnelEndName;
        dbEntity.BaseType = dto.BaseType;
        dbEntity.BaseDocumentNumber = dto.BaseDocumentNumber;
        dbEntity.BaseLine = dto.BaseLine;
        dbEntity.BaseLine2 = dto.BaseLine2;
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        if (!IsToolType(dbEntity))
        {
            var priorAffectedSchedule = AffectsCalendar(previousStatusId, previousDateFrom, previousDateTo);
            var currentAffectsSchedule = AffectsCalendar(dbEntity.StatusId, dbEntity.DateFrom, dbEntity.DateTo);

            // Rebuilds when either the old or the new version counts, because dropping a window
            // from the calendar needs a rebuild just as adding one does.
            if (priorAffectedSchedule || currentAffectsSchedule)
                await RecomputeCalendarAsync(dbEntity.ResourceCode, currentUser);
        }

        return ResourceDowntimeMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    /// <summary>
    /// Removes the downtime and throws KeyNotFoundException when the key does not exist.
    /// </summary>
    public async Task DeleteAsync(string resourceCode, int internalNumber)
    {
        var dbEntity = await beasContext.ResourceDowntimes
            .FirstOrDefaultAsync(x => x.ResourceCode == resourceCode && x.InternalNumber == internalNumber);

        if (dbEntity is null)
            throw new KeyNotFoundException($"Resource downtime '{resourceCode}/{internalNumber}' not found.");

        beasContext.ResourceDowntimes.Remove(dbEntity);
        await beasContext.SaveChangesAsync();

        // Uses only the deleted row's dates and type, not its status, and the rebuild is stamped
        // as "System" because no user is passed in.
        if (!IsToolType(dbEntity) && dbEntity.DateFrom.HasValue && dbEntity.DateTo.HasValue
            && dbEntity.DateTo.Value.Year != IndefiniteSentinel.Year)
        {
            await RecomputeCalendarAsync(dbEntity.ResourceCode, "System");
        }
    }

    /// <summary>
    /// Begins an interruption now. It either takes over a planned downtime that is in progress or
    /// inserts a new active one, and it refuses if the resource already has one open.
    /// </summary>
    public async Task<ResourceDowntimeDto> StartAsync(string resourceCode, string reasonId, string? reasonInfo, string personnelId, int? plannedInternalNumber, bool? forceNew, string currentUser)
    {
        var now = DateTime.Now;
        var trimmedResourceCode = resourceCode.Trim();
        var trimmedReasonId = reasonId?.Trim() ?? string.Empty;
        var trimmedPersonnelId = personnelId?.Trim() ?? string.Empty;

        if (trimmedReasonId.Length == 0)
            throw new ArgumentException("A reason is required to start an interruption.");
        if (trimmedPersonnelId.Length == 0)
            throw new ArgumentException("A personnel id is required to start an interruption.");
        // An explicit planned number and forceNew == true cannot be combined; forceNew set to null
        // or false still allows auto-picking a planned downtime.
        if (plannedInternalNumber.HasValue && forceNew == true)
            throw new ArgumentException("Choose either a planned interruption to activate or a new interruption, not both.");

        // The resource, reason and personnel are all checked before the transaction, and each
        // throws ArgumentException on failure. The reason's description fills in when no reason
        // info is supplied.
        await ValidateResourceExistsAsync(trimmedResourceCode);
        var reason = await GetActiveReasonAsync(trimmedReasonId);
        var personnelName = await ResolvePersonnelNameAsync(trimmedPersonnelId);
        var effectiveReasonInfo = string.IsNullOrWhiteSpace(reasonInfo) ? reason.Description : reasonInfo;

        // Serialize the validation + UPDATE/INSERT so two concurrent clients starting an
        // interruption for the same resource cannot both pass the "no open interruption" check
        // and race each other on the max(InternalNumber)+1 allocation.
        await using var tx = await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable);

        // A null status counts as active, and null dates are widened to unbounded, so a status-0
        // row missing either date still blocks a new start.
        var open = await beasContext.ResourceDowntimes
            .AnyAsync(x => x.ResourceCode == trimmedResourceCode
                && (x.StatusId ?? 0) == 0
                && (x.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                && (x.DateTo ?? IndefiniteSentinel) >= now);
        if (open)
            throw new InvalidOperationException($"An interruption for resource '{trimmedResourceCode}' is already registered and not completed.");

        ResourceDowntimeDB? plannedToday = null;
        if (plannedInternalNumber.HasValue)
        {
            var planned = await beasContext.ResourceDowntimes.FirstOrDefaultAsync(
                x => x.ResourceCode == trimmedResourceCode && x.InternalNumber == plannedInternalNumber.Value);
            if (planned is null)
                throw new InvalidOperationException($"Planned interruption {plannedInternalNumber.Value} does not exist on resource '{trimmedResourceCode}'.");
            if (planned.StatusId != 1)
                throw new InvalidOperationException($"Interruption {plannedInternalNumber.Value} on resource '{trimmedResourceCode}' is not planned.");
            // The comparisons are lifted over nullable dates, so a planned row with a missing
            // DateFrom or DateTo fails this check and is rejected.
            if (!(planned.DateFrom <= now && planned.DateTo >= now))
                throw new InvalidOperationException($"Planned interruption {plannedInternalNumber.Value} on resource '{trimmedResourceCode}' is not in progress at the current time.");
            plannedToday = planned;
        }
        else if (forceNew != true)
        {
            // Auto-pick: use the planned interruption that is in progress now, if any.
            plannedToday = await beasContext.ResourceDowntimes
                .Where(x => x.ResourceCode == trimmedResourceCode
                    && x.StatusId == 1
                    && x.DateFrom <= now
                    && x.DateTo >= now)
                .OrderBy(x => x.InternalNumber)
                .FirstOrDefaultAsync();
        }

        if (plannedToday is not null)
        {
            // Turns the planned row into an active one: it starts now and gets the indefinite end,
            // which takes its old bounded window out of the calendar.
            plannedToday.StatusId = 0;
            plannedToday.DateFrom = now;
            plannedToday.DateTo = IndefiniteSentinel;
            plannedToday.ReasonId = trimmedReasonId;
            plannedToday.ReasonInfo = effectiveReasonInfo;
            plannedToday.DontStopTimeCounter = reason.DontStopTimeCounter ?? 0;
            plannedToday.PersonnelId = trimmedPersonnelId;
            plannedToday.PersonnelName = personnelName;
            plannedToday.ModifiedTimestamp = now;
            plannedToday.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            await tx.CommitAsync();

            // Always rebuilds here because the planned window, which counted before, no longer
            // does.
            await RecomputeCalendarAsync(trimmedResourceCode, currentUser);

            return ResourceDowntimeMapper.FromDbToDto.Compile().Invoke(plannedToday);
        }
        else
        {
            // Same next-number rule as creation, and safe for the same reason, since this runs
            // inside the serializable transaction.
            var maxNumber = await beasContext.ResourceDowntimes
                .Where(x => x.ResourceCode == trimmedResourceCode)
                .Select(x => (int?)x.InternalNumber)
                .MaxAsync();
            var internalNumber = (maxNumber ?? 0) + 1;

            var dbEntity = new ResourceDowntimeDB
            {
                ResourceCode = trimmedResourceCode,
                InternalNumber = internalNumber,
                ResourceType = "resource",
                DateFrom = now,
                DateTo = IndefiniteSentinel,
                StatusId = 0,
                ReasonId = trimmedReasonId,
                ReasonInfo = effectiveReasonInfo,
                DontStopTimeCounter = reason.DontStopTimeCounter ?? 0,
                PersonnelId = trimmedPersonnelId,
                PersonnelName = personnelName,
                UDF1 = reason.UDF1,
                UDF2 = reason.UDF2,
                UDF3 = reason.UDF3,
                UDF4 = reason.UDF4,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.ResourceDowntimes.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            await tx.CommitAsync();

            // The new row has the indefinite end, so this call returns without rebuilding the
            // calendar.
            await PostTimeReservationAsync(dbEntity, currentUser);

            return ResourceDowntimeMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }
    }

    /// <summary>
    /// Closes an active interruption, either the one given by internal number or, when none is
    /// given, the one on the resource that started most recently. It is marked stopped (status 2)
    /// and the ending personnel is recorded.
    /// </summary>
    public async Task<ResourceDowntimeDto> StopAsync(string resourceCode, string personnelEndId, string? reasonInfo, int? internalNumber, string currentUser)
    {
        var now = DateTime.Now;
        var trimmedResourceCode = resourceCode.Trim();
        var trimmedPersonnelEndId = personnelEndId?.Trim() ?? string.Empty;

        if (trimmedPersonnelEndId.Length == 0)
            throw new ArgumentException("A personnel id is required to stop an interruption.");

        // The ending personnel must exist and be active; the name falls back to the id when the
        // display name is blank.
        var personnelEndName = await ResolvePersonnelNameAsync(trimmedPersonnelEndId);

        ResourceDowntimeDB? openInterruption;
        if (internalNumber.HasValue)
        {
            openInterruption = await beasContext.ResourceDowntimes.FirstOrDefaultAsync(
                x => x.ResourceCode == trimmedResourceCode && x.InternalNumber == internalNumber.Value);

            if (openInterruption is null)
                throw new InvalidOperationException($"Interruption {internalNumber.Value} does not exist on resource '{trimmedResourceCode}'.");
            // Only status 0, or null, can be stopped; a planned or already stopped row throws.
            if ((openInterruption.StatusId ?? 0) != 0)
                throw new InvalidOperationException($"Interruption {internalNumber.Value} on resource '{trimmedResourceCode}' is not active.");
        }
        else
        {
            // Rows with a null DateFrom are ordered by the database's null ordering, so which one
            // is picked when there are several depends on it.
            openInterruption = await beasContext.ResourceDowntimes
                .Where(x => x.ResourceCode == trimmedResourceCode && (x.StatusId ?? 0) == 0)
                .OrderByDescending(x => x.DateFrom)
                .FirstOrDefaultAsync();

            if (openInterruption is null)
                throw new InvalidOperationException($"There is no active interruption for resource '{trimmedResourceCode}'.");
        }

        var previousStatusId = openInterruption.StatusId;
        var previousDateFrom = openInterruption.DateFrom;
        var previousDateTo = openInterruption.DateTo;

        // End the interruption at "now", or at the stored DateTo if that is already earlier,
        // but never before its DateFrom.
        var effectiveDateTo = openInterruption.DateTo is DateTime existingTo && existingTo < now
            ? existingTo
            : now;
        if (openInterruption.DateFrom is DateTime existingFrom && effectiveDateTo < existingFrom)
            effectiveDateTo = existingFrom;

        openInterruption.StatusId = 2;
        openInterruption.DateTo = effectiveDateTo;
        openInterruption.PersonnelEndId = trimmedPersonnelEndId;
        openInterruption.PersonnelEndName = personnelEndName;
        // A null reasonInfo keeps the stored text; an empty string replaces it.
        if (reasonInfo is not null)
            openInterruption.ReasonInfo = reasonInfo;
        openInterruption.ModifiedTimestamp = now;
        openInterruption.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        // Only the old values are checked, because status 2 never counts; an interruption that was
        // open with the indefinite end did not count and causes no rebuild.
        if (!IsToolType(openInterruption) && AffectsCalendar(previousStatusId, previousDateFrom, previousDateTo))
            await RecomputeCalendarAsync(openInterruption.ResourceCode, currentUser);

        return ResourceDowntimeMapper.FromDbToDto.Compile().Invoke(openInterruption);
    }

    /// <summary>
    /// A blank reason is allowed; otherwise the trimmed id must exist, whether or not the reason is
    /// active.
    /// </summary>
    private async Task ValidateReasonIdAsync(string? reasonId)
    {
        if (string.IsNullOrWhiteSpace(reasonId))
            return;

        var trimmed = reasonId.Trim();
        var exists = await beasContext.InterruptionReasons
            .AsNoTracking()
            .AnyAsync(r => r.ReasonId == trimmed);

        if (!exists)
            throw new ArgumentException($"Interruption reason '{trimmed}' does not exist.");
    }

    /// <summary>
    /// Open-ended input passes; only a DateTo earlier than DateFrom is rejected, and equal values
    /// are allowed.
    /// </summary>
    private static void ValidateDateRange(DateTime? dateFrom, DateTime? dateTo)
    {
        if (dateFrom is null || dateTo is null)
            return;

        if (dateTo.Value < dateFrom.Value)
            throw new ArgumentException("Date To must not be before Date From.");
    }

    private async Task ValidateResourceExistsAsync(string resourceCode)
    {
        var exists = await beasContext.Resources
            .AsNoTracking()
            .AnyAsync(r => r.Code == resourceCode);

        if (!exists)
            throw new ArgumentException($"Resource '{resourceCode}' does not exist.");
    }

    /// <summary>
    /// A DateTo the caller supplies always wins, even one before dateFrom, which ValidateDateRange
    /// then rejects. Otherwise status 0 gets the indefinite end and status 2 gets now, raised to
    /// dateFrom if that is later. For example, dateFrom tomorrow with status 2 gives tomorrow. Any
    /// other status gives null.
    /// </summary>
    private static DateTime? DefaultDateToForStatus(int? statusId, DateTime? dateFrom, DateTime? dateTo, DateTime now)
    {
        if (dateTo is not null)
            return dateTo;

        DateTime? defaultDateTo = statusId switch
        {
            0 => IndefiniteSentinel,
            2 => now,
            _ => null
        };

        if (defaultDateTo is null || dateFrom is null)
            return defaultDateTo;

        if (defaultDateTo.Value < dateFrom.Value)
            return dateFrom.Value;

        return defaultDateTo;
    }

    /// <summary>
    /// Looks up personnel by exact id; a null active flag counts as active, and any value other
    /// than 1 is rejected.
    /// </summary>
    private async Task<string> ResolvePersonnelNameAsync(string personnelId)
    {
        var personnel = await beasContext.Personnel
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.PersId == personnelId);

        if (personnel is null)
            throw new ArgumentException($"Personnel '{personnelId}' does not exist.");

        if ((personnel.Aktiv ?? 1) != 1)
            throw new ArgumentException($"Personnel '{personnelId}' is not active.");

        return string.IsNullOrWhiteSpace(personnel.DisplayName) ? personnelId : personnel.DisplayName;
    }

    /// <summary>
    /// Unlike ValidateReasonIdAsync, this also requires the reason to be active: a null flag, "J"
    /// or "Y" passes, and any other value throws.
    /// </summary>
    private async Task<InterruptionReasonDB> GetActiveReasonAsync(string reasonId)
    {
        var reason = await beasContext.InterruptionReasons
            .AsNoTracking()
            .FirstOrDefaultAsync(r => r.ReasonId == reasonId);

        if (reason is null)
            throw new ArgumentException($"Interruption reason '{reasonId}' does not exist.");

        var isActive = reason.Active is null || reason.Active == "J" || reason.Active == "Y";
        if (!isActive)
            throw new ArgumentException($"Interruption reason '{reasonId}' is not active.");

        return reason;
    }

    /// <summary>
    /// True when a downtime participates in the resource-calendar build: <c>StatusId &lt; 2</c>,
    /// both endpoints set, and DateTo not the indefinite sentinel.
    /// </summary>
    private static bool AffectsCalendar(int? statusId, DateTime? dateFrom, DateTime? dateTo)
        => (statusId ?? 0) < 2
           && dateFrom is not null && dateTo is not null
           && dateTo.Value.Year != IndefiniteSentinel.Year;

    /// <summary>
    /// A missing resource is skipped silently. After the calendar service runs, the resource's
    /// modified stamp is updated and saved, and that save also writes any other pending changes
    /// tracked by the context.
    /// </summary>
    private async Task RecomputeCalendarAsync(string resourceCode, string currentUser)
    {
        var resource = await beasContext.Resources
            .FirstOrDefaultAsync(x => x.Code == resourceCode);

        if (resource is null)
            return;

        await calendarService.RecomputeAsync(resourceCode, currentUser);
        resource.ModifiedTimestamp = DateTime.Now;
        resource.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Rebuilds the calendar after an insert only for bounded downtimes that are not stopped, on
    /// resources that are not tools. Only the year of DateTo is compared with the indefinite end.
    /// </summary>
    private async Task PostTimeReservationAsync(ResourceDowntimeDB entity, string currentUser)
    {
        if (IsToolType(entity))
            return;
        if (entity.DateTo.HasValue && entity.DateTo.Value.Year == IndefiniteSentinel.Year)
            return;
        if ((entity.StatusId ?? 0) == 2)
            return;

        await RecomputeCalendarAsync(entity.ResourceCode, currentUser);
    }

    /// <summary>
    /// The type match ignores case, so "Tool" and "TOOL" count too; tool downtimes never trigger a
    /// calendar rebuild.
    /// </summary>
    private static bool IsToolType(ResourceDowntimeDB entity)
        => string.Equals(entity.ResourceType, "tool", StringComparison.OrdinalIgnoreCase);
}
