/*
 * Reads, creates, updates and deletes absence types through the EF Core context, always looking
 * rows up by the trimmed reason id. Create and update share one pipeline: map the DTO to the
 * domain model, fill the desktop defaults, validate, confirm that referenced wage types exist, and
 * only then map to the database entity and save. Update copies fields onto the tracked row instead
 * of replacing it, and re-checks only wage types that changed. Delete is refused while attendance
 * bookings, personnel day times or shift models still refer to the id.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.AbsenceType;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.WageType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.AbsenceTypes;

public class AbsenceTypesService(BeasDbContext beasContext) : IAbsenceTypesRepository
{
    /// <summary>
    /// Untracked query projected through the mapper expression, so callers can keep composing it as
    /// a query before it runs.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.AbsenceType.AbsenceTypeDto> Get() => beasContext.AbsenceTypes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.AbsenceType.AbsenceTypeMapper.FromDbToDto);
    /// <summary>
    /// Applied to the trimmed id on create only, so "ABCDEF" (six characters) is rejected while "
    /// ABCD " passes as "ABCD".
    /// </summary>
    private const int DesktopKeyMaxLength = 5;

    public async Task<AbsenceTypeDto?> GetByKeyAsync(string absenceReasonId)
    {
        // Trimming makes " AB " and "AB" find the same row.
        var trimmed = absenceReasonId.Trim();

        var entity = await beasContext.AbsenceTypes
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.AbsenceReasonId == trimmed);

        return entity is null ? null : AbsenceTypeMapper.CompiledFromDbToDto(entity);
    }

    public async Task<AbsenceTypeDto> CreateAsync(AbsenceTypeDto dto, string currentUser)
    {
        var trimmed = dto.AbsenceReasonId.Trim();
        // Update never checks length because it keeps the existing key.
        if (trimmed.Length > DesktopKeyMaxLength)
            throw new ValidationException(
                $"Absence type must not exceed {DesktopKeyMaxLength} characters (BEAS desktop limit).");

        var exists = await beasContext.AbsenceTypes
            .AnyAsync(x => x.AbsenceReasonId == trimmed);

        // A duplicate surfaces as AlreadyExistsException before any insert is attempted.
        if (exists)
            throw new AlreadyExistsException("ABSENCE_TYPE", trimmed);

        // This writes the trimmed id back into the caller's DTO object.
        dto.AbsenceReasonId = trimmed;
        var domain = AbsenceTypeMapper.FromDtoToDomain(dto);
        // Defaults run before Validate so that missing percentages and hours reach validation as
        // zero, not null; the wage-type database lookups come last.
        ApplyDesktopDefaults(domain);
        domain.Validate();
        await EnsureWageTypesExistAsync(domain);

        // A single timestamp makes created and modified equal on a new row.
        var now = DateTime.Now;
        var entity = AbsenceTypeMapper.FromDomainToDb(domain);
        // Set only on insert; UpdateAsync leaves this column as stored.
        entity.ZeitBeachtung = "J";
        entity.CreatedTimestamp = now;
        entity.CreatedUser = currentUser;
        entity.ModifiedTimestamp = now;
        entity.ModifiedUser = currentUser;

        beasContext.AbsenceTypes.Add(entity);
        await beasContext.SaveChangesAsync();

        return AbsenceTypeMapper.CompiledFromDbToDto(entity);
    }

    public async Task<AbsenceTypeDto> UpdateAsync(string absenceReasonId, AbsenceTypeDto dto, string currentUser)
    {
        var trimmed = absenceReasonId.Trim();
        // Loaded with tracking so that the field assignments below are what SaveChangesAsync
        // writes.
        var existing = await beasContext.AbsenceTypes
            .FirstOrDefaultAsync(x => x.AbsenceReasonId == trimmed);

        if (existing is null)
            throw new EntityNotFoundException("ABSENCE_TYPE", trimmed);

        dto.AbsenceReasonId = trimmed;
        var domain = AbsenceTypeMapper.FromDtoToDomain(dto);
        ApplyDesktopDefaults(domain);
        domain.Validate();
        // Passing the stored row lets wage types that did not change skip the lookup.
        await EnsureWageTypesExistAsync(domain, existing);

        // The freshly mapped entity serves only as a source of values; copying onto the existing
        // row keeps its key, creation audit fields and ZeitBeachtung intact.
        var updated = AbsenceTypeMapper.FromDomainToDb(domain);
        existing.Description = updated.Description;
        existing.PaidPercent = updated.PaidPercent;
        existing.SickPercent = updated.SickPercent;
        existing.VacationPercent = updated.VacationPercent;
        existing.TrainingPercent = updated.TrainingPercent;
        existing.HoursType = updated.HoursType;
        existing.Hours = updated.Hours;
        existing.AddSollStd = updated.AddSollStd;
        existing.AnwBeachtung = updated.AnwBeachtung;
        existing.FreeOfWork = updated.FreeOfWork;
        existing.IfAvailable = updated.IfAvailable;
        existing.Locked = updated.Locked;
        existing.WageType1 = updated.WageType1;
        existing.WageType1Pc = updated.WageType1Pc;
        existing.WageType2 = updated.WageType2;
        existing.WageType2Pc = updated.WageType2Pc;
        existing.Color = updated.Color;
        existing.BitmapId = updated.BitmapId;
        existing.UDF1 = updated.UDF1;
        existing.UDF2 = updated.UDF2;
        existing.UDF3 = updated.UDF3;
        existing.UDF4 = updated.UDF4;
        existing.ModifiedTimestamp = DateTime.Now;
        existing.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        return AbsenceTypeMapper.CompiledFromDbToDto(existing);
    }

    public async Task DeleteAsync(string absenceReasonId)
    {
        var trimmed = absenceReasonId.Trim();
        var entity = await beasContext.AbsenceTypes.FirstOrDefaultAsync(x => x.AbsenceReasonId == trimmed);

        if (entity is null)
            throw new EntityNotFoundException("ABSENCE_TYPE", trimmed);

        // Every reference check runs before Remove, so a referenced type throws and nothing is
        // deleted.
        await EnsureNotReferencedAsync(trimmed);

        beasContext.AbsenceTypes.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    private async Task EnsureNotReferencedAsync(string absenceReasonId)
    {
        var bookingCount = await beasContext.AbsenceTimes
            .AnyAsync(x => x.AbsenceReasonId == absenceReasonId);
        if (bookingCount)
            throw new EntityInUseException("ABSENCE_TYPE", [absenceReasonId], ["ATTENDANCE_BOOKING"]);

        // Unlike the booking check, the stored value is trimmed before comparing, so padded ids
        // still count as references.
        var dayTimeCount = await beasContext.PersonnelDayTimes
            .AnyAsync(x => x.AbsenceReasonId != null && x.AbsenceReasonId.Trim() == absenceReasonId);
        if (dayTimeCount)
            throw new EntityInUseException("ABSENCE_TYPE", [absenceReasonId], ["PERSONNEL_DAY_TIME"]);

        var modelCount = await beasContext.PersonnelRuleWorkingTimes
            .AnyAsync(ShiftModelReferences(absenceReasonId));
        if (modelCount)
            throw new EntityInUseException("ABSENCE_TYPE", [absenceReasonId], ["PERSONNEL_SHIFT_MODEL"]);
    }

    private async Task EnsureWageTypesExistAsync(
        AbsenceTypeDomain domain,
        AbsenceTypeDB? existing = null)
    {
        // Trimmed values are compared; on create existing is null, so any non-null wage type is
        // looked up, while "L1 " against a stored "L1" counts as unchanged.
        if (domain.WageType1?.Trim() != existing?.WageType1?.Trim())
            await EnsureWageTypeExistsAsync("WageType1", domain.WageType1);
        if (domain.WageType2?.Trim() != existing?.WageType2?.Trim())
            await EnsureWageTypeExistsAsync("WageType2", domain.WageType2);
    }

    private async Task EnsureWageTypeExistsAsync(string field, string? wageType)
    {
        // A blank wage type means none is set and needs no lookup.
        if (string.IsNullOrWhiteSpace(wageType))
            return;

        var trimmed = wageType.Trim();
        var exists = await beasContext.WageTypes.AnyAsync(x => x.WageType == trimmed);
        if (!exists)
            throw FieldValidationException.ReferenceNotFound(field, "WAGE_TYPE", trimmed);
    }

    /// <summary>
    /// Returned as an expression so AnyAsync can run it in the database; it is true when any of the
    /// seven Abw columns, null-guarded and trimmed, equals the id.
    /// </summary>
    internal static global::System.Linq.Expressions.Expression<Func<PersonnelRuleWorkingTimeDB, bool>> ShiftModelReferences(
        string absenceReasonId) =>
        model =>
            (model.AbwMo != null && model.AbwMo.Trim() == absenceReasonId)
            || (model.AbwDi != null && model.AbwDi.Trim() == absenceReasonId)
            || (model.AbwMi != null && model.AbwMi.Trim() == absenceReasonId)
            || (model.AbwDo != null && model.AbwDo.Trim() == absenceReasonId)
            || (model.AbwFr != null && model.AbwFr.Trim() == absenceReasonId)
            || (model.AbwSa != null && model.AbwSa.Trim() == absenceReasonId)
            || (model.AbwSo != null && model.AbwSo.Trim() == absenceReasonId);

    private static void ApplyDesktopDefaults(AbsenceTypeDomain domain)
    {
        // Only nulls are replaced; values the caller supplied are kept.
        domain.PaidPercent ??= 0;
        domain.SickPercent ??= 0;
        domain.VacationPercent ??= 0;
        domain.TrainingPercent ??= 0;
        domain.HoursType ??= 0;
        domain.Hours ??= 0;
        ApplyWageTypePercentDefaults(domain);
    }

    private static void ApplyWageTypePercentDefaults(AbsenceTypeDomain domain)
    {
        // Missing percentages are split by how many wage types are set: both set with no
        // percentages gives 50 and 50, WageType1 alone gives 100, and a type with no wage type
        // gets no percentage.
        const decimal twoTypePercent = 50m;
        var hasWageType1 = !string.IsNullOrWhiteSpace(domain.WageType1);
        var hasWageType2 = !string.IsNullOrWhiteSpace(domain.WageType2);

        if (hasWageType1 && !domain.WageType1Pc.HasValue)
            domain.WageType1Pc = hasWageType2 ? twoTypePercent : 100m;

        if (hasWageType2 && !domain.WageType2Pc.HasValue)
            domain.WageType2Pc = hasWageType1 ? twoTypePercent : 100m;
    }
}
