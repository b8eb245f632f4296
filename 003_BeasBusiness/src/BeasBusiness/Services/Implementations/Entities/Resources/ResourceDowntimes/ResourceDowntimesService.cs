using System.Data;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.ResourceDowntime;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Tool;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceDowntimes;

public class ResourceDowntimesService : IResourceDowntimesRepository
{
    /// <summary>
    /// Open-ended rows carry this date as DateTo. Every check below compares only its Year, so any
    /// DateTo in that year counts as indefinite, not just the exact instant.
    /// </summary>
    private static readonly DateTime IndefiniteSentinel = InterruptionSentinel.IndefiniteEnd;

    // ResourceType discriminator values (freeform on the wire, constrained set in the service).
    private const string ResourceTypeResource = "resource";
    private const string ResourceTypeTool = "tool";

    private readonly BeasDbContext beasContext;
    private readonly IBeasResourceCalendarService calendarService;

    public ResourceDowntimesService(BeasDbContext beasContext, IBeasResourceCalendarService calendarService)
    {
        this.beasContext = beasContext;
        this.calendarService = calendarService;
    }

    /// <summary>
    /// Lists every downtime with its reason's colour and bitmap. The left join keeps downtimes
    /// whose reason is null or no longer exists; those come back with null colour and bitmap
    /// instead of being dropped.
    /// </summary>
    public IQueryable<ResourceDowntimeDto> Get()
    {
        var dbRecords = beasContext.ResourceDowntimes.AsNoTracking();
        var reasons = beasContext.InterruptionReasons;

        return from downtime in dbRecords
               join reason in reasons on downtime.ReasonId equals reason.ReasonId into matchingReasons
               from reason in matchingReasons.DefaultIfEmpty()
               select new ResourceDowntimeDto
               {
                   // Codes are trimmed here, while the key lookups below compare raw codes, so
                   // callers pass the code as stored.
                   ResourceCode = downtime.ResourceCode.Trim(),
                   InternalNumber = downtime.InternalNumber,
                   ResourceType = downtime.ResourceType,
                   DateFrom = downtime.DateFrom,
                   DateTo = downtime.DateTo,
                   StatusId = downtime.StatusId,
                   ReasonId = downtime.ReasonId == null ? null : downtime.ReasonId.Trim(),
                   ReasonInfo = downtime.ReasonInfo,
                   DontStopTimeCounter = downtime.DontStopTimeCounter,
                   PersonnelId = downtime.PersonnelId,
                   PersonnelName = downtime.PersonnelName,
                   PersonnelEndId = downtime.PersonnelEndId,
                   PersonnelEndName = downtime.PersonnelEndName,
                   BaseType = downtime.BaseType,
                   BaseDocumentNumber = downtime.BaseDocumentNumber,
                   BaseLine = downtime.BaseLine,
                   BaseLine2 = downtime.BaseLine2,
                   UDF1 = downtime.UDF1,
                   UDF2 = downtime.UDF2,
                   UDF3 = downtime.UDF3,
                   UDF4 = downtime.UDF4,
                   CreatedTimestamp = downtime.CreatedTimestamp,
                   CreatedUser = downtime.CreatedUser,
                   ModifiedTimestamp = downtime.ModifiedTimestamp,
                   ModifiedUser = downtime.ModifiedUser,
                   ReasonColor = reason != null ? reason.Color : null,
                   ReasonBitmapName = reason != null ? reason.BitmapName : null
               };
    }

    public async Task<ResourceDowntimeDto?> GetByKeyAsync(string resourceCode, int internalNumber)
    {
        ResourceDowntimeDB? dbEntity = await beasContext.ResourceDowntimes
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ResourceCode == resourceCode && x.InternalNumber == internalNumber);

        if (dbEntity is null)
        {
            return null;
        }

