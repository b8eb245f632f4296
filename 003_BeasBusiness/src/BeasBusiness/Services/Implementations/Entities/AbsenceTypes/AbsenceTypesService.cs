/*
 * Creates, reads, updates and deletes absence types in the EF Core context, always looking them up
 * by the trimmed reason id. Create and update both map the incoming DTO to a domain object and
 * call Validate before anything is written, then map that object to a database entity. Update
 * copies only selected fields onto the entity it loaded, so columns outside that list keep their
 * stored values. Delete first makes sure the type exists, then refuses if any absence time still
 * uses the id.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.AbsenceType;
using Microsoft.Extensions.Options;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.Common;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.AbsenceTypes;

public class AbsenceTypesService : IAbsenceTypesRepository
{
    private readonly BeasDbContext beasContext;

    public AbsenceTypesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<AbsenceTypeDto?> GetByKeyAsync(string absenceReasonId)
    {
        var trimmed = absenceReasonId.Trim();
        // Read-only lookup, so tracking is skipped; a missing id returns null rather than
        // throwing.
        var entity = await beasContext.AbsenceTypes.AsNoTracking()
            .FirstOrDefaultAsync(x => x.AbsenceReasonId == trimmed);
        return entity is null ? null : AbsenceTypeMapper.CompiledFromDbToDto(entity);
    }

    public async Task<AbsenceTypeDto> CreateAsync(AbsenceTypeDto dto, string currentUser)
    {
        var trimmed = dto.AbsenceReasonId.Trim();
        // A duplicate id fails with InvalidOperationException before any mapping or validation
        // runs.
        if (await beasContext.AbsenceTypes.AnyAsync(x => x.AbsenceReasonId == trimmed))
        {
            throw new InvalidOperationException($"Absence type '{trimmed}' already exists.");
        }

        // The trimmed id is written back into the caller's DTO so the domain object and the stored
        // entity carry the trimmed key.
        dto.AbsenceReasonId = trimmed;

        // Layer 1: domain rules.
        var domain = AbsenceTypeMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Layer 2: persist với legacy defaults + audit; zeit_beachtung mặc định "J".
        var now = DateTime.Now;
        // One timestamp is used for both audit pairs, so a new row starts with identical created
        // and modified values.
        var entity = AbsenceTypeMapper.FromDomainToDb(domain);
        // Set after mapping, so it replaces whatever value the mapper produced; update never
        // copies this field, so it keeps this value.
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
        // Loaded with tracking so the field assignments below are detected and saved by
        // SaveChangesAsync.
        var entity = await beasContext.AbsenceTypes.FirstOrDefaultAsync(x => x.AbsenceReasonId == trimmed);
        if (entity is null)
        {
            throw new KeyNotFoundException($"Absence type '{trimmed}' not found.");
        }

        dto.AbsenceReasonId = trimmed;

        // Layer 1: domain rules.
        var domain = AbsenceTypeMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Layer 2: overwrite the editable fields only; everything else stays.
        var updated = AbsenceTypeMapper.FromDomainToDb(domain);
        // The key, ZeitBeachtung and the created audit fields are absent from this list and stay
        // unchanged.
        entity.Description = updated.Description;
        entity.PaidPercent = updated.PaidPercent;
        entity.SickPercent = updated.SickPercent;
        entity.VacationPercent = updated.VacationPercent;
        entity.TrainingPercent = updated.TrainingPercent;
        entity.HoursType = updated.HoursType;
        entity.Hours = updated.Hours;
        entity.AddSollStd = updated.AddSollStd;
        entity.AnwBeachtung = updated.AnwBeachtung;
        entity.FreeOfWork = updated.FreeOfWork;
        entity.IfAvailable = updated.IfAvailable;
        entity.Locked = updated.Locked;
        entity.WageType1 = updated.WageType1;
        entity.WageType1Pc = updated.WageType1Pc;
        entity.WageType2 = updated.WageType2;
        entity.WageType2Pc = updated.WageType2Pc;
        entity.Color = updated.Color;
        entity.BitmapId = updated.BitmapId;
        entity.UDF1 = updated.UDF1;
        entity.UDF2 = updated.UDF2;
        entity.UDF3 = updated.UDF3;
        entity.UDF4 = updated.UDF4;

        // Only the modified audit pair changes on update; the created pair stays as stored.
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return AbsenceTypeMapper.CompiledFromDbToDto(entity);
    }

    public async Task DeleteAsync(string absenceReasonId)
    {
        var trimmed = absenceReasonId.Trim();
        var entity = await beasContext.AbsenceTypes.FirstOrDefaultAsync(x => x.AbsenceReasonId == trimmed);
        if (entity is null)
        {
            throw new KeyNotFoundException($"Absence type '{trimmed}' not found.");
        }

        // Runs after the existence check, so an unknown id raises KeyNotFoundException even if
        // bookings reference it.
        await EnsureNotReferencedAsync(trimmed);
        beasContext.AbsenceTypes.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Rejects delete when the type is still referenced by an absence time booking.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string absenceReasonId)
    {
        // Exact match on the already trimmed id; one referencing booking is enough to block the
        // delete.
        var referenced = await beasContext.AbsenceTimes
            .AnyAsync(x => x.AbsenceReasonId == absenceReasonId);
        if (referenced)
        {
            throw new InvalidOperationException(
                $"Absence type '{absenceReasonId}' is referenced by an attendance booking and cannot be deleted.");
        }
    }
}
