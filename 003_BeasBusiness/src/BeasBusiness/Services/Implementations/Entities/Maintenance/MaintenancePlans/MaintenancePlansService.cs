/*
 * Manages maintenance plans: it reads plans together with their maintenance object and order
 * count, creates, updates, deletes and copies plans, totals machine usage since the last counter
 * check, and creates dated maintenance orders. Create and update both run NormalizeAndValidate
 * against the plan's maintenance object; create also trims the key, checks it and fills defaults
 * first. Create, update and copy persist through SaveWithChangeLogAsync, which saves the entity
 * changes and their change-log entries inside one transaction on relational providers. Counters
 * choose a tool-based or resource-based booking query from the object's base type. Scheduling
 * works in its own serializable transaction so that taken dates and new DocEntry numbers are read
 * and written together.
 */
using BeasBusiness.Data;
using LinqKit;
using BeasBusiness.Mappings.Entities.Maintenance;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Maintenance;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.MaintenancePlans;

public partial class MaintenancePlansService(BeasDbContext beasContext, IChangeLogRepository changeLog) : IMaintenancePlansRepository
{

	/// <summary>
	/// The left join keeps plans that have no matching maintenance object, passing a null object to
	/// the mapper. The order count is a correlated subquery on both key parts. AsExpandable lets
	/// LinqKit inline the mapper expression's Invoke so the whole projection can be translated to
	/// SQL.
	/// </summary>
	public IQueryable<MaintenancePlanDto> Get()
	{
		return from plan in beasContext.MaintenancePlans.AsNoTracking().AsExpandable()
			join obj in beasContext.MaintenanceObjects
				on plan.MaintenanceNumber equals obj.MaintenanceNumber into matchingObjects
			from obj in matchingObjects.DefaultIfEmpty() // left join
			select MaintenancePlanMapper.FromDbToDto.Invoke(plan, obj, beasContext.MaintenanceOrders
				.Count(o => o.MaintenanceNumber == plan.MaintenanceNumber && o.PlanId == plan.PlanId));
	}
    /// <summary>
    /// ValidatePlanId applies this limit to the trimmed id, so "  P1  " counts as 2 characters.
    /// </summary>
    private const int PlanIdMaxLength = 20;
    /// <summary>
    /// Compared to the object's trimmed Type without regard to case; external objects skip the
    /// interruption field checks.
    /// </summary>
    private const string ExternalObjectType = "extern";
    /// <summary>
    /// GetCountersAsync matches ToolOrigin and ResourceOrigin against the trimmed, lower-cased
    /// BaseObjectType, so both must stay lower case.
    /// </summary>
    private const string ToolOrigin = "tool";
    private const string ResourceOrigin = "resource";
    /// <summary>
    /// Only routing tool rows with this resource type count toward tool usage.
    /// </summary>
    private const string ToolResourceType = "W";
    private const int PlannedStatus = 0;
    /// <summary>
    /// Evaluates to "MaintenancePlans" and is passed with every change-log entry this service
    /// writes.
    /// </summary>
    private const string ChangeLogOrigin = nameof(MaintenancePlans);

