using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Maintenance.MaintenanceComponent;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Maintenance;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Mappings.Entities.Maintenance;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.InternalMaintenances;

/// <summary>
/// Service for maintenance objects of type "intern". Create and update write a change log in the
/// same transaction as the data, and update also records counter history.
/// </summary>
public class InternalMaintenancesService : IInternalMaintenancesRepository
{
    public IQueryable<InternalMaintenanceDto> Get() => beasContext.MaintenanceObjects.AsNoTracking().Where(x => x.Type == TypeValue).Select(InternalMaintenanceMapper.FromDbToDto);
    private const string TypeValue = "intern";
    private const string ChangeLogType = "mtc";
    private const string DefaultBaseObjectType = "tool";
    private const string DefaultBaseDocumentType = "wo";
    private const string DefaultBitmapName = "bmp\\goods.png";
    private const string ChangeLogOrigin = "InternalMaintenances";

    private readonly BeasDbContext beasContext;
    private readonly IChangeLogRepository changeLog;

    public InternalMaintenancesService(BeasDbContext beasContext, IChangeLogRepository changeLog)
    {
        this.beasContext = beasContext;
        this.changeLog = changeLog;
    }

    public async Task<InternalMaintenanceDto?> GetByKeyAsync(int maintenanceNumber)
    {
        var maintenance = await beasContext.MaintenanceObjects
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        // Returns null both when the number does not exist and when it belongs to a non-internal
        // object.
        return maintenance == null ? null : ExpressionCompileCache.CompileCached(InternalMaintenanceMapper.FromDbToDto)(maintenance);
    }