        // Untracked read: changes made to the returned DTO are never saved.
        return ResourceDowntimeMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
    }

    public async Task<ResourceDowntimeDto> CreateAsync(ResourceDowntimeDto dto, string currentUser)
    {
        // One timestamp is used for the default dates and for both audit stamps, so they match
        // exactly.
        DateTime now = DateTime.Now;
        string resourceCode = dto.ResourceCode.Trim();

        // Both checks run before the transaction opens, so a missing resource or unknown reason
        // fails without taking serializable locks.
        await ValidateResourceExistsAsync(resourceCode, dto.ResourceType);
        await ValidateReasonIdAsync(dto.ReasonId);

        // Put the SELECT MAX and the SaveChanges under a SERIALIZABLE transaction so the
        // next-number computation is stable against concurrent writers.
        await using var tx = await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable);

        // InternalNumber starts at 1 per resource and increments for each additional row.
        int nextInternalNumber = (await beasContext.ResourceDowntimes
            .Where(x => x.ResourceCode == resourceCode)
            .Select(x => (int?)x.InternalNumber)
            .MaxAsync() ?? 0) + 1;

        // A new booking without an explicit status is created as planned (status=1), starting
        // today unless a start date is given; without an end date it ends on its start date.
        int statusId = dto.StatusId ?? 1;
        // Default start is midnight today. With no status and no end date, the DateTo fallback
        // makes a zero-length range on that day.
        DateTime dateFrom = dto.DateFrom ?? now.Date;
        // Example: status 0 with no DateTo gives the indefinite sentinel; status 2 gives now; a
        // planned status with no DateTo falls back to DateFrom.
        DateTime dateTo = DefaultDateToForStatus(statusId, dateFrom, dto.DateTo, now) ?? dateFrom;

        // Runs after defaulting, so a derived DateTo is checked too.
        ValidateDateRange(dateFrom, dateTo);

        var dbEntity = new ResourceDowntimeDB
        {
            ResourceCode = resourceCode,
            InternalNumber = nextInternalNumber,
            ResourceType = string.IsNullOrWhiteSpace(dto.ResourceType) ? ResourceTypeResource : dto.ResourceType!,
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

        // Inserted under the same transaction as the MAX read. Committing before the calendar
        // recompute keeps that work outside the serializable locks.
        beasContext.ResourceDowntimes.Add(dbEntity);
        await beasContext.SaveChangesAsync();
        await tx.CommitAsync();

        // Post the interruption into the resource's time-reservation table if it affects the calendar.
        await PostTimeReservationAsync(dbEntity, currentUser);

        return ResourceDowntimeMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
    }

    /// <summary>
    /// Full replace: every editable field is overwritten from the DTO, so a null in the DTO clears
    /// the stored value. The resource code, number, type and creation stamps never change.
    /// </summary>
    public async Task<ResourceDowntimeDto> UpdateAsync(string resourceCode, int internalNumber, ResourceDowntimeDto dto, string currentUser)
    {
        ResourceDowntimeDB? dbEntity = await beasContext.ResourceDowntimes
            .FirstOrDefaultAsync(x => x.ResourceCode == resourceCode && x.InternalNumber == internalNumber);

        if (dbEntity is null)
        {
            throw new EntityNotFoundException("INTERRUPTION", resourceCode, internalNumber);
        }

        // The resource is not revalidated here because the code and type are taken from the stored
        // row.
        await ValidateReasonIdAsync(dto.ReasonId);

        // The state before the edit is captured first. A row that stops affecting the calendar
        // still needs a recompute to release the time it blocked.
        int? previousStatusId = dbEntity.StatusId;
        DateTime? previousDateFrom = dbEntity.DateFrom;
        DateTime? previousDateTo = dbEntity.DateTo;

        DateTime now = DateTime.Now;
        // Unlike create, a missing DateFrom is not defaulted, and a missing status stays null.
        DateTime? effectiveDateTo = DefaultDateToForStatus(dto.StatusId, dto.DateFrom, dto.DateTo, now);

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

        // Saved before the recompute so the calendar service sees the new row state.
        await beasContext.SaveChangesAsync();

        // Recompute the resource calendar if either the old or the new state affects it.
        if (!IsToolType(dbEntity) && (AffectsCalendar(previousStatusId, previousDateFrom, previousDateTo)
            || AffectsCalendar(dbEntity.StatusId, dbEntity.DateFrom, dbEntity.DateTo)))
        {
            await RecomputeCalendarAsync(dbEntity.ResourceCode, currentUser);
        }

        return ResourceDowntimeMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
    }

    /// <summary>
    /// Removes a downtime by key and throws EntityNotFoundException when it is absent.
    /// </summary>
    public async Task DeleteAsync(string resourceCode, int internalNumber)
    {
        ResourceDowntimeDB? dbEntity = await beasContext.ResourceDowntimes
            .FirstOrDefaultAsync(x => x.ResourceCode == resourceCode && x.InternalNumber == internalNumber);

        if (dbEntity is null)
        {
            throw new EntityNotFoundException("INTERRUPTION", resourceCode, internalNumber);
        }

        // The row stays readable in memory after Remove, so its dates still decide the recompute
        // below.
        beasContext.ResourceDowntimes.Remove(dbEntity);
        await beasContext.SaveChangesAsync();

        // Deleting an interruption with a bounded date range requires the calendar to be recomputed.
        if (!IsToolType(dbEntity)
            && dbEntity.DateFrom.HasValue && dbEntity.DateTo.HasValue
            && dbEntity.DateTo.Value.Year != IndefiniteSentinel.Year)
        {
            // There is no caller user here, so the resource is stamped as modified by "System".
            await RecomputeCalendarAsync(dbEntity.ResourceCode, "System");
        }
    }

    /// <summary>
    /// Atomic start action: validates the reason and the personnel, ensures the resource has no
    /// open interruption, then either activates the planned interruption designated for today
    /// (status=1, running at the current time) or creates a new one
    /// (DateFrom = now, DateTo = IndefiniteEnd) with status=0.
    /// When a specific planned interruption is given (<paramref name="plannedInternalNumber"/>),
    /// that one is activated — it must exist on the resource, be planned (status=1) and currently
    /// running. Ticking "always create a new one" (<paramref name="forceNew"/>) skips the
    /// planned-eligibility lookup, so a new interruption is always created.
    /// </summary>
    public async Task<ResourceDowntimeDto> StartAsync(string resourceCode, string reasonId, string? reasonInfo, string personnelId, int? plannedInternalNumber, bool? forceNew, string currentUser, string? resourceType = null)
    {
        // Starts an interruption for a resource or tool and returns the activated or newly created
        // row.
        DateTime now = DateTime.Now;
        string trimmedResourceCode = resourceCode.Trim();
        string type = NormalizeResourceType(resourceType);
        // A null or whitespace-only argument becomes empty, so it is caught by the length checks
        // below instead of throwing from Trim.
        string trimmedReasonId = reasonId?.Trim() ?? string.Empty;
        string trimmedPersonnelId = personnelId?.Trim() ?? string.Empty;

        if (trimmedReasonId.Length == 0)
        {
            throw new ArgumentException("A reason is required to start an interruption.");
        }

        if (trimmedPersonnelId.Length == 0)
        {
            throw new ArgumentException("A personnel id is required to start an interruption.");
        }

        // A false or null forceNew together with a planned number is allowed; only an explicit
        // true conflicts.
        if (plannedInternalNumber.HasValue && forceNew == true)
        {
            throw new ArgumentException("Choose either a planned interruption to activate or a new interruption, not both.");
        }

        await ValidateResourceExistsAsync(trimmedResourceCode, type);
        // Reason and personnel are resolved before the transaction: the reason's description,
        // time-counter flag and UDFs feed the row, and the display name is stored on it.
        InterruptionReasonDB reason = await GetActiveReasonAsync(trimmedReasonId);
        string personnelName = await ResolvePersonnelNameAsync(trimmedPersonnelId);

        // An empty or whitespace text falls back to the reason's description.
        string? effectiveReasonInfo = string.IsNullOrWhiteSpace(reasonInfo) ? reason.Description : reasonInfo;

        // Serialize the check-and-insert so two concurrent Start calls cannot both see an empty
        // open-interruption set and each insert one.
        await using var tx = await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable);

        // Nulls are read as defaults: no type means resource, no status means active, no DateFrom
        // means unbounded start, and no DateTo means indefinite. A row with all four null
        // therefore counts as open.
        bool alreadyOpen = await beasContext.ResourceDowntimes.AnyAsync(x =>
            x.ResourceCode == trimmedResourceCode
            && (x.ResourceType ?? ResourceTypeResource) == type
            && (x.StatusId ?? 0) == 0
            && (x.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
            && (x.DateTo ?? IndefiniteSentinel) >= now);

        if (alreadyOpen)
        {
            throw new InvalidOperationException($"An interruption for resource '{trimmedResourceCode}' is already registered and not completed.");
        }

        ResourceDowntimeDB? plannedToday = null;

        if (plannedInternalNumber.HasValue)
        {
            // Explicit choice from the interruptions popup: activate exactly this planned row,
            // provided it exists, is still planned and currently running.
            ResourceDowntimeDB? chosen = await beasContext.ResourceDowntimes.FirstOrDefaultAsync(x =>
                x.ResourceCode == trimmedResourceCode
                && x.InternalNumber == plannedInternalNumber.Value
                && (x.ResourceType ?? ResourceTypeResource) == type);

            if (chosen is null)
            {
                throw new InvalidOperationException($"Planned interruption {plannedInternalNumber.Value} does not exist on resource '{trimmedResourceCode}'.");
            }

            if (chosen.StatusId != 1)
            {
                throw new InvalidOperationException($"Interruption {plannedInternalNumber.Value} on resource '{trimmedResourceCode}' is not planned.");
            }

            // A null DateFrom or DateTo makes this comparison false, so such rows are rejected as
            // not in progress.
            if (!(chosen.DateFrom <= now && chosen.DateTo >= now))
            {
                throw new InvalidOperationException($"Planned interruption {plannedInternalNumber.Value} on resource '{trimmedResourceCode}' is not in progress at the current time.");
            }

            plannedToday = chosen;
        }
        else if (forceNew != true)
        {
            // Planned interruption eligible *today*: status=1, started at or before now, not yet due.
            // Skipped when "always create a new one" is ticked — the user wants a fresh row even if
            // a planned one is currently running.
            plannedToday = await beasContext.ResourceDowntimes
                .Where(x => x.ResourceCode == trimmedResourceCode
                    && (x.ResourceType ?? ResourceTypeResource) == type
                    && x.StatusId == 1
                    && x.DateFrom <= now
                    && x.DateTo >= now)
                .OrderBy(x => x.InternalNumber)
                .FirstOrDefaultAsync();
        }

        if (plannedToday is not null)
        {
            // The planned row becomes an open-ended running one: its planned window is replaced by
            // now through the sentinel.
            plannedToday.StatusId = 0;
            plannedToday.DateFrom = now;
            plannedToday.DateTo = InterruptionSentinel.IndefiniteEnd;
            plannedToday.ReasonId = trimmedReasonId;
            plannedToday.ReasonInfo = effectiveReasonInfo;
            plannedToday.DontStopTimeCounter = reason.DontStopTimeCounter ?? 0;
            plannedToday.PersonnelId = trimmedPersonnelId;
            plannedToday.PersonnelName = personnelName;
            plannedToday.ModifiedTimestamp = now;
            plannedToday.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            await tx.CommitAsync();

            // The row was planned and bounded before, so the calendar may have blocked its old
            // window and is rebuilt.
            if (type != ResourceTypeTool)
            {
                await RecomputeCalendarAsync(trimmedResourceCode, currentUser);
            }

            return ResourceDowntimeMapper.FromDbToDto.CompileCached().Invoke(plannedToday);
        }

        // Same per-resource numbering as create, read inside the serializable transaction. Tools
        // and resources with the same code share this sequence because the MAX ignores
        // ResourceType.
        int nextInternalNumber = (await beasContext.ResourceDowntimes
            .Where(x => x.ResourceCode == trimmedResourceCode)
            .Select(x => (int?)x.InternalNumber)
            .MaxAsync() ?? 0) + 1;

        // New interruption path (status=0, running indefinitely from now).
        var dbEntity = new ResourceDowntimeDB
        {
            ResourceCode = trimmedResourceCode,
            InternalNumber = nextInternalNumber,
            ResourceType = type,
            DateFrom = now,
            DateTo = InterruptionSentinel.IndefiniteEnd,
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

        // The new row ends at the sentinel, so this call returns without recomputing.
        await PostTimeReservationAsync(dbEntity, currentUser);

        return ResourceDowntimeMapper.FromDbToDto.CompileCached().Invoke(dbEntity);
    }

    /// <summary>
    /// Atomic stop action: finds the running interruption on the resource, flips its status to
    /// completed (2), caps DateTo at now (clamped to DateFrom so DateFrom &lt;= DateTo) and
    /// records the resolving personnel. If no running interruption exists, an
    /// <see cref="InvalidOperationException"/> is thrown. When <paramref name="internalNumber"/>
    /// is provided the stop targets that interruption directly; it must be active (status=0).
    /// </summary>
    public async Task<ResourceDowntimeDto> StopAsync(string resourceCode, string personnelEndId, string? reasonInfo, int? internalNumber, string currentUser, string? resourceType = null)
    {
        // Stops an active interruption, either the one with the given number or the latest-started
        // active one.
        DateTime now = DateTime.Now;
        string trimmedResourceCode = resourceCode.Trim();
        string type = NormalizeResourceType(resourceType);
        string trimmedPersonnelEndId = personnelEndId?.Trim() ?? string.Empty;

        if (trimmedPersonnelEndId.Length == 0)
        {
            throw new ArgumentException("A personnel id is required to stop an interruption.");
        }

        string personnelEndName = await ResolvePersonnelNameAsync(trimmedPersonnelEndId);

        ResourceDowntimeDB? openInterruption;

        if (internalNumber.HasValue)
        {
            openInterruption = await beasContext.ResourceDowntimes.FirstOrDefaultAsync(x =>
                x.ResourceCode == trimmedResourceCode
                && x.InternalNumber == internalNumber.Value
                && (x.ResourceType ?? ResourceTypeResource) == type);

            if (openInterruption is null)
            {
                throw new InvalidOperationException($"Interruption {internalNumber.Value} does not exist on resource '{trimmedResourceCode}'.");
            }

            // A null status counts as active, matching the open-row test in StartAsync.
            if ((openInterruption.StatusId ?? 0) != 0)
            {
                throw new InvalidOperationException($"Interruption {internalNumber.Value} on resource '{trimmedResourceCode}' is not active.");
            }
        }
        else
        {
            openInterruption = await beasContext.ResourceDowntimes
                .Where(x => x.ResourceCode == trimmedResourceCode
                    && (x.ResourceType ?? ResourceTypeResource) == type
                    && (x.StatusId ?? 0) == 0)
                .OrderByDescending(x => x.DateFrom)
                .FirstOrDefaultAsync();

            if (openInterruption is null)
            {
                throw new InvalidOperationException($"There is no active interruption for resource '{trimmedResourceCode}'.");
            }
        }

        // The pre-stop state decides the recompute, because the row is always status 2 after the
        // stop.
        int? previousStatusId = openInterruption.StatusId;
        DateTime? previousDateFrom = openInterruption.DateFrom;
        DateTime? previousDateTo = openInterruption.DateTo;

        // Cap DateTo at now, but never let it land before the original DateFrom.
        // If DateFrom is already in the future, fall back to it.
        DateTime effectiveDateTo = previousDateTo.HasValue && previousDateTo.Value < now ? previousDateTo.Value : now;

        if (previousDateFrom.HasValue && effectiveDateTo < previousDateFrom.Value)
        {
            effectiveDateTo = previousDateFrom.Value;
        }

        openInterruption.StatusId = 2;
        openInterruption.DateTo = effectiveDateTo;
        openInterruption.PersonnelEndId = trimmedPersonnelEndId;
        openInterruption.PersonnelEndName = personnelEndName;

        // The open interruption still carries the reason text from when it was started.
        // Keep it on the resolution unless overridden at stop time.
        if (reasonInfo is not null)
        {
            openInterruption.ReasonInfo = reasonInfo;
        }

        openInterruption.ModifiedTimestamp = now;
        openInterruption.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        // Recompute when the row affected the calendar before the stop.
        if (!IsToolType(openInterruption) && AffectsCalendar(previousStatusId, previousDateFrom, previousDateTo))
        {
            await RecomputeCalendarAsync(openInterruption.ResourceCode, currentUser);
        }

        return ResourceDowntimeMapper.FromDbToDto.CompileCached().Invoke(openInterruption);
    }

    /// <summary>
    /// Throws when a non-blank reason id matches no reason; activity is not checked here.
    /// </summary>
    private async Task ValidateReasonIdAsync(string? reasonId)
    {
        // Empty is allowed: the UI's "Chose one..." option submits no reason, which clears the
        // field just like an explicit null would.
        if (string.IsNullOrWhiteSpace(reasonId))
        {
            return;
        }

        string trimmed = reasonId.Trim();
        bool exists = await beasContext.InterruptionReasons
            .AsNoTracking()
            .AnyAsync(r => r.ReasonId == trimmed);

        if (!exists)
        {
            throw new ArgumentException($"Interruption reason '{trimmed}' does not exist.");
        }
    }

    /// <summary>
    /// An open bound on either side is not checked.
    /// </summary>
    private static void ValidateDateRange(DateTime? dateFrom, DateTime? dateTo)
    {
        if (dateFrom is null || dateTo is null)
        {
            return;
        }

        if (dateTo.Value < dateFrom.Value)
        {
            throw new ArgumentException("Date To must not be before Date From.");
        }
    }

    private async Task ValidateResourceExistsAsync(string resourceCode, string? resourceType = null)
    {
        // Any casing of "tool" checks the tool table; every other value, including null, checks
        // resources.
        bool isTool = string.Equals(resourceType, ResourceTypeTool, StringComparison.OrdinalIgnoreCase);

        bool exists = isTool
            ? await beasContext.Tools.AsNoTracking().AnyAsync(t => t.Code == resourceCode)
            : await beasContext.Resources.AsNoTracking().AnyAsync(r => r.Code == resourceCode);

        if (!exists)
        {
            throw new ArgumentException((isTool ? "Tool" : "Resource") + $" '{resourceCode}' does not exist.");
        }
    }

    /// <summary>
    /// Default DateTo when the user doesn't supply one: the indefinite sentinel for an active
    /// interruption (status=0), now for a completed one (status=2), and no end for any other or
    /// unset status.
    /// An explicit DateTo always wins. A status default that is earlier than the start date is
    /// raised to the start date.
    /// </summary>
    private static DateTime? DefaultDateToForStatus(int? statusId, DateTime? dateFrom, DateTime? dateTo, DateTime now)
    {
        if (dateTo.HasValue)
        {
            return dateTo;
        }

        // Statuses other than 0 and 2, such as planned, get no default end.
        DateTime? statusDefault = statusId switch
        {
            0 => IndefiniteSentinel,
            2 => now,
            _ => default(DateTime?)
        };

        // Example: a status-2 row starting tomorrow with no DateTo gets DateTo equal to DateFrom
        // instead of now.
        return statusDefault.HasValue && dateFrom.HasValue && statusDefault.Value < dateFrom.Value
            ? dateFrom
            : statusDefault;
    }

    private async Task<string> ResolvePersonnelNameAsync(string personnelId)
    {
        PersonnelDB? personnel = await beasContext.Personnel
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.PersId == personnelId);

        if (personnel is null)
        {
            throw new ArgumentException($"Personnel '{personnelId}' does not exist.");
        }

        // A null Aktiv counts as active; only a set value other than 1 rejects.
        if (personnel.Aktiv.HasValue && personnel.Aktiv.Value != 1)
        {
            throw new ArgumentException($"Personnel '{personnelId}' is not active.");
        }

        // Falls back to the id so the stored name is never blank.
        return string.IsNullOrWhiteSpace(personnel.DisplayName) ? personnelId : personnel.DisplayName!;
    }

    private async Task<InterruptionReasonDB> GetActiveReasonAsync(string reasonId)
    {
        InterruptionReasonDB? reason = await beasContext.InterruptionReasons
            .AsNoTracking()
            .FirstOrDefaultAsync(r => r.ReasonId == reasonId);

        if (reason is null)
        {
            throw new ArgumentException($"Interruption reason '{reasonId}' does not exist.");
        }

        // A null Active flag is accepted; otherwise only "J" or "Y" count as active, compared
        // case-sensitively.
        if (reason.Active is not null && reason.Active != "J" && reason.Active != "Y")
        {
            throw new ArgumentException($"Interruption reason '{reasonId}' is not active.");
        }

        return reason;
    }

    /// <summary>
    /// Posting hook for the resource time-reservation engine: an interruption whose status is
    /// finalized (2) or that runs indefinitely blocks no time and is skipped. The persisted
    /// ResourceCalendar blocks are the durable projection, so posting recomputes them after each
    /// successful interruption write.
    /// </summary>
    private async Task PostTimeReservationAsync(ResourceDowntimeDB entity, string currentUser)
    {
        // Tools have no calendar, so their rows never trigger a recompute.
        if (IsToolType(entity))
        {
            return;
        }

        if (entity.DateTo.HasValue && entity.DateTo.Value.Year == IndefiniteSentinel.Year)
        {
            return;
        }

        if (entity.StatusId == 2)
        {
            return;
        }

        await RecomputeCalendarAsync(entity.ResourceCode, currentUser);
    }

    private static bool IsToolType(ResourceDowntimeDB entity)
    {
        return string.Equals(entity.ResourceType, ResourceTypeTool, StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeResourceType(string? resourceType)
    {
        // Collapses any input to exactly one of the two constants so database filters compare a
        // fixed value.
        return string.Equals(resourceType, ResourceTypeTool, StringComparison.OrdinalIgnoreCase)
            ? ResourceTypeTool
            : ResourceTypeResource;
    }

    /// <summary>
    /// An interruption interacts with the resource calendar iff its status is not finalized and it
    /// has a bounded date range (i.e. not the indefinite sentinel).
    /// </summary>
    private static bool AffectsCalendar(int? statusId, DateTime? dateFrom, DateTime? dateTo)
    {
        // A null status counts as active. Example: status 1 from the 3rd to the 5th affects the
        // calendar; status 0 ending at the sentinel does not.
        return (statusId ?? 0) < 2
            && dateFrom.HasValue
            && dateTo.HasValue
            && dateTo.Value.Year != IndefiniteSentinel.Year;
    }

    /// <summary>
    /// Recomputes the persisted calendar of the resource and marks the resource as modified.
    /// </summary>
    private async Task RecomputeCalendarAsync(string resourceCode, string currentUser)
    {
        // This is a tracked load because the modified stamp is written back. An unknown code, for
        // example a tool code, skips the recompute.
        var resource = await beasContext.Resources
            .FirstOrDefaultAsync(x => x.Code == resourceCode);

        if (resource is null)
        {
            return;
        }

        // Runs before the stamp is saved. If it throws, the resource stamp is not written,
        // although the downtime change is already committed.
        await calendarService.RecomputeAsync(resourceCode, currentUser);
        resource.ModifiedTimestamp = DateTime.Now;
        resource.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();
    }
}
