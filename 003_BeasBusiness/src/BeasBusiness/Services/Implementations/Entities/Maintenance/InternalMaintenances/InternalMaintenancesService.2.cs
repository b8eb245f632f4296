/*
 * Handles create, read, update and delete for maintenance objects whose Type is "intern", working
 * directly on a BeasDbContext. Create and update both run Validate first and copy the DTO onto the
 * entity through ApplyEditableFields. Create then takes the next maintenance number and fills
 * blank defaults, while update adds a history row when the counter or its date changes. Delete
 * refuses an object that still has maintenance orders; otherwise it removes its components, plans
 * and history together with it in one SaveChangesAsync. Each returned DTO comes from compiling and
 * invoking the mapper's expression.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.Maintenance.MaintenanceComponent;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Mappings.Entities.Maintenance;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.InternalMaintenances;

public class InternalMaintenancesService : IInternalMaintenancesRepository
{
    /// <summary>
    /// Reads, updates and deletes filter on this value and create stamps it. The ID check and the
    /// number sequence, however, look at maintenance objects of every type.
    /// </summary>
    private const string TypeValue = "intern";
    private const string DefaultBaseObjectType = "tool";
    private const string DefaultBaseDocumentType = "wo";
    private const string DefaultBitmapName = @"bmp\goods.png";

    private readonly BeasDbContext beasContext;

    public InternalMaintenancesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<InternalMaintenanceDto?> GetByKeyAsync(int maintenanceNumber)
    {
        var entity = await beasContext.MaintenanceObjects
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        // The mapper is an expression, so it is compiled on each call before being applied to the
        // single loaded entity.
        return entity == null ? null : InternalMaintenanceMapper.FromDbToDto.Compile().Invoke(entity);
    }

    public async Task<InternalMaintenanceDto> CreateAsync(InternalMaintenanceDto dto, string currentUser)
    {
        Validate(dto);
        // The check trims the ID and runs across all maintenance objects, so an ID used by another
        // type also blocks creation.
        await EnsureMaintenanceIdIsFreeAsync(dto.MaintenanceId);

        // The casts to int? make an empty table yield null, which becomes 0, so the first number
        // is 1. If the highest existing number is 41, the new one is 42.
        var nextMaintenanceNumber = await beasContext.MaintenanceObjects
            .MaxAsync(x => (int?)x.MaintenanceNumber) ?? 0;
        nextMaintenanceNumber++;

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

        ApplyEditableFields(entity, dto);
        // This runs after ApplyEditableFields, so defaults only replace values the DTO left null
        // or blank. For example, an empty BaseObjectType becomes "tool".
        ApplyCreateDefaults(entity);

        beasContext.MaintenanceObjects.Add(entity);
        await beasContext.SaveChangesAsync();

        // The DTO is built from the saved entity, so it includes the assigned number and any
        // defaults.
        return InternalMaintenanceMapper.FromDbToDto.Compile().Invoke(entity);
    }

    public async Task<InternalMaintenanceDto> UpdateAsync(int maintenanceNumber, InternalMaintenanceDto dto, string currentUser)
    {
        Validate(dto);

        // The query is tracked, unlike the one in GetByKeyAsync, so the field changes below are
        // written by SaveChangesAsync.
        var entity = await beasContext.MaintenanceObjects
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        if (entity == null)
        {
            throw new KeyNotFoundException($"Internal maintenance '{maintenanceNumber}' not found.");
        }

        // The old values are captured before ApplyEditableFields overwrites them; without this,
        // the change check could not work.
        var previousCounter = entity.Counter;
        var previousCounterDate = entity.CounterDate;

        ApplyEditableFields(entity, dto);
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        // A change in either value adds one history row, and it is saved in the same
        // SaveChangesAsync as the entity. A null staying null counts as no change.
        if (entity.Counter != previousCounter || entity.CounterDate != previousCounterDate)
        {
            await AddCounterHistoryAsync(entity, previousCounter, previousCounterDate, currentUser);
        }

        await beasContext.SaveChangesAsync();

        return InternalMaintenanceMapper.FromDbToDto.Compile().Invoke(entity);
    }

    public async Task DeleteAsync(int maintenanceNumber)
    {
        var entity = await beasContext.MaintenanceObjects
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);

        if (entity == null)
        {
            throw new KeyNotFoundException($"Internal maintenance '{maintenanceNumber}' not found.");
        }

        // Orders are matched by maintenance number only.
        var hasWorkOrders = await beasContext.MaintenanceOrders
            .AnyAsync(x => x.MaintenanceNumber == maintenanceNumber);

        if (hasWorkOrders)
        {
            throw new InvalidOperationException($"Internal maintenance '{maintenanceNumber}' has maintenance orders and cannot be deleted.");
        }

        // Dependent rows are only marked for removal here; all of them and the object are deleted
        // together by the single save below.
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

    /// <summary>
    /// Numbers the history per maintenance object as the current maximum plus one, starting at 1.
    /// It only adds the row with HistoryType -1, and the caller's save writes it.
    /// </summary>
    private async Task AddCounterHistoryAsync(
        MaintenanceObjectDB entity,
        int? previousCounter,
        DateTime? previousCounterDate,
        string currentUser)
    {
        var nextHistoryCounter = await beasContext.MaintenanceHistories
            .Where(x => x.MaintenanceNumber == entity.MaintenanceNumber)
            .MaxAsync(x => (int?)x.HistoryCounter) ?? 0;
        nextHistoryCounter++;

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

    /// <summary>
    /// For example, fromCounter 100, toCounter 150 and both dates null give "Counter 100 -&gt; 150,
    /// date - -&gt; -". Longer text is cut to its first 200 characters.
    /// </summary>
    private static string BuildCounterRemark(
        int? fromCounter,
        DateTime? fromDate,
        int? toCounter,
        DateTime? toDate)
    {
        var counter = $"Counter {Na(fromCounter)} -> {Na(toCounter)}";
        var counterDate = $"date {Na(fromDate)} -> {Na(toDate)}";
        var remark = $"{counter}, {counterDate}";
        return remark.Length > 200 ? remark[..200] : remark;
    }

    private static void ApplyCreateDefaults(MaintenanceObjectDB entity)
    {
        entity.ColorId ??= 0;
        entity.Block ??= 0;
        entity.BitmapName = string.IsNullOrWhiteSpace(entity.BitmapName) ? DefaultBitmapName : entity.BitmapName;
        entity.BaseObjectType = string.IsNullOrWhiteSpace(entity.BaseObjectType) ? DefaultBaseObjectType : entity.BaseObjectType;
        entity.BaseDocumentType = string.IsNullOrWhiteSpace(entity.BaseDocumentType) ? DefaultBaseDocumentType : entity.BaseDocumentType;
    }

    /// <summary>
    /// Collects every failure before throwing, so the single ValidationException lists all problems
    /// separated by spaces. Null optional fields pass, because a null length compared with a number
    /// is false. A whitespace-only ID fails the required check. Lengths are measured before
    /// trimming.
    /// </summary>
    private static void Validate(InternalMaintenanceDto dto)
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(dto.MaintenanceId))
        {
            errors.Add("Maintenance ID is required.");
        }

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
            throw new ValidationException(string.Join(" ", errors));
        }
    }

    /// <summary>
    /// Every editable field is overwritten, including with null. An update whose DTO omits a value
    /// therefore clears it rather than keeping the stored one. The bool Block is stored as 1 or 0.
    /// </summary>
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
    /// Formats values for the counter remark: null becomes "-", a DateTime is shortened to
    /// year-month-day, and anything else uses ToString, falling back to "-". A nullable DateTime
    /// arrives boxed as either a DateTime or null.
    /// </summary>
    internal static string Na(object? value) => value switch
    {
        null => "-",
        DateTime dateTime => dateTime.ToString("yyyy-MM-dd"),
        _ => value.ToString() ?? "-",
    };
}
