/*
 * Stores external maintenances as rows of the shared maintenance object table whose Type is
 * "extern", and offers read, create, update, delete and change-log access to them. Create and
 * update first run Validate and copy the DTO onto the entity through ApplyEditableFields. They
 * then save through SaveWithChangeLogAsync, which writes the entity and the change-log entries
 * while a transaction on this context is open. Update also queues a history row whenever the
 * counter or its date changes. Delete refuses when maintenance orders reference the number, and
 * otherwise removes components, plans and histories together with the object.
 */
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Maintenance;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Maintenance.MaintenanceComponent;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Maintenance;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.ExternalMaintenances;

/// <summary>
/// EF Core implementation of external maintenances backed by the generic maintenance object table.
/// </summary>
public class ExternalMaintenancesService : IExternalMaintenancesRepository
{
    /// <summary>
    /// Returns an untracked, not yet executed query filtered to the extern type and projected with
    /// the mapper expression, so callers can add filtering, sorting or paging that the provider
    /// translates.
    /// </summary>
    public IQueryable<ExternalMaintenanceDto> Get() => beasContext.MaintenanceObjects.AsNoTracking().Where(x => x.Type == TypeValue).Select(ExternalMaintenanceMapper.FromDbToDto);
    /// <summary>
    /// Type value that marks external maintenances in the shared table; Get, GetByKeyAsync,
    /// UpdateAsync and DeleteAsync filter on it, so a number that belongs to another type is
    /// treated as not found.
    /// </summary>
    private const string TypeValue = "extern";
    /// <summary>
    /// Change-log type under which GetChangeLogAsync checks for and reads entries.
    /// </summary>
    private const string ChangeLogType = "mtc";
    /// <summary>
    /// Default values below are applied only on create, by ApplyCreateDefaults, when the DTO leaves
    /// the field blank.
    /// </summary>
    private const string DefaultBaseObjectType = "tool";
    private const string DefaultBaseDocumentType = "wo";
    private const string DefaultBitmapName = @"bmp\goods.png";
    /// <summary>
    /// Origin stamped on every change-log entry built in this class.
    /// </summary>
    private const string ChangeLogOrigin = "ExternalMaintenances";

    private readonly BeasDbContext beasContext;
    private readonly IChangeLogRepository changeLog;

    public ExternalMaintenancesService(BeasDbContext beasContext, IChangeLogRepository changeLog)
    {
        this.beasContext = beasContext;
        this.changeLog = changeLog;
    }

