/*
 * Creates, reads, updates and deletes external maintenance objects, which are rows in the shared
 * maintenance object table whose Type is "extern". Writes pass through Validate first, then
 * ApplyEditableFields copies the DTO onto the entity, and one SaveChangesAsync per call commits
 * all staged changes together. On create, ApplyCreateDefaults fills in values the DTO left blank.
 * On update, a changed counter or counter date adds a history row in the same save. On delete,
 * dependent components, plans and history are removed, but only when no maintenance orders exist.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Maintenance;
using BeasBusiness.Models.Maintenance.MaintenanceComponent;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.ExternalMaintenances;

public class ExternalMaintenancesService : IExternalMaintenancesRepository
{
    /// <summary>
    /// Every lookup in this class filters on this Type value, so rows of other maintenance object
    /// types are never read, changed or deleted here, even when their number matches.
    /// </summary>
    private const string TypeValue = "extern";
    private const string DefaultBaseObjectType = "tool";
    private const string DefaultBaseDocumentType = "wo";
    private const string DefaultBitmapName = "bmp\\goods.png";

    private readonly BeasDbContext beasContext;

    public ExternalMaintenancesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<ExternalMaintenanceDto?> GetByKeyAsync(int maintenanceNumber)
    {
        // Read-only lookup without change tracking; a missing number or a row of another type both
        // give null.
        var entity = await beasContext.MaintenanceObjects
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        // The mapper holds an expression, so it is compiled here and then applied to the single
        // loaded entity.
        return entity == null ? null : ExternalMaintenanceMapper.FromDbToDto.Compile()(entity);
    }

    public async Task<ExternalMaintenanceDto> CreateAsync(ExternalMaintenanceDto dto, string currentUser)
    {
        // Validation runs before any database access, so invalid input throws a
        // ValidationException without querying or writing.
        Validate(dto);
        // The uniqueness check trims the ID and searches all maintenance objects regardless of
        // Type, so an ID taken by a non-external object is also rejected.
        await EnsureMaintenanceIdIsFreeAsync(dto.MaintenanceId);

        // The new number is the highest existing number across all object types plus one; on an
        // empty table the max is null, so the first object gets 1.
        var nextMaintenanceNumber = (await beasContext.MaintenanceObjects.MaxAsync(x => (int?)x.MaintenanceNumber) ?? 0) + 1;
        var now = DateTime.Now;

        var entity = new MaintenanceObjectDB
        {
            MaintenanceNumber = nextMaintenanceNumber,
            Type = TypeValue,
            MaintenanceId = dto.MaintenanceId.Trim(),
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        // Editable fields are copied first so that ApplyCreateDefaults can then replace only the
        // values the DTO left null or blank.
        ApplyEditableFields(entity, dto);
        ApplyCreateDefaults(entity);

        beasContext.MaintenanceObjects.Add(entity);
        await beasContext.SaveChangesAsync();

        // Maps the tracked entity after saving, so the result reflects the stored values,
        // including the applied defaults.
        return ExternalMaintenanceMapper.FromDbToDto.Compile()(entity);
    }

    public async Task<ExternalMaintenanceDto> UpdateAsync(int maintenanceNumber, ExternalMaintenanceDto dto, string currentUser)
    {
        // Validate still requires a MaintenanceId here, but ApplyEditableFields never copies it,
        // so the ID given at creation stays unchanged on update.
        Validate(dto);

        // Loaded with tracking, so the field assignments below are detected and written by
        // SaveChangesAsync.
        var entity = await beasContext.MaintenanceObjects
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        if (entity == null)
        {
            throw new KeyNotFoundException($"External maintenance '{maintenanceNumber}' not found.");
        }

        // The old counter values are captured before ApplyEditableFields overwrites them, because
        // the history remark needs both the old and the new values.
        var previousCounter = entity.Counter;
        var previousCounterDate = entity.CounterDate;
        ApplyEditableFields(entity, dto);
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        // History is written only when the counter or its date actually changes; for example, 10
        // to 10 with the same date adds nothing, while 10 to 12 adds one row.
        if (entity.Counter != previousCounter || entity.CounterDate != previousCounterDate)
        {
            await AddCounterHistoryAsync(entity, previousCounter, previousCounterDate, currentUser);
        }

        // A single save commits both the updated object and any history row staged by
        // AddCounterHistoryAsync.
        await beasContext.SaveChangesAsync();

        return ExternalMaintenanceMapper.FromDbToDto.Compile()(entity);
    }

    public async Task DeleteAsync(int maintenanceNumber)
    {
        var entity = await beasContext.MaintenanceObjects
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        if (entity == null)
        {
            throw new KeyNotFoundException($"External maintenance '{maintenanceNumber}' not found.");
        }

        // Deletion is refused when any maintenance order references this number, and in that case
        // nothing is removed.
        if (await beasContext.MaintenanceOrders.AnyAsync(x => x.MaintenanceNumber == maintenanceNumber))
        {
            throw new InvalidOperationException($"External maintenance '{maintenanceNumber}' has maintenance orders and cannot be deleted.");
        }

        // Components, plans and history rows for the number are loaded and marked for removal,
        // then deleted together with the object in the single save at the end.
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

    /// <summary>
    /// Throws a ValidationException, the same exception type Validate uses, so callers can handle
    /// both kinds of input error alike.
    /// </summary>
    private async Task EnsureMaintenanceIdIsFreeAsync(string maintenanceId)
    {
        var candidate = maintenanceId.Trim();
        var exists = await beasContext.MaintenanceObjects
            .AnyAsync(x => x.MaintenanceId == candidate);

        if (exists)
        {
            throw new ValidationException($"Maintenance ID '{candidate}' is already in use.");
        }
    }

    private async Task AddCounterHistoryAsync(
        MaintenanceObjectDB entity,
        int? previousCounter,
        DateTime? previousCounterDate,
        string currentUser)
    {
        // History counters run per maintenance number: the next one is that object's highest
        // counter plus one, or 1 when it has no history yet.
        var nextHistoryCounter = (await beasContext.MaintenanceHistories
            .Where(x => x.MaintenanceNumber == entity.MaintenanceNumber)
            .MaxAsync(x => (int?)x.HistoryCounter) ?? 0) + 1;

        var now = DateTime.Now;

        // The row is only added to the context here; it is persisted by the caller's
        // SaveChangesAsync.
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
        // With no dates and the counter moving from 10 to 12, the remark reads "Counter 10 -> 12,
        // date - -> -".
        var counterText = $"Counter {FormatValue(fromCounter)} -> {FormatValue(toCounter)}";
        var dateText = $"date {FormatValue(fromDate)} -> {FormatValue(toDate)}";
        var remark = $"{counterText}, {dateText}";

        // Remarks longer than 200 characters are cut to their first 200; shorter ones are returned
        // unchanged.
        return remark.Length <= 200 ? remark : remark[..200];
    }

    /// <summary>
    /// Applies only on create, so on update a blank bitmap name or base types are stored as given.
    /// </summary>
    private static void ApplyCreateDefaults(MaintenanceObjectDB entity)
    {
        // ColorId becomes 0 only when the DTO gave null; an explicit value is kept.
        entity.ColorId ??= 0;
        entity.Block ??= 0;
        entity.BitmapName = string.IsNullOrWhiteSpace(entity.BitmapName)
            ? DefaultBitmapName
            : entity.BitmapName;
        entity.BaseObjectType = string.IsNullOrWhiteSpace(entity.BaseObjectType)
            ? DefaultBaseObjectType
            : entity.BaseObjectType;
        entity.BaseDocumentType = string.IsNullOrWhiteSpace(entity.BaseDocumentType)
            ? DefaultBaseDocumentType
            : entity.BaseDocumentType;
    }

    /// <summary>
    /// Collects every failing rule instead of stopping at the first one, then throws a single
    /// ValidationException with all messages joined by spaces.
    /// </summary>
    private static void Validate(ExternalMaintenanceDto dto)
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(dto.MaintenanceId))
        {
            errors.Add("Maintenance ID is required.");
        }

        // A null ID gives a null length, which fails the comparison, so null input produces only
        // the "required" message. Length is measured before trimming, so surrounding spaces count
        // toward the 60 characters.
        if (dto.MaintenanceId?.Length > 60)
        {
            errors.Add("Maintenance ID must not exceed 60 characters.");
        }

        if (dto.Description?.Length > 255)
        {
            errors.Add("Description must not exceed 255 characters.");
        }

        if (dto.Remarks?.Length > 255)
        {
            errors.Add("Remarks must not exceed 255 characters.");
        }

        if (dto.Status?.Length > 20)
        {
            errors.Add("Status must not exceed 20 characters.");
        }

        if (dto.BaseObjectType?.Length > 20)
        {
            errors.Add("Origin type must not exceed 20 characters.");
        }

        if (dto.BaseObjectId?.Length > 50)
        {
            errors.Add("Origin object must not exceed 50 characters.");
        }

        if (dto.SerialNumber?.Length > 50)
        {
            errors.Add("Serial number must not exceed 50 characters.");
        }

        if (dto.CustomerReference?.Length > 255)
        {
            errors.Add("Customer reference must not exceed 255 characters.");
        }

        if (dto.Classification?.Length > 20)
        {
            errors.Add("Classification must not exceed 20 characters.");
        }

        if (dto.DrawingNumber?.Length > 50)
        {
            errors.Add("Drawing number must not exceed 50 characters.");
        }

        if (dto.BlockReason?.Length > 50)
        {
            errors.Add("Block reason must not exceed 50 characters.");
        }

        if (dto.BlockedBy?.Length > 50)
        {
            errors.Add("Blocked by must not exceed 50 characters.");
        }

        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }

    /// <summary>
    /// Shared by create and update; every listed field is overwritten, so a null in the DTO clears
    /// the stored value on update.
    /// </summary>
    private static void ApplyEditableFields(MaintenanceObjectDB entity, ExternalMaintenanceDto dto)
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
        // The DTO holds a boolean, while the entity stores it as 1 or 0.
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
    /// Formats remark values: null becomes "-", a DateTime becomes "yyyy-MM-dd" with the time
    /// dropped, and any other value uses ToString, falling back to "-" if that returns null.
    /// </summary>
    internal static string FormatValue(object? value) => value switch
    {
        null => "-",
        DateTime d => d.ToString("yyyy-MM-dd"),
        _ => value.ToString() ?? "-"
    };
}