    public async Task<InternalMaintenanceDto> CreateAsync(InternalMaintenanceDto dto, string currentUser)
    {
        Validate(dto);
        // Validate runs first, so the ID is known to be non-blank before Trim is called on it.
        await EnsureMaintenanceIdIsFreeAsync(dto.MaintenanceId);

        // The next number is the highest MaintenanceNumber across all object types, not only
        // internal ones, plus one. An empty table gives 1, and existing numbers 3 and 8 give 9.
        var nextNumber = (await beasContext.MaintenanceObjects.MaxAsync(x => (int?)x.MaintenanceNumber) ?? 0) + 1;
        var now = DateTime.Now;
        var entity = new MaintenanceObjectDB
        {
            MaintenanceNumber = nextNumber,
            Type = TypeValue,
            MaintenanceId = dto.MaintenanceId.Trim(),
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        ApplyEditableFields(entity, dto);
        // Defaults are applied after the DTO values have been copied in, so they only fill fields
        // the caller left null or blank.
        ApplyCreateDefaults(entity);

        beasContext.MaintenanceObjects.Add(entity);

        await SaveWithChangeLogAsync([
            MaintenanceChangeLog.Created(entity.MaintenanceNumber, null, currentUser, ChangeLogOrigin)
        ]);

        return ExpressionCompileCache.CompileCached(InternalMaintenanceMapper.FromDbToDto)(entity);
    }

    public async Task<InternalMaintenanceDto> UpdateAsync(int maintenanceNumber, InternalMaintenanceDto dto, string currentUser)
    {
        Validate(dto);

        // The lookup is filtered on the internal type, so numbers of other object types are
        // reported as not found.
        var entity = await beasContext.MaintenanceObjects
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        if (entity == null)
        {
            throw new EntityNotFoundException("INTERNAL_MAINTENANCE", maintenanceNumber);
        }

        // Capture the old counter and date before ApplyEditableFields overwrites them, because the
        // history remark needs both the old and the new values.
        var previousCounter = entity.Counter;
        var previousCounterDate = entity.CounterDate;

        ApplyEditableFields(entity, dto);
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;
        // The change list is built from the tracked entry's original and current values, so it
        // must run after the edits and stamps are applied and before SaveChangesAsync, which
        // resets the originals and would leave nothing to compare.
        var changes = MaintenanceChangeLog.Changed(beasContext.Entry(entity), entity.MaintenanceNumber, null, currentUser, ChangeLogOrigin);

        // A history row is added only when the counter or the counter date actually differs. It is
        // saved in the same transaction as the object.
        if (entity.Counter != previousCounter || entity.CounterDate != previousCounterDate)
        {
            await AddCounterHistoryAsync(entity, previousCounter, previousCounterDate, currentUser);
        }

        await SaveWithChangeLogAsync(changes);

        return ExpressionCompileCache.CompileCached(InternalMaintenanceMapper.FromDbToDto)(entity);
    }

    public async Task DeleteAsync(int maintenanceNumber)
    {
        var entity = await beasContext.MaintenanceObjects
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        if (entity == null)
        {
            throw new EntityNotFoundException("INTERNAL_MAINTENANCE", maintenanceNumber);
        }

        // A single existing order blocks the whole delete. Components, plans and history are
        // removed in the same SaveChangesAsync call, so either everything goes or nothing does.
        var hasOrders = await beasContext.MaintenanceOrders.AnyAsync(x => x.MaintenanceNumber == maintenanceNumber);
        if (hasOrders)
        {
            throw new EntityInUseException("INTERNAL_MAINTENANCE", new object[] { maintenanceNumber }, new[] { "MAINTENANCE_ORDER" });
        }

        var components = await beasContext.MaintenanceComponents
            .Where(x => x.MaintenanceNumber == maintenanceNumber)
            .ToListAsync();
        beasContext.MaintenanceComponents.RemoveRange(components);

        var plans = await beasContext.MaintenancePlans
            .Where(x => x.MaintenanceNumber == maintenanceNumber)
            .ToListAsync();
        beasContext.MaintenancePlans.RemoveRange(plans);

        var history = await beasContext.MaintenanceHistories
            .Where(x => x.MaintenanceNumber == maintenanceNumber)
            .ToListAsync();
        beasContext.MaintenanceHistories.RemoveRange(history);

        beasContext.MaintenanceObjects.Remove(entity);

        await beasContext.SaveChangesAsync();
    }

    public async Task<List<ChangeLogEntryDto>> GetChangeLogAsync(int maintenanceNumber)
    {
        // Change-log entries are keyed by the maintenance number written as a plain decimal string
        // under the "mtc" type.
        var key = maintenanceNumber.ToString();
        return (await changeLog.GetByEntityKeyAsync(ChangeLogType, key)).ToList();
    }

    private async Task SaveWithChangeLogAsync(IReadOnlyCollection<ChangeLogChangeEntry> changes)
    {
        // Providers that are not relational cannot open a transaction, so tx stays null there and
        // the save and the change-log write are not atomic.
        await using var tx = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync()
            : null;

        // The entity is saved before the log is written, inside the same transaction. If
        // WriteChangesAsync throws, CommitAsync is never reached and disposing tx discards the
        // saved rows.
        await beasContext.SaveChangesAsync();
        await changeLog.WriteChangesAsync(changes);

        if (tx != null)
        {
            await tx.CommitAsync();
        }
    }

    private async Task EnsureMaintenanceIdIsFreeAsync(string maintenanceId)
    {
        var candidate = maintenanceId.Trim();
        // The ID must be unique across every object type. It is compared after trimming, so " A1 "
        // collides with "A1".
        var exists = await beasContext.MaintenanceObjects.AnyAsync(x => x.MaintenanceId == candidate);

        if (exists)
        {
            throw new ValidationException($"Maintenance ID '{candidate}' is already in use.");
        }
    }

    private async Task AddCounterHistoryAsync(MaintenanceObjectDB entity, int? previousCounter, DateTime? previousCounterDate, string currentUser)
    {
        // History counters run per maintenance number and start at 1 when no history exists yet.
        var nextHistoryCounter = (await beasContext.MaintenanceHistories
            .Where(x => x.MaintenanceNumber == entity.MaintenanceNumber)
            .MaxAsync(x => (int?)x.HistoryCounter) ?? 0) + 1;
        var now = DateTime.Now;

        beasContext.MaintenanceHistories.Add(new MaintenanceHistoryDB
        {
            MaintenanceNumber = entity.MaintenanceNumber,
            HistoryCounter = nextHistoryCounter,
            HistoryType = -1,
            EventTimestamp = now,
            ToDate = now.Date,
            Remarks = BuildCounterRemark(previousCounter, previousCounterDate, entity.Counter, entity.CounterDate),
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        });
    }

    private static string BuildCounterRemark(int? fromCounter, DateTime? fromDate, int? toCounter, DateTime? toDate)
    {
        var counterPart = $"Counter {Display(fromCounter)} -> {Display(toCounter)}";
        var datePart = $"date {Display(fromDate)} -> {Display(toDate)}";
        var remark = $"{counterPart}, {datePart}";

        // Remarks are cut to the first 200 characters. For example, a null-to-10 change with no
        // dates gives "Counter - -> 10, date - -> -".
        return remark.Length <= 200 ? remark : remark[..200];
    }

    private static void ApplyCreateDefaults(MaintenanceObjectDB entity)
    {
        entity.ColorId ??= 0;
        entity.Block ??= 0;
        // Blank or whitespace-only names are treated like null and replaced with the default.
        entity.BitmapName = string.IsNullOrWhiteSpace(entity.BitmapName) ? DefaultBitmapName : entity.BitmapName;
        entity.BaseObjectType = string.IsNullOrWhiteSpace(entity.BaseObjectType) ? DefaultBaseObjectType : entity.BaseObjectType;
        entity.BaseDocumentType = string.IsNullOrWhiteSpace(entity.BaseDocumentType) ? DefaultBaseDocumentType : entity.BaseDocumentType;
    }

    private static void Validate(InternalMaintenanceDto dto)
    {
        var errors = new List<string>();

        // A null, empty or whitespace-only ID fails here. The length checks below use ?. so null
        // optional fields pass them.
        if (string.IsNullOrWhiteSpace(dto.MaintenanceId)) errors.Add("Maintenance ID is required.");
        if (dto.MaintenanceId?.Length > 60) errors.Add("Maintenance ID must not exceed 60 characters.");
        if (dto.Description?.Length > 255) errors.Add("Description must not exceed 255 characters.");
        if (dto.Remarks?.Length > 255) errors.Add("Remarks must not exceed 255 characters.");
        if (dto.Status?.Length > 20) errors.Add("Status must not exceed 20 characters.");
        if (dto.BaseObjectType?.Length > 20) errors.Add("Origin type must not exceed 20 characters.");
        if (dto.BaseObjectId?.Length > 50) errors.Add("Origin object must not exceed 50 characters.");
        if (dto.SerialNumber?.Length > 50) errors.Add("Serial number must not exceed 50 characters.");
        if (dto.CustomerReference?.Length > 255) errors.Add("Customer reference must not exceed 255 characters.");
        if (dto.Classification?.Length > 20) errors.Add("Classification must not exceed 20 characters.");
        if (dto.DrawingNumber?.Length > 50) errors.Add("Drawing number must not exceed 50 characters.");
        if (dto.BlockReason?.Length > 50) errors.Add("Block reason must not exceed 50 characters.");
        if (dto.BlockedBy?.Length > 50) errors.Add("Blocked by must not exceed 50 characters.");

        if (errors.Count > 0)
        {
            // All failures are reported together in one exception, joined by spaces, instead of
            // stopping at the first one.
            throw new ValidationException(string.Join(" ", errors));
        }
    }

    private static void ApplyEditableFields(MaintenanceObjectDB entity, InternalMaintenanceDto dto)
    {
        entity.Description = dto.Description;
        entity.Remarks = dto.Remarks;
        entity.Status = dto.Status;
        entity.BaseObjectType = dto.BaseObjectType;
        entity.BaseObjectId = dto.BaseObjectId;
        entity.BaseDocEntry = dto.BaseDocEntry;
        entity.BaseLineNum = dto.BaseLineNum;
        entity.BaseLineNum2 = dto.BaseLineNum2;
        entity.BaseDocumentType = dto.BaseDocumentType;
        entity.EquipmentId = dto.EquipmentId;
        entity.ItemCode = dto.ItemCode;
        entity.ItemName = dto.ItemName;
        entity.SerialNumber = dto.SerialNumber;
        entity.CustomerReference = dto.CustomerReference;
        entity.Classification = dto.Classification;
        entity.DrawingNumber = dto.DrawingNumber;
        entity.CardCode = dto.CardCode;
        entity.ContactPerson = dto.ContactPerson;
        entity.SupplierCardCode = dto.SupplierCardCode;
        entity.SupplierInformation = dto.SupplierInformation;
        entity.LocationAddress = dto.LocationAddress;
        entity.LocationContactPerson = dto.LocationContactPerson;
        entity.LocationPhone = dto.LocationPhone;
        entity.ColorId = dto.ColorId;
        entity.BitmapName = dto.BitmapName;
        // The bool flag is stored as 1 or 0, so Block is never null after this copy.
        entity.Block = dto.Block ? 1 : 0;
        entity.BlockReason = dto.BlockReason;
        entity.BlockedBy = dto.BlockedBy;
        entity.BlockDate = dto.BlockDate;
        entity.Counter = dto.Counter;
        entity.CounterDate = dto.CounterDate;
        entity.UDF1 = dto.UDF1;
        entity.UDF2 = dto.UDF2;
        entity.UDF3 = dto.UDF3;
        entity.UDF4 = dto.UDF4;
        entity.UDF5 = dto.UDF5;
        entity.UDF6 = dto.UDF6;
        entity.UDF7 = dto.UDF7;
        entity.UDF8 = dto.UDF8;
        entity.UDF9 = dto.UDF9;
        entity.UDF10 = dto.UDF10;
        entity.UDF11 = dto.UDF11;
        entity.UDF12 = dto.UDF12;
        entity.UDF13 = dto.UDF13;
        entity.UDF14 = dto.UDF14;
        entity.UDF15 = dto.UDF15;
    }

    /// <summary>
    /// Null renders as "-" and DateTime values render as yyyy-MM-dd, so time of day never appears
    /// in counter remarks.
    /// </summary>
    internal static string Display(object? value) => value switch
    {
        null => "-",
        DateTime date => date.ToString("yyyy-MM-dd"),
        _ => value.ToString() ?? "-"
    };
}