    /// <inheritdoc />
    public async Task<ExternalMaintenanceDto?> GetByKeyAsync(int maintenanceNumber)
    {
        MaintenanceObjectDB? entity = await beasContext.MaintenanceObjects.AsNoTracking()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);
        // The mapper is an expression meant for query projection; here it is compiled through the
        // cache and applied in memory to the single loaded entity.
        return entity == null ? null : ExpressionCompileCache.CompileCached(ExternalMaintenanceMapper.FromDbToDto)(entity);
    }

    /// <inheritdoc />
    public async Task<ExternalMaintenanceDto> CreateAsync(ExternalMaintenanceDto dto, string currentUser)
    {
        Validate(dto);
        // Runs after Validate, so a missing ID is reported as a validation error before the
        // uniqueness query runs.
        await EnsureMaintenanceIdIsFreeAsync(dto.MaintenanceId);

        // The next number is the maximum over all rows of the table, of every type, plus one; an
        // empty table yields null, then 0, so the first number is 1. With a maximum of 41 the new
        // row gets 42.
        int nextNumber = (await beasContext.MaintenanceObjects.MaxAsync(x => (int?)x.MaintenanceNumber)) ?? 0;
        nextNumber++;
        DateTime now = DateTime.Now;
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
        // Order matters: the DTO values are copied first and the defaults then fill only what is
        // still blank; reversed, the copy would overwrite the defaults with the DTO's nulls.
        ApplyEditableFields(entity, dto);
        ApplyCreateDefaults(entity);

        beasContext.MaintenanceObjects.Add(entity);
        // The number is assigned explicitly above, so it is already known when the Created entry
        // is built before the save.
        await SaveWithChangeLogAsync([MaintenanceChangeLog.Created(entity.MaintenanceNumber, null, currentUser, ChangeLogOrigin)]);
        return ExpressionCompileCache.CompileCached(ExternalMaintenanceMapper.FromDbToDto)(entity);
    }

    /// <inheritdoc />
    public async Task<ExternalMaintenanceDto> UpdateAsync(int maintenanceNumber, ExternalMaintenanceDto dto, string currentUser)
    {
        Validate(dto);
        // Loaded with tracking so the edits below are detected by the change tracker and by
        // MaintenanceChangeLog.Changed.
        MaintenanceObjectDB? entity = await beasContext.MaintenanceObjects
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);
        if (entity is null)
        {
            throw new EntityNotFoundException("EXTERNAL_MAINTENANCE", maintenanceNumber);
        }

        // Captured before ApplyEditableFields overwrites them, because they are needed both to
        // detect a counter change and to describe it in the history remark.
        int? previousCounter = entity.Counter;
        DateTime? previousCounterDate = entity.CounterDate;
        ApplyEditableFields(entity, dto);
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;
        // Built before SaveChanges, while the entry still holds the original values needed to
        // compute what changed.
        var changes = MaintenanceChangeLog.Changed(beasContext.Entry(entity), entity.MaintenanceNumber, null, currentUser, ChangeLogOrigin);
        // For example, a counter going from 100 to 120 with an unchanged date triggers a history
        // row; equal values on both fields do not.
        if (entity.Counter != previousCounter || entity.CounterDate != previousCounterDate)
        {
            // The history row is only added to the context here; it is persisted by the same
            // SaveChanges in SaveWithChangeLogAsync.
            await AddCounterHistoryAsync(entity, previousCounter, previousCounterDate, currentUser);
        }

        await SaveWithChangeLogAsync(changes);
        return ExpressionCompileCache.CompileCached(ExternalMaintenanceMapper.FromDbToDto)(entity);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(int maintenanceNumber)
    {
        MaintenanceObjectDB? entity = await beasContext.MaintenanceObjects
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.Type == TypeValue);
        if (entity is null)
        {
            throw new EntityNotFoundException("EXTERNAL_MAINTENANCE", maintenanceNumber);
        }
        // Referencing orders block the delete before any dependent rows are loaded or removed.
        if (await beasContext.MaintenanceOrders.AnyAsync(x => x.MaintenanceNumber == maintenanceNumber))
        {
            throw new EntityInUseException("EXTERNAL_MAINTENANCE", new object[] { maintenanceNumber }, new[] { "MAINTENANCE_ORDER" });
        }
        // Components, plans and histories are removed in the same SaveChanges as the object.
        // Delete writes no change-log entry.
        List<MaintenanceComponentDB> components = await beasContext.MaintenanceComponents.Where(x => x.MaintenanceNumber == maintenanceNumber).ToListAsync();
        beasContext.MaintenanceComponents.RemoveRange(components);
        List<MaintenancePlanDB> plans = await beasContext.MaintenancePlans.Where(x => x.MaintenanceNumber == maintenanceNumber).ToListAsync();
        beasContext.MaintenancePlans.RemoveRange(plans);
        List<MaintenanceHistoryDB> histories = await beasContext.MaintenanceHistories.Where(x => x.MaintenanceNumber == maintenanceNumber).ToListAsync();
        beasContext.MaintenanceHistories.RemoveRange(histories);
        beasContext.MaintenanceObjects.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task<List<ChangeLogEntryDto>> GetChangeLogAsync(int maintenanceNumber)
    {
        string key = maintenanceNumber.ToString();
        // When no entries exist for this key, a single Reconstructed entry is written first and
        // the list is read afterwards.
        if (!await changeLog.ExistsForMaintenanceNumberAsync(ChangeLogType, key))
        {
            await changeLog.WriteChangesAsync([MaintenanceChangeLog.Reconstructed(maintenanceNumber, ChangeLogOrigin)]);
        }
        return await changeLog.GetByTypeAndKeyAsync(ChangeLogType, key);
    }

    /// <summary>
    /// Providers that are not relational get no transaction, and both steps run without one. If
    /// SaveChanges or the log write throws, CommitAsync is skipped and disposing the uncommitted
    /// transaction rolls it back.
    /// </summary>
    private async Task SaveWithChangeLogAsync(IReadOnlyCollection<ChangeLogChangeEntry> changes)
    {
        IDbContextTransaction? tx = beasContext.Database.IsRelational() ? await beasContext.Database.BeginTransactionAsync() : null;
        try
        {
            await beasContext.SaveChangesAsync();
            await changeLog.WriteChangesAsync(changes);
            if (tx is not null)
            {
                await tx.CommitAsync();
            }
        }
        finally
        {
            if (tx is not null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// The check spans rows of every type, not just extern ones, and compares the trimmed ID as it
    /// is stored on create.
    /// </summary>
    private async Task EnsureMaintenanceIdIsFreeAsync(string maintenanceId)
    {
        string candidate = maintenanceId.Trim();
        if (await beasContext.MaintenanceObjects.AnyAsync(x => x.MaintenanceId == candidate))
        {
            throw new ValidationException($"Maintenance ID '{candidate}' is already in use.");
        }
    }

    /// <summary>
    /// History counters run per maintenance number: the highest existing counter plus one, or 1
    /// when none exist; with counters 1, 2 and 3 the new row gets 4. Only saved rows are seen by
    /// the query.
    /// </summary>
    private async Task AddCounterHistoryAsync(MaintenanceObjectDB entity, int? previousCounter, DateTime? previousCounterDate, string currentUser)
    {
        int nextHistoryCounter = (await beasContext.MaintenanceHistories.Where(x => x.MaintenanceNumber == entity.MaintenanceNumber)
            .MaxAsync(x => (int?)x.HistoryCounter)) ?? 0;
        nextHistoryCounter++;
        DateTime now = DateTime.Now;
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
    /// A counter going from null to 5 with both dates null gives "Counter - -&gt; 5, date - -&gt;
    /// -". Longer text is cut to its first 200 characters.
    /// </summary>
    private static string BuildCounterRemark(int? fromCounter, DateTime? fromDate, int? toCounter, DateTime? toDate)
    {
        string counter = $"Counter {FormatValue(fromCounter)} -> {FormatValue(toCounter)}";
        string date = $"date {FormatValue(fromDate)} -> {FormatValue(toDate)}";
        string remark = $"{counter}, {date}";
        return remark.Length > 200 ? remark[..200] : remark;
    }

    /// <summary>
    /// The nullable numbers are set only when null, while the strings are replaced when null, empty
    /// or whitespace.
    /// </summary>
    private static void ApplyCreateDefaults(MaintenanceObjectDB entity)
    {
        entity.ColorId ??= 0;
        entity.Block ??= 0;
        entity.BitmapName = string.IsNullOrWhiteSpace(entity.BitmapName) ? DefaultBitmapName : entity.BitmapName;
        entity.BaseObjectType = string.IsNullOrWhiteSpace(entity.BaseObjectType) ? DefaultBaseObjectType : entity.BaseObjectType;
        entity.BaseDocumentType = string.IsNullOrWhiteSpace(entity.BaseDocumentType) ? DefaultBaseDocumentType : entity.BaseDocumentType;
    }

    /// <summary>
    /// All failures are collected and thrown as one ValidationException joined by spaces, so the
    /// caller sees every problem at once. Null fields skip the length checks, since null?.Length
    /// compared with a number is false.
    /// </summary>
    private static void Validate(ExternalMaintenanceDto dto)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(dto.MaintenanceId))
        {
            errors.Add("Maintenance ID is required.");
        }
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
    /// Every listed field is overwritten, nulls included, so an update is a full replacement and an
    /// omitted field clears the stored value. MaintenanceId, Type, the number and the created
    /// fields are not touched, so the ID cannot change through an update.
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
        // The DTO's boolean is stored as 1 for blocked and 0 otherwise.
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
    /// Dates render as yyyy-MM-dd, null as "-", and anything else through ToString, falling back to
    /// "-" when that returns null; 120 renders as "120".
    /// </summary>
    internal static string FormatValue(object? value)
    {
        return value switch
        {
            DateTime date => date.ToString("yyyy-MM-dd"),
            null => "-",
            _ => value.ToString() ?? "-"
        };
    }
}