    /// <summary>
    /// Goes through Get so the result carries object data and order count; returns null when no
    /// plan has this key.
    /// </summary>
    public async Task<MaintenancePlanDto?> GetByKeyAsync(int maintenanceNumber, string planId) =>
        await Get()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId);

    public async Task<MaintenancePlanDto> CreateAsync(MaintenancePlanDto dto, string currentUser)
    {
        // A null id becomes empty, which ValidatePlanId rejects as required. The trimmed id, not
        // dto.PlanId, is used for the duplicate check and as the stored key.
        var planId = (dto.PlanId ?? string.Empty).Trim();
        // The object lookup runs before the id checks, so a missing object is reported even when
        // the id is also invalid.
        var maintenanceObject = await FindObjectAsync(dto.MaintenanceNumber);

        ValidatePlanId(planId);

        var exists = await beasContext.MaintenancePlans
            .AnyAsync(x => x.MaintenanceNumber == dto.MaintenanceNumber && x.PlanId == planId);
        if (exists)
        {
            throw new AlreadyExistsException("MAINTENANCE_PLAN", dto.MaintenanceNumber, planId);
        }

        // Defaults fill only null fields and must run before validation, so unset create modes are
        // checked as No.
        ApplyCreateDefaults(dto);
        NormalizeAndValidate(dto, maintenanceObject);

        var now = DateTime.Now;
        // Key and audit fields are set here; ApplyEditableFields copies the remaining editable
        // values from the dto.
        var entity = new MaintenancePlanDB
        {
            MaintenanceNumber = dto.MaintenanceNumber,
            PlanId = planId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
        MaintenancePlanMapper.ApplyEditableFields(entity, dto);

        beasContext.MaintenancePlans.Add(entity);
        // The Created entry is built from the entity's own key, which holds the trimmed id.
        await SaveWithChangeLogAsync(
        [
            MaintenanceChangeLog.Created(entity.MaintenanceNumber, entity.PlanId, currentUser, ChangeLogOrigin)
        ]);

        // Re-reads through Get to return the mapped view; if that finds nothing, the entity is
        // mapped directly with an order count of 0.
        return await GetByKeyAsync(entity.MaintenanceNumber, entity.PlanId)
            ?? MaintenancePlanMapper.ToDto(entity, maintenanceObject, 0);
    }

    /// <summary>
    /// Unlike create, no defaults are applied, so null create modes pass validation unchanged. The
    /// key comes only from the parameters, not from the dto.
    /// </summary>
    public async Task<MaintenancePlanDto> UpdateAsync(int maintenanceNumber, string planId, MaintenancePlanDto dto,
        string currentUser)
    {
        // FindAsync returns a tracked entity, which lets SaveChangesAsync detect the edited
        // fields.
        var entity = await FindAsync(maintenanceNumber, planId);
        var maintenanceObject = await FindObjectAsync(maintenanceNumber);
        NormalizeAndValidate(dto, maintenanceObject);

        MaintenancePlanMapper.ApplyEditableFields(entity, dto);
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        // The Changed entries are built from the tracked entry before SaveWithChangeLogAsync runs,
        // while the pending modifications are still visible on it.
        await SaveWithChangeLogAsync(
            MaintenanceChangeLog.Changed(beasContext.Entry(entity), maintenanceNumber, planId, currentUser, ChangeLogOrigin));

        return await GetByKeyAsync(maintenanceNumber, planId)
            ?? MaintenancePlanMapper.ToDto(entity, maintenanceObject, 0);
    }

    /// <summary>
    /// Persists the pending changes and their change-log entries atomically.
    /// </summary>
    private async Task SaveWithChangeLogAsync(IReadOnlyCollection<ChangeLogChangeEntry> changes)
    {
        // Non-relational providers get no transaction, and the save and the log write then are not
        // atomic. Disposing a transaction that was never committed rolls it back, so an exception
        // from either write undoes both.
        await using var tx = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync()
            : null;

        // Entity changes are saved before the log entries are written; both must succeed before
        // the commit is reached.
        await beasContext.SaveChangesAsync();
        await changeLog.WriteChangesAsync(changes);

        if (tx is not null)
        {
            await tx.CommitAsync();
        }
    }

    public async Task DeleteAsync(int maintenanceNumber, string planId)
    {
        var entity = await FindAsync(maintenanceNumber, planId);

        // Any maintenance order on this plan blocks deletion with EntityInUseException.
        var hasMaintenanceOrders = await beasContext.MaintenanceOrders.AnyAsync(x =>
            x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId);
        if (hasMaintenanceOrders)
        {
            throw new EntityInUseException("MAINTENANCE_PLAN", [maintenanceNumber, planId],
            [
                "MAINTENANCE_ORDER"
            ]);
        }

        // History rows for the plan are loaded and removed so they go in the same SaveChangesAsync
        // call as the plan.
        var childHistories = await beasContext.MaintenanceHistories
            .Where(x => x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId)
            .ToListAsync();
        beasContext.MaintenanceHistories.RemoveRange(childHistories);

        beasContext.MaintenancePlans.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Only the target object must exist; an unknown source simply yields no plans and a result of
    /// 0. Example: source plans P1 and P2, target already has P2, so only P1 is copied and 1 is
    /// returned.
    /// </summary>
    public async Task<int> CopyAsync(int sourceMaintenanceNumber, int targetMaintenanceNumber, string currentUser)
    {
        await FindObjectAsync(targetMaintenanceNumber);

        var sourcePlans = await beasContext.MaintenancePlans.AsNoTracking()
            .Where(x => x.MaintenanceNumber == sourceMaintenanceNumber)
            .ToListAsync();

        var existingIds = (await beasContext.MaintenancePlans
                .Where(x => x.MaintenanceNumber == targetMaintenanceNumber)
                .Select(x => x.PlanId)
                .ToListAsync())
            .ToHashSet();

        var now = DateTime.Now;
        var copies = sourcePlans
            .Where(x => !existingIds.Contains(x.PlanId))
            .Select(x => MaintenancePlanMapper.CopyTo(x, targetMaintenanceNumber, currentUser, now))
            .ToList();

        beasContext.MaintenancePlans.AddRange(copies);
        // Runs even when nothing was copied, then with an empty list of log entries.
        await SaveWithChangeLogAsync(copies
            .Select(copy => MaintenanceChangeLog.Created(copy.MaintenanceNumber, copy.PlanId, currentUser, ChangeLogOrigin))
            .ToList());

        return copies.Count;
    }

    public async Task<MaintenancePlanCountersDto> GetCountersAsync(int maintenanceNumber, string planId)
    {
        // Called only to raise EntityNotFoundException when the plan is missing.
        await FindAsync(maintenanceNumber, planId);

        var maintenanceObject = await FindObjectAsync(maintenanceNumber);

        // lastCheck is the newest counter-change history event, and it is null when none exists,
        // so usage is then totalled from all bookings.
        var lastCheck = await beasContext.MaintenanceHistories
            .Where(x => x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId
                        && x.HistoryType == MaintenanceHistoryTypes.CounterChanged)
            .MaxAsync(x => x.EventTimestamp);

        var now = DateTime.Now;
        // Trimming and lower-casing let " Tool " match ToolOrigin; any other base type produces
        // zero counters.
        var backingType = (maintenanceObject.BaseObjectType ?? string.Empty).Trim().ToLowerInvariant();
        var backingId = (maintenanceObject.BaseObjectId ?? string.Empty).Trim();

        var (pieces, runningMinutes) = backingType switch
        {
            ToolOrigin => await SumToolUsageAsync(backingId, lastCheck, now),
            ResourceOrigin => await SumResourceUsageAsync(backingId, lastCheck, now),
            _ => (0m, 0m)
        };

        // Days compare calendar dates only: a check at 23:00 yesterday read at 01:00 today gives
        // 1. Hours are minutes / 60, so 90 minutes gives 1.5.
        return new MaintenancePlanCountersDto
        {
            LastMaintenanceDate = lastCheck,
            DaysSinceLastMaintenance = lastCheck is null ? null : (now.Date - lastCheck.Value.Date).Days,
            PiecesSinceLastMaintenance = pieces,
            RunningHoursSinceLastMaintenance = runningMinutes / 60m
        };
    }

    public async Task<MaintenancePlanScheduleResultDto> ScheduleOrdersAsync(int maintenanceNumber, string planId,
        MaintenancePlanScheduleRequestDto request, string currentUser)
    {
        var plan = await FindAsync(maintenanceNumber, planId);

        // Proposed dates are computed relative to today before the transaction begins.
        var proposedDates = MaintenanceOrderSchedule.GetDates(request, DateTime.Today);
        // Serializable isolation keeps a concurrent run from reading the same taken dates or the
        // same maximum DocEntry before this one commits. This call always opens a transaction,
        // unlike SaveWithChangeLogAsync.
        await using var tx = await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable);

        // Existing order dates are reduced to their date part, so an order at 10:00 occupies that
        // whole day.
        var takenDates = (await beasContext.MaintenanceOrders
                .Where(x => x.MaintenanceNumber == plan.MaintenanceNumber && x.PlanId == plan.PlanId && x.Date != null)
                .Select(x => x.Date!.Value)
                .ToListAsync())
            .Select(x => x.Date)
            .ToHashSet();

        var datesToCreate = proposedDates.Where(x => !takenDates.Contains(x)).ToList();
        // DocEntry continues from the maximum across all orders, not just this plan: with a
        // maximum of 41, new orders get 42, 43 and so on, and an empty table starts at 1.
        var nextDocEntry = (await beasContext.MaintenanceOrders.MaxAsync(x => (int?)x.DocEntry) ?? 0) + 1;
        // All orders from one run share one recurrence id, the highest existing id plus one; it
        // stays null when recurrence is off or every date was already taken.
        int? recurrenceId = request.Recurrence && datesToCreate.Count > 0
            ? (await beasContext.MaintenanceOrders.MaxAsync(x => x.RecurrenceId) ?? 0) + 1
            : null;
        var now = DateTime.Now;

        foreach (var date in datesToCreate)
        {
            beasContext.MaintenanceOrders.Add(new MaintenanceOrderDB
            {
                MaintenanceNumber = plan.MaintenanceNumber,
                PlanId = plan.PlanId,
                DocEntry = nextDocEntry++,
                Date = date,
                Remarks = request.Remarks,
                Status = PlannedStatus,
                RecurrenceId = recurrenceId,
                UDF1 = request.UDF1,
                UDF2 = request.UDF2,
                UDF3 = request.UDF3,
                UDF4 = request.UDF4,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            });
        }

        await beasContext.SaveChangesAsync();
        await tx.CommitAsync();

        // Example: 5 proposed dates with 2 already taken give CreatedCount 3 and SkippedCount 2.
        return new MaintenancePlanScheduleResultDto
        {
            CreatedCount = datesToCreate.Count,
            SkippedCount = proposedDates.Count - datesToCreate.Count,
            RecurrenceId = recurrenceId
        };
    }

    /// <summary>
    /// Counts bookings whose start time is not after now and whose routing tool row has this tool
    /// code.
    /// </summary>
    private async Task<(decimal pieces, decimal runningMinutes)> SumToolUsageAsync(string toolId, DateTime? lastCheck,
        DateTime now)
    {
        // Booking time rows resolve to routing tool rows via document, line and operation.
        var receipts = from receipt in beasContext.ProductionTimes.AsNoTracking()
                       join tool in beasContext.WorkOrderRoutingTools.AsNoTracking()
                           on new { DocEntry = receipt.BelnrId, Line = receipt.BelposId, Operation = receipt.PosId
                           } equals new { DocEntry = tool.DocEntry, Line = tool.LineNumber, Operation = tool.PosId }
                       where tool.ResourceType == ToolResourceType && tool.ToolCode == toolId
                             && receipt.AnfZeit <= now
                       select receipt;

        // After a check, a booking must start on or after the check's day and be created after the
        // check itself. With a check at 14:00, a booking that started at 08:00 that day but was
        // entered at 15:00 counts.
        if (lastCheck is not null)
        {
            var last = lastCheck.Value;
            var lastDay = last.Date;
            receipts = receipts.Where(x => x.AnfZeit >= lastDay && x.CreatedTimestamp > last);
        }

        return await SumUsageAsync(receipts);
    }

    private async Task<(decimal pieces, decimal runningMinutes)> SumResourceUsageAsync(string resourceId,
        DateTime? lastCheck, DateTime now)
    {
        // Resource usage matches bookings on the work center id directly, with no join.
        var receipts = beasContext.ProductionTimes.AsNoTracking()
            .Where(x => x.APlatzId == resourceId && x.AnfZeit <= now);

        if (lastCheck is not null)
        {
            var last = lastCheck.Value;
            // Here only the start time is compared, and it must be strictly after the last check.
            receipts = receipts.Where(x => x.AnfZeit > last);
        }

        return await SumUsageAsync(receipts);
    }

    /// <summary>
    /// Runs two separate sum queries over the same filter; pieces add good and bad quantities,
    /// treating null as 0.
    /// </summary>
    private static async Task<(decimal pieces, decimal runningMinutes)> SumUsageAsync(
        IQueryable<ProductionTimeDB> receipts)
    {
        var pieces = await receipts.SumAsync(x => (x.MengeGut ?? 0) + (x.MengeSchlecht ?? 0));
        var runningMinutes = await receipts.SumAsync(x => x.Zeit);
        return (pieces, runningMinutes);
    }

    /// <summary>
    /// Only null fields are set: active defaults to 1, the start date to today, and every create
    /// mode to No.
    /// </summary>
    private static void ApplyCreateDefaults(MaintenancePlanDto dto)
    {
        dto.Active ??= 1;
        dto.StartDate ??= DateTime.Today;
        dto.StartDisposition ??= (int)MaintenanceStartDisposition.None;
        dto.WorkOrderCreateMode ??= MaintenancePlanCreateModes.No;
        dto.ServiceCallCreateMode ??= MaintenancePlanCreateModes.No;
        dto.ActivityCreateMode ??= MaintenancePlanCreateModes.No;
        dto.InterruptionCreateMode ??= MaintenancePlanCreateModes.No;
    }

    /// <summary>
    /// An object without a CardCode forces the service call mode to No, so its subject is never
    /// required. Errors are collected and thrown together in one FieldValidationException. Activity
    /// details are required only for objects with a CardCode, and interruption fields only for
    /// objects that are not external.
    /// </summary>
    private static void NormalizeAndValidate(MaintenancePlanDto dto, MaintenanceObjectDB maintenanceObject)
    {
        var linkedToCrm = !string.IsNullOrWhiteSpace(maintenanceObject.CardCode);
        var external = string.Equals(maintenanceObject.Type?.Trim(), ExternalObjectType, StringComparison.OrdinalIgnoreCase);

        if (!linkedToCrm)
        {
            dto.ServiceCallCreateMode = MaintenancePlanCreateModes.No;
        }

        var errors = new List<FieldError>();
        ValidateCreateMode(errors, nameof(dto.WorkOrderCreateMode), dto.WorkOrderCreateMode);
        ValidateCreateMode(errors, nameof(dto.ServiceCallCreateMode), dto.ServiceCallCreateMode);
        ValidateCreateMode(errors, nameof(dto.ActivityCreateMode), dto.ActivityCreateMode);
        ValidateCreateMode(errors, nameof(dto.InterruptionCreateMode), dto.InterruptionCreateMode);

        // Comparisons with a null mode are false, so null modes require no fields.
        if (dto.WorkOrderCreateMode > MaintenancePlanCreateModes.No)
        {
            RequireText(errors, nameof(dto.WorkOrderItemCode), dto.WorkOrderItemCode);
            RequireText(errors, nameof(dto.WorkOrderType), dto.WorkOrderType);
        }

        if (dto.ServiceCallCreateMode > MaintenancePlanCreateModes.No)
        {
            RequireText(errors, nameof(dto.ServiceCallSubject), dto.ServiceCallSubject);
        }

        if (linkedToCrm && dto.ActivityCreateMode > MaintenancePlanCreateModes.No)
        {
            RequireText(errors, nameof(dto.ActivityDetails), dto.ActivityDetails);
        }

        if (!external && dto.InterruptionCreateMode > MaintenancePlanCreateModes.No)
        {
            RequireText(errors, nameof(dto.InterruptionReasonId), dto.InterruptionReasonId);
            RequireClockTime(errors, nameof(dto.InterruptionFrom), dto.InterruptionFrom);
            RequireClockTime(errors, nameof(dto.InterruptionTo), dto.InterruptionTo);
        }

        if (errors.Count > 0)
        {
            throw new FieldValidationException(errors);
        }
    }

    private static void ValidateCreateMode(List<FieldError> errors, string field, int? mode)
    {
        // A null mode matches neither pattern and passes; only values outside No..Automatic are
        // recorded.
        if (mode is < MaintenancePlanCreateModes.No or > MaintenancePlanCreateModes.Automatic)
        {
            errors.Add(new FieldError(field, FieldRule.Range)
            {
                Min = MaintenancePlanCreateModes.No,
                Max = MaintenancePlanCreateModes.Automatic,
                Value = mode
            });
        }
    }

    private static void RequireText(List<FieldError> errors, string field, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            errors.Add(new FieldError(field, FieldRule.Required));
        }
    }

    /// <summary>
    /// A missing value is recorded as a Required error. A non-empty value that fails to parse
    /// throws ValidationException at once, ending validation before the collected errors are
    /// thrown. "7:05" and "07:05" parse, while "7:5" and values with seconds do not.
    /// </summary>
    private static void RequireClockTime(List<FieldError> errors, string field, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            errors.Add(new FieldError(field, FieldRule.Required));
            return;
        }

        if (!TimeOnly.TryParseExact(value.Trim(), ["HH:mm", "H:mm"], CultureInfo.InvariantCulture, DateTimeStyles.None,
                out _))
        {
            throw new ValidationException($"'{value}' is not a valid time (hh:mm).");
        }
    }

    /// <summary>
    /// Expects an id that is already trimmed; an empty id is reported as Required before the length
    /// check.
    /// </summary>
    private static void ValidatePlanId(string planId)
    {
        if (planId.Length == 0)
        {
            throw FieldValidationException.Required(nameof(MaintenancePlanDto.PlanId));
        }

        if (planId.Length > PlanIdMaxLength)
        {
            throw new FieldValidationException(
            [
                new FieldError(nameof(MaintenancePlanDto.PlanId), FieldRule.MaxLength)
                {
                    Max = PlanIdMaxLength,
                    ActualLength = planId.Length
                }
            ]);
        }
    }

    /// <summary>
    /// Returns a tracked entity so callers can modify or remove it, and throws
    /// EntityNotFoundException when no plan has the key.
    /// </summary>
    private async Task<MaintenancePlanDB> FindAsync(int maintenanceNumber, string planId) =>
        await beasContext.MaintenancePlans.FirstOrDefaultAsync(x =>
            x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId)
        ?? throw new EntityNotFoundException("MAINTENANCE_PLAN", maintenanceNumber, planId);

    /// <summary>
    /// Read without tracking. A missing object is reported as a reference error on the
    /// MaintenanceNumber field, not as a not-found error.
    /// </summary>
    private async Task<MaintenanceObjectDB> FindObjectAsync(int maintenanceNumber) =>
        await beasContext.MaintenanceObjects.AsNoTracking()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber)
        ?? throw FieldValidationException.ReferenceNotFound(nameof(MaintenancePlanDto.MaintenanceNumber),
            "MAINTENANCE_OBJECT", maintenanceNumber);
}
