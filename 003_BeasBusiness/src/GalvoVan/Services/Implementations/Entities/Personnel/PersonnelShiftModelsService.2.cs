/*
 * Reads and writes a person's shift models, each identified by the trimmed person id plus the
 * exact valid-from date. Create, update and delete each save first and only then ask the
 * attendance repository to recalculate, so the recalculation sees the changed model set. Create
 * and update return the row re-read by key, not the entity they wrote.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

//  Work-rule shift models, keyed (PERS_ID + VON_DATUM).  Each model is a
//  validity-range record; writes re-run the attendance recalculation for the affected
//  window so the computed daily rows stay in step with the model set.
public class PersonnelShiftModelsService(
    BeasDbContext beasContext,
    IAttendanceRepository attendance)
    : IPersonnelShiftModelsRepository
{
    /// <summary>
    /// AsEnumerable loads every row into memory before mapping, so any filter a caller adds to this
    /// IQueryable runs in memory, not in SQL.
    /// </summary>
    public IQueryable<PersonnelShiftModelDto> Get()
        => beasContext.PersonnelRuleWorkingTimes.AsNoTracking()
            .AsEnumerable()
            .Select(PersonnelShiftModelMapper.ToDto)
            .AsQueryable();

    public async Task<PersonnelShiftModelDto> GetByKeyAsync(string persId, DateTime vonDatum)
    {
        var key = persId.Trim();
        // The date must match exactly, including any time part.
        var row = await beasContext.PersonnelRuleWorkingTimes.AsNoTracking()
            .FirstOrDefaultAsync(x => x.PersId.Trim() == key && x.VonDatum == vonDatum);
        return row == null ? null : PersonnelShiftModelMapper.ToDto(row);
    }

    public async Task<PersonnelShiftModelDto> CreateAsync(PersonnelShiftModelDto dto, string currentUser)
    {
        var persId = dto.PersId.Trim();
        dto.PersId = persId;

        // The duplicate check runs before validation, so a repeated key is reported even when
        // other fields are invalid.
        if (await beasContext.PersonnelRuleWorkingTimes.AnyAsync(x =>
                x.PersId.Trim() == persId && x.VonDatum == dto.VonDatum))
            throw new InvalidOperationException($"A shift model for personnel '{persId}' valid from {dto.VonDatum:yyyy-MM-dd} already exists.");

        var domain = PersonnelShiftModelMapper.FromDtoToDomain(dto);
        domain.Validate();

        var utcTime = DateTime.Now;
        // Key and audit fields are set here, and ApplyFields copies the remaining model fields
        // from the validated domain object.
        var db = new PersonnelRuleWorkingTimeDB
        {
            PersId = persId,
            VonDatum = domain.VonDatum,
            CreatedTimestamp = utcTime,
            CreatedUser = currentUser,
            ModifiedTimestamp = utcTime,
            ModifiedUser = currentUser
        };
        PersonnelShiftModelMapper.ApplyFields(domain, db);

        beasContext.PersonnelRuleWorkingTimes.Add(db);
        await beasContext.SaveChangesAsync();

        // The count returned by the recalculation is not used.
        await RecalculateWindowAsync(persId, domain.VonDatum);

        // Re-reads without tracking, so the caller gets the stored values mapped through ToDto.
        return await GetByKeyAsync(persId, domain.VonDatum);
    }

    public async Task<PersonnelShiftModelDto> UpdateAsync(string persId, DateTime vonDatum, PersonnelShiftModelDto dto, string currentUser)
    {
        var key = persId.Trim();
        var db = await beasContext.PersonnelRuleWorkingTimes.FirstOrDefaultAsync(x =>
            x.PersId.Trim() == key && x.VonDatum == vonDatum);
        if (db == null)
            throw new KeyNotFoundException($"Shift model for personnel '{key}' valid from {vonDatum:yyyy-MM-dd} not found.");

        //  The key fields are immutable on edit - a changed VON_DATUM is a delete-and-create.
        dto.PersId = key;
        dto.VonDatum = vonDatum;

        var domain = PersonnelShiftModelMapper.FromDtoToDomain(dto);
        domain.Validate();
        // Written onto the tracked row, so SaveChangesAsync picks up the changes.
        PersonnelShiftModelMapper.ApplyFields(domain, db);

        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        // The window starts at the unchanged valid-from date.
        await RecalculateWindowAsync(key, vonDatum);

        return await GetByKeyAsync(key, vonDatum);
    }

    public async Task DeleteAsync(string persId, DateTime vonDatum)
    {
        var key = persId.Trim();
        var db = await beasContext.PersonnelRuleWorkingTimes.FirstOrDefaultAsync(x =>
            x.PersId.Trim() == key && x.VonDatum == vonDatum);
        if (db == null)
            throw new KeyNotFoundException($"Shift model for personnel '{key}' valid from {vonDatum:yyyy-MM-dd} not found.");

        beasContext.PersonnelRuleWorkingTimes.Remove(db);
        await beasContext.SaveChangesAsync();

        // The window starts at the removed model's date, so the days it covered are recomputed
        // against the models that remain.
        await RecalculateWindowAsync(key, vonDatum);
    }

    //  Shift-model changes recalculate the computed daily rows from the model's
    //  validity date out to 90 days from today.
    private Task<int> RecalculateWindowAsync(string persId, DateTime vonDatum)
        => attendance.RecalculatePersonAsync(persId, vonDatum, DateTime.Today.AddDays(90));
}
