/*
 * Provides create, read, update and delete for one special shift per person and date, matching
 * person ids after trimming whitespace on both the stored and the given side. Reads map rows to
 * DTOs with a shift name looked up by trimmed shift id. Each write saves first, then asks the
 * attendance repository to recalculate that person from the shift's start date through the end of
 * its window, which is DateTo or, when that is null, the start date itself. Create and update
 * return a DTO reloaded through GetByKeyAsync after that recalculation.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Stores (personnel, date) special shifts and recalculates the attendance within their window.
/// </summary>
public class PersonnelSpecialShiftsService : IPersonnelSpecialShiftsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IAttendanceRepository attendance;

    public PersonnelSpecialShiftsService(BeasDbContext beasContext, IAttendanceRepository attendance)
    {
        this.beasContext = beasContext;
        this.attendance = attendance;
    }

    public IQueryable<PersonnelSpecialShiftDto> Get()
    {
        var shiftNames = ShiftNamesByKey();
        // Rows are loaded with AsEnumerable and mapped in memory, so any operators applied to the
        // returned queryable run in memory, not in the database; the shift name lookup is built
        // once per call.
        return beasContext.PersonnelSpecialShifts.AsNoTracking().AsEnumerable()
            .Select(db => db.ToDto(ResolveShiftName(shiftNames, db.SchichtId))).AsQueryable();
    }

    public async Task<PersonnelSpecialShiftDto?> GetByKeyAsync(string persId, DateTime datumId)
    {
        var trimmed = persId.Trim();
        var row = await beasContext.PersonnelSpecialShifts.AsNoTracking()
            .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed && x.DatumId == datumId);
        return row == null ? null : row.ToDto(ResolveShiftName(ShiftNamesByKey(), row.SchichtId));
    }

    public async Task<PersonnelSpecialShiftDto> CreateAsync(PersonnelSpecialShiftDto dto, string currentUser)
    {
        var trimmedPersId = dto.PersId.Trim();
        dto.PersId = trimmedPersId;

        // The trimmed comparison makes "A1 " and "A1" the same person, so either blocks the other
        // on the same date.
        var exists = await beasContext.PersonnelSpecialShifts
            .AnyAsync(x => x.PersId.Trim() == trimmedPersId && x.DatumId == dto.DatumId);
        if (exists)
        {
            throw new InvalidOperationException(
                $"A special shift for personnel '{trimmedPersId}' on {dto.DatumId:yyyy-MM-dd} already exists.");
        }

        var domain = dto.FromDtoToDomain();
        domain.Validate();

        // Created and modified fields share one timestamp so a new row starts out unmodified.
        var now = DateTime.Now;
        var entity = new PersonnelSpecialShiftDB
        {
            PersId = trimmedPersId,
            DatumId = domain.DatumId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
        domain.ApplyFields(entity);

        beasContext.PersonnelSpecialShifts.Add(entity);
        await beasContext.SaveChangesAsync();

        await attendance.RecalculatePersonAsync(trimmedPersId, domain.DatumId, entity.DateTo ?? domain.DatumId);
        return (await GetByKeyAsync(trimmedPersId, domain.DatumId))!;
    }

    public async Task<PersonnelSpecialShiftDto> UpdateAsync(
        string persId, DateTime datumId, PersonnelSpecialShiftDto dto, string currentUser)
    {
        var trimmedPersId = persId.Trim();

        var entity = await beasContext.PersonnelSpecialShifts
            .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmedPersId && x.DatumId == datumId);
        if (entity == null)
        {
            throw new KeyNotFoundException(
                $"Special shift for personnel '{trimmedPersId}' on {datumId:yyyy-MM-dd} not found.");
        }

        // The key from the parameters overrides whatever the DTO carries, so an update can never
        // move a row to another person or date.
        dto.PersId = trimmedPersId;
        dto.DatumId = datumId;
        var domain = dto.FromDtoToDomain();
        domain.Validate();

        // Read before ApplyFields overwrites DateTo. Recalculating through the later of the old
        // and new end also refreshes days dropped from a shortened window: old DateTo on the 10th
        // and new on the 7th still recalculates through the 10th.
        var oldWindowEnd = entity.DateTo ?? entity.DatumId;

        domain.ApplyFields(entity);
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        var newWindowEnd = entity.DateTo ?? entity.DatumId;
        await attendance.RecalculatePersonAsync(
            trimmedPersId, datumId,
            newWindowEnd > oldWindowEnd ? newWindowEnd : oldWindowEnd);

        return (await GetByKeyAsync(trimmedPersId, datumId))!;
    }

    public async Task DeleteAsync(string persId, DateTime datumId)
    {
        var trimmedPersId = persId.Trim();

        var entity = await beasContext.PersonnelSpecialShifts
            .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmedPersId && x.DatumId == datumId);
        if (entity == null)
        {
            throw new KeyNotFoundException(
                $"Special shift for personnel '{trimmedPersId}' on {datumId:yyyy-MM-dd} not found.");
        }

        // Captured before removal because the entity's values are the only record of how far the
        // deleted shift reached.
        var windowEnd = entity.DateTo ?? entity.DatumId;

        beasContext.PersonnelSpecialShifts.Remove(entity);
        await beasContext.SaveChangesAsync();

        await attendance.RecalculatePersonAsync(trimmedPersId, datumId, windowEnd);
    }

    /// <summary>
    /// Ids that collide after trimming keep the first row's name; names are trimmed and a null name
    /// stays null.
    /// </summary>
    private Dictionary<string, string?> ShiftNamesByKey() =>
        beasContext.ShiftDefinitions.AsNoTracking()
            .Select(s => new { s.SchichtId, s.Bez })
            .AsEnumerable()
            .GroupBy(s => s.SchichtId.Trim())
            .ToDictionary(g => g.Key, g => g.First().Bez?.Trim());

    /// <summary>
    /// A null or unknown shift id yields a null name rather than an error.
    /// </summary>
    private static string? ResolveShiftName(Dictionary<string, string?> shiftNames, string? schichtId) =>
        schichtId != null && shiftNames.TryGetValue(schichtId.Trim(), out var name) ? name : null;
}
