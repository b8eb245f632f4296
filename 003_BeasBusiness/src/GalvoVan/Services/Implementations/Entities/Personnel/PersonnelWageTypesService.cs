/*
 * Creates, reads, changes and deletes an employee's wage type rows per month. A row is keyed by
 * person id, the first day of its month and a per-person counter. Reads go through a LEFT join
 * that adds the wage type's description, color and bitmap. Every write follows the same order:
 * validate the domain object, check the payroll lock for that month, check the referenced codes,
 * save, then read the row back through GetByKeyAsync. Person ids are trimmed on both sides,
 * because the stored column comes back space-padded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PersonnelWageType;
using BeasBusiness.Models.CostCarrier;
using BeasBusiness.Models.PersonnelWageType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ValidationException = System.ComponentModel.DataAnnotations.ValidationException;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

public class PersonnelWageTypesService : IPersonnelWageTypesRepository
{
    private readonly BeasDbContext beasContext;

    public PersonnelWageTypesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<List<PersonnelWageTypeDto>> GetByMonthAsync(string persId, int jahr, int monat)
    {
        // The check runs before the date is built, since new DateTime(jahr, monat, 1) throws
        // ArgumentOutOfRangeException for a month such as 13.
        PersonnelWageTypeDomain.ValidateMonth(jahr, monat);
        var trimmedPersId = persId.Trim();
        // Rows are stored under the month's first day, so 2024 and 3 query DateId 2024-03-01.
        var dateId = new DateTime(jahr, monat, 1);

        var rows = await BuildMonthQuery(trimmedPersId, dateId).ToListAsync();
        return rows.Select(PersonnelWageTypeMapper.ToDto).ToList();
    }

    public async Task<PersonnelWageTypeDto?> GetByKeyAsync(string persId, DateTime dateId, int countId)
    {
        var trimmedPersId = persId.Trim();
        // Only the time part is dropped. A date other than the stored first of the month, such as
        // 2024-03-15, matches no row and gives null.
        var key = dateId.Date;
        var row = await BuildJoinedQuery(RowKey(trimmedPersId, key, countId)).FirstOrDefaultAsync();
        return row is null ? null : PersonnelWageTypeMapper.ToDto(row);
    }

    public async Task<PersonnelWageTypeDto?> CreateAsync(PersonnelWageTypeDto dto, string currentUser)
    {
        var domain = PersonnelWageTypeMapper.FromDtoToDomain(dto);
        domain.Validate();

        var dateId = new DateTime(domain.Jahr, domain.Monat, 1);
        // The lock is checked before the reference lookups and before anything is written.
        await PayrollLockGuard.EnsureNotLockedAsync(beasContext, domain.PersId, dateId);

        await EnsureReferencesExistAsync(domain);

        domain.ApplyNewRowDefaults();

        // The highest CountId is taken over all of the person's rows, not only this month's.
        // Counts 1, 2 and 5 spread over several months give 6.
        var maxCountId = await beasContext.PersonnelWageTypes
            .AsNoTracking()
            .Where(PersonRows(domain.PersId))
            .MaxAsync(w => (int?)w.CountId);
        // A person with no rows yet gets null from MaxAsync, so the first row gets 1.
        var nextCountId = (maxCountId ?? 0) + 1;

        // One timestamp is used for both the created and modified fields, so a new row shows them
        // equal.
        DateTime now = DateTime.Now;
        var entity = new PersonnelWageTypeDB
        {
            PersId = domain.PersId,
            DateId = dateId,
            CountId = nextCountId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
        // The key and audit fields are set first; ApplyFields then fills the data fields from the
        // domain object.
        PersonnelWageTypeMapper.ApplyFields(domain, entity);
        beasContext.PersonnelWageTypes.Add(entity);
        await beasContext.SaveChangesAsync();

        // The row is read again through the join, so the result carries the wage type's master
        // data.
        return await GetByKeyAsync(domain.PersId, dateId, nextCountId);
    }

    public async Task<PersonnelWageTypeDto?> UpdateAsync(string persId, DateTime dateId, int countId, PersonnelWageTypeDto dto, string currentUser)
    {
        var trimmedPersId = persId.Trim();
        // FindTrackedAsync throws EntityNotFoundException when the key is missing, so the code
        // below always has a stored row.
        var entity = await FindTrackedAsync(trimmedPersId, dateId.Date, countId);

        // Key segments are server-assigned and immutable; force them from the (already
        // validated) route into the body so body and URL cannot disagree.
        dto.PersId = trimmedPersId;
        // Year and month come from the stored row, so a body with another month cannot move the
        // row.
        dto.Jahr = entity.DateId.Year;
        dto.Monat = entity.DateId.Month;

        var domain = PersonnelWageTypeMapper.FromDtoToDomain(dto);
        domain.Validate();

        // The lock is checked against the stored month, not against anything taken from the body.
        await PayrollLockGuard.EnsureNotLockedAsync(beasContext, trimmedPersId, entity.DateId);

        // The stored row is passed in, so only codes that differ from it are looked up.
        await EnsureReferencesExistAsync(domain, entity);

        PersonnelWageTypeMapper.ApplyFields(domain, entity);
        // The created fields stay as they were; only the modified pair changes.
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();

        return await GetByKeyAsync(trimmedPersId, entity.DateId, countId);
    }

    public async Task DeleteAsync(string persId, DateTime dateId, int countId)
    {
        var trimmedPersId = persId.Trim();
        var entity = await FindTrackedAsync(trimmedPersId, dateId.Date, countId);

        // A row in a locked month is refused before Remove is called.
        await PayrollLockGuard.EnsureNotLockedAsync(beasContext, trimmedPersId, entity.DateId);

        beasContext.PersonnelWageTypes.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>All wage types of one employee for a month, LEFT joined with their master data.</summary>
    internal IQueryable<PersonnelWageTypeRow> BuildMonthQuery(string trimmedPersId, DateTime dateId)
        => BuildJoinedQuery(PersonMonthRows(trimmedPersId, dateId))
            .OrderBy(r => r.Row.WageType);

    /// <summary>One composite key — persid, date_id and count_id make the row.</summary>
    internal static Expression<Func<PersonnelWageTypeDB, bool>> RowKey(string trimmedPersId, DateTime dateId, int countId)
        => w => w.PersId.Trim() == trimmedPersId
             && w.DateId == dateId
             && w.CountId == countId;

    /// <summary>Every row of one employee. char(10) comparisons need a TRIM — without it 'ABC       ' != 'ABC'.</summary>
    internal static Expression<Func<PersonnelWageTypeDB, bool>> PersonRows(string trimmedPersId)
        => w => w.PersId.Trim() == trimmedPersId;

    /// <summary>
    /// DateId must match exactly, so this finds only rows stored under the month's first day.
    /// </summary>
    internal static Expression<Func<PersonnelWageTypeDB, bool>> PersonMonthRows(string trimmedPersId, DateTime dateId)
        => w => w.PersId.Trim() == trimmedPersId && w.DateId == dateId;

    /// <summary>Cost-unit match — char(10) comes back space-padded, so the column is trimmed.</summary>
    internal static Expression<Func<CostCarrierDB, bool>> CostCarrierMatches(string code)
        => c => c.Code.Trim() == code;

    /// <summary>LEFT JOIN personnel_wage_types to wage_types on the wage type code.</summary>
    private IQueryable<PersonnelWageTypeRow> BuildJoinedQuery(Expression<Func<PersonnelWageTypeDB, bool>> filter)
    {
        // Reads are untracked; only FindTrackedAsync loads rows that SaveChangesAsync writes back.
        var caseRows = beasContext.PersonnelWageTypes.AsNoTracking().Where(filter);
        var wageTypes = beasContext.WageTypes.AsNoTracking();

        // GroupJoin with DefaultIfEmpty acts as a LEFT join. A row whose code has no wage type
        // keeps null master fields, and a code matched by two wage types returns the row twice.
        return caseRows
            .GroupJoin(wageTypes, w => w.WageType, t => t.WageType, (w, wageTypes) => new { w, wageTypes })
            .SelectMany(x => x.wageTypes.DefaultIfEmpty(), (x, t) => new PersonnelWageTypeRow
            {
                Row = x.w,
                Description = t != null ? t.Description : null,
                Color = t != null ? t.Color : null,
                BitmapId = t != null ? t.BitmapId : null
            });
    }

    private async Task<PersonnelWageTypeDB> FindTrackedAsync(string trimmedPersId, DateTime dateId, int countId)
    {
        // This query is tracked, so the changes and Remove made by callers reach the database on
        // SaveChangesAsync.
        var entity = await beasContext.PersonnelWageTypes
            .FirstOrDefaultAsync(RowKey(trimmedPersId, dateId, countId));
        if (entity is null)
        {
            // The month is written as yyyy-MM in the error, for example 2024-03.
            throw new EntityNotFoundException("PERSONNEL_WAGE_TYPE", trimmedPersId, $"{dateId:yyyy-MM}", countId);
        }
        return entity;
    }

    /// <summary>
    /// Referenced codes must exist. On UPDATE only the codes that changed against the stored
    /// row are checked.
    /// </summary>
    private async Task EnsureReferencesExistAsync(PersonnelWageTypeDomain domain, PersonnelWageTypeDB? stored = null)
    {
        // A check runs only when ChangedCode.Of returns a code. On create, stored is null.
        var wageType = ChangedCode.Of(domain.WageType, stored?.WageType);
        if (wageType is not null
            && !await beasContext.WageTypes.AsNoTracking().AnyAsync(AttendanceService.WageTypeMatches(wageType)))
        {
            // This is the DataAnnotations ValidationException, picked by the alias in the usings.
            throw new ValidationException($"Wage type '{wageType}' does not exist.");
        }

        var absenceTypeId = ChangedCode.Of(domain.AbsenceTypeId, stored?.AbsenceTypeId);
        if (absenceTypeId is not null
            && !await beasContext.AbsenceTypes.AsNoTracking().AnyAsync(PersonnelShiftModelsService.AbsenceTypeMatches(absenceTypeId)))
        {
            throw new ValidationException($"Absence type '{absenceTypeId}' does not exist.");
        }

        var costCenter = ChangedCode.Of(domain.CostCenterId, stored?.CostCenterId);
        if (costCenter is not null
            && !await beasContext.CostCenters.AsNoTracking().AnyAsync(AttendanceService.CostCenterMatches(costCenter)))
        {
            throw new ValidationException($"Cost center '{costCenter}' does not exist.");
        }

        var costCarrier = ChangedCode.Of(domain.CostCarrierId, stored?.CostCarrierId);
        if (costCarrier is not null
            && !await beasContext.CostCarriers.AsNoTracking().AnyAsync(CostCarrierMatches(costCarrier)))
        {
            throw new ValidationException($"Cost unit '{costCarrier}' does not exist.");
        }
    }
}
