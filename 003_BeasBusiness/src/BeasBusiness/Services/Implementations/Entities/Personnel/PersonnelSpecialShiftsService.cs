/*
 * Reads, creates, updates and deletes a person's special-shift rows, keyed by trimmed person id
 * plus DatumId, and maps them to DTOs that carry the shift's display name. Writes validate the
 * domain object and check that the referenced shift definition exists before saving. Once a write
 * has been saved, Attendance recalculates that person over the affected days. Each lookup builds a
 * fresh dictionary of shift names from ShiftDefinitions to fill in the name.
 */
using System.ComponentModel.DataAnnotations;

using Microsoft.EntityFrameworkCore;

using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Implementation of <see cref="IPersonnelSpecialShiftsRepository"/>. Stores per-person roster
/// overrides and, whenever a row changes, asks Attendance to recalculate the affected person.
///
/// Recalculation window: a one-day override only matters on DatumId itself; a range covers
/// every day between its two dates.
/// </summary>
public class PersonnelSpecialShiftsService : IPersonnelSpecialShiftsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IAttendanceRepository attendance;

    public PersonnelSpecialShiftsService(BeasDbContext beasContext, IAttendanceRepository attendance)
    {
        this.beasContext  = beasContext;
        this.attendance   = attendance;
    }

    /// <summary>
    /// A blank or whitespace persId applies no filter, so every row is returned. Mapping and
    /// sorting run in memory after AsEnumerable, so further operators on the returned queryable are
    /// not translated to SQL.
    /// </summary>
    public IQueryable<PersonnelSpecialShiftDto> Get(string persId)
    {
        IQueryable<PersonnelSpecialShiftDB> query = beasContext.PersonnelSpecialShifts.AsNoTracking();

        if (!string.IsNullOrWhiteSpace(persId))
            query = query.Where(PersonnelService.SpecialShiftsOwnedBy(persId.Trim()));

        Dictionary<string, string?> shiftNames = ShiftNamesByKey();

        return query
            .AsEnumerable()
            .Select(db => PersonnelSpecialShiftMapper.ToDto(db, ResolveShiftName(shiftNames, db.SchichtId)))
            .OrderByDescending(dto => dto.DatumId)
            .AsQueryable();
    }

    /// <summary>
    /// Matching trims only the stored id and the argument, and DatumId must be equal, time part
    /// included. Returns null when no row matches.
    /// </summary>
    public async Task<PersonnelSpecialShiftDto?> GetByKeyAsync(string persId, DateTime datumId)
    {
        string trimmed = persId.Trim();

        PersonnelSpecialShiftDB? db = await beasContext.PersonnelSpecialShifts.AsNoTracking()
            .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed && x.DatumId == datumId);

        if (db is null)
            return null;

        return PersonnelSpecialShiftMapper.ToDto(db, ResolveShiftName(ShiftNamesByKey(), db.SchichtId));
    }

    /// <summary>
    /// The DTO's PersId is overwritten with the trimmed value. A duplicate key throws before
    /// validation runs.
    /// </summary>
    public async Task<PersonnelSpecialShiftDto> CreateAsync(PersonnelSpecialShiftDto dto, string currentUser)
    {
        string trimmed      = dto.PersId.Trim();
        dto.PersId          = trimmed;

        bool exists = await beasContext.PersonnelSpecialShifts
            .AnyAsync(x => x.PersId.Trim() == trimmed && x.DatumId == dto.DatumId);

        if (exists)
            throw new AlreadyExistsException("PERSONNEL_SPECIAL_SHIFT", trimmed, $"{dto.DatumId:yyyy-MM-dd}");

        PersonnelSpecialShiftDomain domain = PersonnelSpecialShiftMapper.FromDtoToDomain(dto);
        domain.Validate();
        // Domain validation runs first, so malformed input fails before any shift lookup hits the
        // database.
        await EnsureShiftExistsAsync(domain.SchichtId);

        DateTime now = DateTime.Now;
        PersonnelSpecialShiftDB db = new()
        {
            PersId            = trimmed,
            DatumId           = domain.DatumId,

            CreatedTimestamp  = now,
            CreatedUser       = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser      = currentUser,
        };

        PersonnelSpecialShiftMapper.ApplyFields(domain, db);

        beasContext.PersonnelSpecialShifts.Add(db);
        await beasContext.SaveChangesAsync();

        // Recalculation runs only after the save succeeds, so Attendance reads the new row. With
        // no DateTo the window is the single day DatumId. For example, DatumId day 5 with DateTo
        // day 9 recalculates days 5 to 9.
        await attendance.RecalculatePersonAsync(trimmed, domain.DatumId, db.DateTo ?? domain.DatumId);

        // The row is read back so the result includes the resolved shift name. The null-forgiving
        // operator relies on the row just saved.
        return (await GetByKeyAsync(trimmed, domain.DatumId))!;
    }

    public async Task<PersonnelSpecialShiftDto> UpdateAsync(string persId, DateTime datumId, PersonnelSpecialShiftDto dto, string currentUser)
    {
        string trimmed = persId.Trim();

        PersonnelSpecialShiftDB? db = await beasContext.PersonnelSpecialShifts
            .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed && x.DatumId == datumId);

        if (db is null)
            throw new EntityNotFoundException("PERSONNEL_SPECIAL_SHIFT", trimmed, $"{datumId:yyyy-MM-dd}");

        // Key values from the arguments replace those in the DTO, so an update never moves a row
        // to another key.
        dto.PersId   = trimmed;
        dto.DatumId  = datumId;

        PersonnelSpecialShiftDomain domain = PersonnelSpecialShiftMapper.FromDtoToDomain(dto);
        domain.Validate();
        await EnsureShiftExistsAsync(domain.SchichtId);

        // This must be captured before ApplyFields overwrites DateTo.
        DateTime oldWindowEnd = db.DateTo ?? db.DatumId;

        PersonnelSpecialShiftMapper.ApplyFields(domain, db);
        db.ModifiedTimestamp  = DateTime.Now;
        db.ModifiedUser       = currentUser;

        await beasContext.SaveChangesAsync();

        DateTime newWindowEnd = db.DateTo ?? db.DatumId;
        // The end is the later of the old and new ends, so shortened ranges are recalculated too.
        // Say the old range ended on day 10 and the new one on day 7: days up to 10 are
        // recalculated, and days 8 to 10 drop the override.
        await attendance.RecalculatePersonAsync(trimmed, datumId, newWindowEnd > oldWindowEnd ? newWindowEnd : oldWindowEnd);

        return (await GetByKeyAsync(trimmed, datumId))!;
    }

    public async Task DeleteAsync(string persId, DateTime datumId)
    {
        string trimmed = persId.Trim();

        PersonnelSpecialShiftDB? db = await beasContext.PersonnelSpecialShifts
            .FirstOrDefaultAsync(x => x.PersId.Trim() == trimmed && x.DatumId == datumId);

        if (db is null)
            throw new EntityNotFoundException("PERSONNEL_SPECIAL_SHIFT", trimmed, $"{datumId:yyyy-MM-dd}");

        // The window is read before removal, so the days the row covered are still recalculated.
        DateTime windowEnd = db.DateTo ?? db.DatumId;

        beasContext.PersonnelSpecialShifts.Remove(db);
        await beasContext.SaveChangesAsync();

        await attendance.RecalculatePersonAsync(trimmed, datumId, windowEnd);
    }

    /// <summary>
    /// Throws ValidationException when no definition matches the trimmed id.
    /// </summary>
    private async Task EnsureShiftExistsAsync(string schichtId)
    {
        string shiftId = schichtId.Trim();

        bool exists = await beasContext.ShiftDefinitions.AsNoTracking()
            .AnyAsync(PersonnelService.ShiftDefinitionMatches(shiftId));

        if (!exists)
            throw new ValidationException($"Shift '{shiftId}' does not exist.");
    }

    /// <summary>
    /// Grouping on the trimmed id keeps ToDictionary from throwing when ids differ only by padding.
    /// In that case the first name wins.
    /// </summary>
    private Dictionary<string, string?> ShiftNamesByKey()
    {
        return beasContext.ShiftDefinitions.AsNoTracking()
            .Select(s => new { s.SchichtId, s.Bez })
            .AsEnumerable()
            .GroupBy(s => s.SchichtId.Trim())
            .ToDictionary(g => g.Key, g => g.First().Bez?.Trim());
    }

    private static string? ResolveShiftName(Dictionary<string, string?> shiftNames, string? schichtId)
    {
        // A null id, or one with no definition, yields null instead of throwing.
        return schichtId is not null && shiftNames.TryGetValue(schichtId.Trim(), out string? bez) ? bez : null;
    }
}
