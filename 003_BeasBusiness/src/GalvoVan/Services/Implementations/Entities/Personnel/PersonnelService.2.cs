/*
 * Reads, creates, updates and deletes personnel rows through the EF Core context, always matching
 * the key on trimmed values so padded stored ids still match. Create and update follow the same
 * path: fix the key, settle the display name, map the DTO to a domain object and validate it,
 * check that user assignment, card number and WEB login are not already used by another employee,
 * then map to the database shape and save. Create also fills missing defaults and rejects an
 * existing key. Update copies the mapped fields one by one onto the tracked row. Delete refuses
 * while any dependent time, attendance or absence row still names the person.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

//  Maintains the PERSONNEL field set.  On create the defaults for "add new" are pre-filled
//  (Aktiv = 1, Vacation = 0, Maart = 1, costing defaults, grouping/selection and time-type
//  flags all = 1) so that a minimal client payload still yields a complete record.
public class PersonnelService(BeasDbContext beasContext) : IPersonnelRepository
{
    public async Task<PersonnelDto> GetByKeyAsync(string persId)
    {
        // A null persId throws here. The stored key is trimmed inside the query, so a stored "P1
        // " matches a request for "P1".
        var key = persId.Trim();
        var row = await beasContext.Personnel.AsNoTracking().FirstOrDefaultAsync(x => x.PersId.Trim() == key);
        // Returns null rather than throwing when no row matches.
        return row == null ? null : PersonnelMapper.CompiledFromDbToDto(row);
    }

    public async Task<PersonnelDto> CreateAsync(PersonnelDto dto, string currentUser)
    {
        // A null id becomes an empty string, so later steps always work with a non-null, trimmed
        // key.
        dto.PersId = (dto.PersId ?? string.Empty).Trim();
        // Defaults replace only nulls, so values the client sent, including 0, are kept.
        ApplyNewDefaults(dto);

        //  Without an explicit display string one is composed from the name parts.
        if (string.IsNullOrWhiteSpace(dto.DisplayName))
            dto.DisplayName = ComposeDisplayName(dto);

        // The domain copy is validated before any database query is made.
        var domain = PersonnelMapper.FromDtoToDomain(dto);
        domain.Validate();

        // The key check compares trimmed stored ids against the already trimmed new id.
        if (await beasContext.Personnel.AnyAsync(x => x.PersId.Trim() == domain.PersId))
            throw new InvalidOperationException($"Personnel '{domain.PersId}' already exists.");

        // The new id is passed as the record's own key; since no row has it yet, every other row
        // is checked.
        await EnsureUniqueAsync(dto, domain.PersId);

        // One captured time is used for both the created and modified stamps, so they are equal on
        // a new row.
        var utcTime = DateTime.Now;
        var db = PersonnelMapper.FromDomainToDb(domain);
        //  KARTENNR is kept in step with CARDNUMBER.
        db.Kartennr = ParseCardNumber(domain.CardNumber);
        db.CreatedTimestamp = utcTime;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = utcTime;
        db.ModifiedUser = currentUser;

        beasContext.Personnel.Add(db);
        await beasContext.SaveChangesAsync();

        // The result is built from the saved entity, so it includes the derived card value and
        // audit fields set here.
        return PersonnelMapper.CompiledFromDbToDto(db);
    }

    public async Task<PersonnelDto> UpdateAsync(string persId, PersonnelDto dto, string currentUser)
    {
        var key = persId.Trim();
        // Loaded with tracking, so the field assignments below are written by SaveChangesAsync.
        var db = await beasContext.Personnel.FirstOrDefaultAsync(x => x.PersId.Trim() == key);
        if (db == null)
            throw new KeyNotFoundException($"Personnel '{key}' not found.");

        // The key from the path overrides any id in the body.
        dto.PersId = key;

        //  Recompose the display string when it is empty, or when a name part changed while
        //  the display string was left as stored.
        var nameChanged = !NameEquals(db.Name1, dto.Name1)
                          || !NameEquals(db.Name2, dto.Name2)
                          || !NameEquals(db.Name3, dto.Name3);
        // Example: stored Name1 "Anna" with display "Anna Berg"; the client sends Name1 "Ana" and
        // leaves the display as "Anna Berg", so it becomes "Ana Berg". A display that differs from
        // the stored one is kept.
        if (string.IsNullOrWhiteSpace(dto.DisplayName)
            || (nameChanged && NameEquals(db.DisplayName, dto.DisplayName)))
            dto.DisplayName = ComposeDisplayName(dto);

        var domain = PersonnelMapper.FromDtoToDomain(dto);
        domain.Validate();

        // The record's own key is excluded so that it does not conflict with itself.
        await EnsureUniqueAsync(dto, key);

        // The mapped copy is detached. Only the fields listed below are copied, so PersId and the
        // created stamps keep their stored values.
        var source = PersonnelMapper.FromDomainToDb(domain);
        db.Name1 = source.Name1;
        db.Name2 = source.Name2;
        db.Name3 = source.Name3;
        db.DisplayName = source.DisplayName;
        db.SprId = source.SprId;
        db.Aktiv = source.Aktiv;
        db.InternalK = source.InternalK;
        db.PersgrpId = source.PersgrpId;
        db.KststId = source.KststId;
        db.AngestelltenStatus = source.AngestelltenStatus;
        db.Standort = source.Standort;
        db.BirthDate = source.BirthDate;
        db.EntryDate = source.EntryDate;
        db.ExitDate = source.ExitDate;
        db.Vacation = source.Vacation;
        db.Shift1Id = source.Shift1Id;
        db.StdRglId = source.StdRglId;
        db.Maart = source.Maart;
        db.ReportName = source.ReportName;
        db.WageType = source.WageType;
        db.CardNumber = source.CardNumber;
        // Derived as in CreateAsync, so a card number that is not an integer stores 0.
        db.Kartennr = ParseCardNumber(domain.CardNumber);
        db.MenuGroup = source.MenuGroup;
        db.MenuGroupWeb = source.MenuGroupWeb;
        db.Kostenfaktor = source.Kostenfaktor;
        db.KostensatzVerwenden = source.KostensatzVerwenden;
        db.Kostensatz = source.Kostensatz;
        db.AsResource = source.AsResource;
        db.AplatzId = source.AplatzId;
        db.AplatzId2 = source.AplatzId2;
        db.AplatzId3 = source.AplatzId3;
        db.AplatzId4 = source.AplatzId4;
        db.AplatzId5 = source.AplatzId5;
        db.AplatzId6 = source.AplatzId6;
        db.MachineGrouping = source.MachineGrouping;
        db.WorkOrderGrouping = source.WorkOrderGrouping;
        db.AllPoolsLoggable = source.AllPoolsLoggable;
        db.ResourceSelectable = source.ResourceSelectable;
        db.CostCenterSelectable = source.CostCenterSelectable;
        db.CostElementSelectable = source.CostElementSelectable;
        db.QcMeasurementRelease = source.QcMeasurementRelease;
        db.TimeTypeSetup = source.TimeTypeSetup;
        db.TimeTypeProcessing = source.TimeTypeProcessing;
        db.TimeTypeQualityControl = source.TimeTypeQualityControl;
        db.TimeTypeRework = source.TimeTypeRework;
        db.Info = source.Info;
        db.WebUser = source.WebUser;
        db.WebPwd = source.WebPwd;
        db.WebPwdDateTo = source.WebPwdDateTo;
        db.UDF1 = source.UDF1;
        db.UDF2 = source.UDF2;
        db.UDF3 = source.UDF3;
        db.UDF4 = source.UDF4;
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return PersonnelMapper.CompiledFromDbToDto(db);
    }

    public async Task DeleteAsync(string persId)
    {
        var key = persId.Trim();
        var db = await beasContext.Personnel.FirstOrDefaultAsync(x => x.PersId.Trim() == key);
        if (db == null)
            throw new KeyNotFoundException($"Personnel '{key}' not found.");

        //  A person whose time receipts, production times, attendance or absences are on
        //  file cannot be removed; such a record is to be deactivated instead.
        if (await beasContext.ProductionTimes.AnyAsync(x => x.PersId != null && x.PersId.Trim() == key))
            throw new InvalidOperationException($"Personnel '{key}' has production-time entries and cannot be deleted; deactivate it instead.");

        // These checks run in order, and the first table with a match decides the message. The
        // null test keeps Trim from running on rows without a person.
        if (await beasContext.WorkOrderTimeReceipts.AnyAsync(x => x.PersId != null && x.PersId.Trim() == key))
            throw new InvalidOperationException($"Personnel '{key}' has work-order time receipts and cannot be deleted; deactivate it instead.");

        if (await beasContext.AttendanceTimes.AnyAsync(x => x.PersId != null && x.PersId.Trim() == key))
            throw new InvalidOperationException($"Personnel '{key}' has attendance entries and cannot be deleted; deactivate it instead.");

        if (await beasContext.AbsenceTimes.AnyAsync(x => x.PersId != null && x.PersId.Trim() == key))
            throw new InvalidOperationException($"Personnel '{key}' has absence bookings and cannot be deleted; deactivate it instead.");

        beasContext.Personnel.Remove(db);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Example: a payload with only PersId and names gets Aktiv 1, Vacation 0, Kostenfaktor 100 and
    /// every flag listed here set to 1.
    /// </summary>
    private static void ApplyNewDefaults(PersonnelDto dto)
    {
        dto.Aktiv ??= 1;
        dto.Vacation ??= 0m;
        dto.Maart ??= 1;
        dto.Kostenfaktor ??= 100m;
        dto.MachineGrouping ??= 1;
        dto.WorkOrderGrouping ??= 1;
        dto.AllPoolsLoggable ??= 1;
        dto.ResourceSelectable ??= 1;
        dto.CostCenterSelectable ??= 1;
        dto.CostElementSelectable ??= 1;
        dto.TimeTypeSetup ??= 1;
        dto.TimeTypeProcessing ??= 1;
        dto.TimeTypeQualityControl ??= 1;
        dto.TimeTypeRework ??= 1;
    }

    /// <summary>
    /// Joins Name1, Name3 and Name2 in that order, dropping blank parts. For Name1 "Anna", Name2
    /// "Berg" and Name3 " M. " the result is "Anna M. Berg". When all three are blank, it is an
    /// empty string.
    /// </summary>
    private static string ComposeDisplayName(PersonnelDto dto) =>
        string.Join(" ", new[] { dto.Name1, dto.Name3, dto.Name2 }
            .Select(p => (p ?? string.Empty).Trim())
            .Where(p => p.Length > 0));

    //  Name parts are compared on their trimmed values.
    private static bool NameEquals(string left, string right)
        => (left ?? string.Empty).Trim() == (right ?? string.Empty).Trim();

    /// <summary>
    /// The user assignment is checked only when it is above zero, and only against active rows
    /// (Aktiv 1). Card number and WEB login are checked against all other rows by comparing the
    /// trimmed input with the stored value as it is.
    /// </summary>
    private async Task EnsureUniqueAsync(PersonnelDto dto, string selfPersId)
    {
        if (dto.InternalK.HasValue && dto.InternalK.Value > 0)
        {
            var internalK = dto.InternalK.Value;
            if (await beasContext.Personnel.AnyAsync(x =>
                    x.PersId.Trim() != selfPersId && x.Aktiv == 1 && x.InternalK == internalK))
                throw new InvalidOperationException($"User assignment '{internalK}' is already in use by another active employee.");
        }

        if (!string.IsNullOrWhiteSpace(dto.CardNumber))
        {
            var card = dto.CardNumber.Trim();
            if (await beasContext.Personnel.AnyAsync(x => x.PersId.Trim() != selfPersId && x.CardNumber == card))
                throw new InvalidOperationException($"Card number '{card}' is already in use by another employee.");
        }

        if (!string.IsNullOrWhiteSpace(dto.WebUser))
        {
            var webUser = dto.WebUser.Trim();
            if (await beasContext.Personnel.AnyAsync(x => x.PersId.Trim() != selfPersId && x.WebUser == webUser))
                throw new InvalidOperationException($"WEB login name '{webUser}' is already in use by another employee.");
        }
    }

    /// <summary>
    /// Example: "0042" gives 42. A null value, "A12", or a number outside the int range gives 0.
    /// </summary>
    private static int ParseCardNumber(string cardNumber) => int.TryParse(cardNumber, out var value) ? value : 0;
}
