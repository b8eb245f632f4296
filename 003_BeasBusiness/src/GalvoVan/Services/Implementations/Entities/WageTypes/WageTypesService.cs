/*
 * Reads, creates, updates and deletes wage type records through the injected BeasDbContext, keyed
 * by the wage type string, which every method trims before matching. Writes go from DTO to a
 * domain object, where Validate runs, and then to a database entity; results are mapped back with
 * the compiled mapper. Deletion first checks each table that holds wage type columns and throws at
 * the first table still using the key. PeriodRuleReferences supplies the period rule part of that
 * check as a query expression.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WageType;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PersonnelWageType;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.WageType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WageTypes;

public class WageTypesService : IWageTypesRepository
{
    /// <summary>
    /// Returns an untracked query that has not run yet, projected through the mapper's expression,
    /// so callers can add filters or paging that the database then executes.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.WageType.WageTypeDto> Get() => beasContext.WageTypes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WageType.WageTypeMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public WageTypesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<WageTypeDto?> GetByKeyAsync(string wageType)
    {
        // Trimming lets a padded key such as " L01 " find the row stored as "L01"; when no row
        // matches, null is returned rather than an exception.
        var trimmed = wageType.Trim();
        var db = await beasContext.WageTypes.AsNoTracking().FirstOrDefaultAsync(x => x.WageType == trimmed);
        return db is null ? null : WageTypeMapper.CompiledFromDbToDto(db);
    }

    public async Task<WageTypeDto> CreateAsync(WageTypeDto dto, string currentUser)
    {
        var trimmed = dto.WageType.Trim();
        // The duplicate check uses the trimmed key, which is also the value stored, so a key that
        // differs only by surrounding spaces is rejected as already existing.
        if (await beasContext.WageTypes.AnyAsync(x => x.WageType == trimmed))
        {
            throw new AlreadyExistsException("WAGE_TYPE", trimmed);
        }

        // The trimmed key is written back into the caller's DTO before mapping, so both domain
        // validation and the stored row see it.
        dto.WageType = trimmed;
        var domain = WageTypeMapper.FromDtoToDomain(dto);
        domain.Validate();

        // A single timestamp is taken so that the created and modified values of a new row are
        // identical.
        var now = DateTime.Now;
        var db = WageTypeMapper.FromDomainToDb(domain);
        db.CreatedTimestamp = now;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;

        beasContext.WageTypes.Add(db);
        await beasContext.SaveChangesAsync();

        // The saved entity itself is mapped instead of being read again, so the result matches
        // exactly what was added.
        return WageTypeMapper.CompiledFromDbToDto(db);
    }

    public async Task<WageTypeDto> UpdateAsync(string wageType, WageTypeDto dto, string currentUser)
    {
        var trimmed = wageType.Trim();
        // The row is loaded with tracking because the fields below are copied onto this instance
        // and saved by SaveChangesAsync without a separate Update call.
        var db = await beasContext.WageTypes.FirstOrDefaultAsync(x => x.WageType == trimmed);
        if (db is null)
        {
            throw new EntityNotFoundException("WAGE_TYPE", trimmed);
        }

        dto.WageType = trimmed; // Primärschlüssel ist unveränderlich
        var domain = WageTypeMapper.FromDtoToDomain(dto);
        domain.Validate();

        // The DTO is mapped to a full entity only to take its field values; that entity is never
        // attached, and the created fields of the stored row stay untouched because they are not
        // copied.
        var updated = WageTypeMapper.FromDomainToDb(domain);
        db.Description = updated.Description;
        db.KststId = updated.KststId;
        db.CostCarrier = updated.CostCarrier;
        db.Color = updated.Color;
        db.BitmapId = updated.BitmapId;
        db.UDF1 = updated.UDF1;
        db.UDF2 = updated.UDF2;
        db.UDF3 = updated.UDF3;
        db.UDF4 = updated.UDF4;
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        return WageTypeMapper.CompiledFromDbToDto(db);
    }

    public async Task DeleteAsync(string wageType)
    {
        var trimmed = wageType.Trim();
        var db = await beasContext.WageTypes.FirstOrDefaultAsync(x => x.WageType == trimmed);
        if (db is null)
        {
            throw new EntityNotFoundException("WAGE_TYPE", trimmed);
        }

        // This runs after the existence check, so a missing key reports not-found, and before
        // Remove, so nothing is deleted while references remain.
        await EnsureNotReferencedAsync(trimmed);

        beasContext.WageTypes.Remove(db);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Prüft die bekannten Referenzen auf <paramref name="wageType"/> und wirft,
    /// sobald die Lohnart noch verwendet wird.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string wageType)
    {
        // Tables are checked one at a time and the method stops at the first hit, so the exception
        // names only one referencing table even if several use the key. Absence types, attendance
        // bookings and absence bookings are matched on both of their wage type columns.
        if (await beasContext.Personnel.AnyAsync(x => x.WageType == wageType))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["PERSONNEL"]);
        }
        if (await beasContext.AttendanceStamps.AnyAsync(x => x.WageType == wageType))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["ATTENDANCE_STAMP"]);
        }
        if (await beasContext.PresenceTypes.AnyAsync(x => x.WageType == wageType))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["PRESENCE_TYPE"]);
        }
        if (await beasContext.AbsenceTypes.AnyAsync(x => x.WageType1 == wageType || x.WageType2 == wageType))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["ABSENCE_TYPE"]);
        }
        if (await beasContext.PeriodRules.AnyAsync(PeriodRuleReferences(wageType)))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["PERIOD_RULE"]);
        }
        if (await beasContext.ShiftWorkHours.AnyAsync(x => x.Wagetype == wageType))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["SHIFT"]);
        }
        if (await beasContext.AttendanceTimes.AnyAsync(x => x.WageType == wageType || x.RechWageType == wageType))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["ATTENDANCE_BOOKING"]);
        }
        if (await beasContext.AbsenceTimes.AnyAsync(x => x.WageType1 == wageType || x.WageType2 == wageType))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["ABSENCE_BOOKING"]);
        }
        if (await beasContext.PersonnelWageTypes.AnyAsync(x => x.WageType == wageType))
        {
            throw new EntityInUseException("WAGE_TYPE", [wageType], ["PERSONNEL_WAGE_TYPE"]);
        }
    }

    /// <summary>
    /// Built as an expression tree rather than a delegate, so EF Core can translate the OR over all
    /// these period rule columns into SQL inside AnyAsync. The comparison is exact, so the caller
    /// passes the key already trimmed.
    /// </summary>
    internal static Expression<Func<PeriodRuleDB, bool>> PeriodRuleReferences(string wageType)
    {
        return rule => rule.GleitzeitGrenzeWagetype == wageType
                       || rule.GleitzeitGrenze2Wagetype == wageType
                       || rule.OverloudWagetype == wageType
                       || rule.Uberstd1Wagetype == wageType
                       || rule.Uberstd2Wagetype == wageType
                       || rule.Uberstd3Wagetype == wageType
                       || rule.SaUberstd1Wagetype == wageType
                       || rule.SaUberstd2Wagetype == wageType
                       || rule.SaUberstd3Wagetype == wageType
                       || rule.SoUberstd1Wagetype == wageType
                       || rule.SoUberstd2Wagetype == wageType
                       || rule.SoUberstd3Wagetype == wageType
                       || rule.WeekUber1Wagetype == wageType
                       || rule.WeekUber2Wagetype == wageType
                       || rule.WeekUber3Wagetype == wageType
                       || rule.Zuschl1Wagetype == wageType
                       || rule.Zuschl1bWagetype == wageType
                       || rule.Zuschl2Wagetype == wageType;
    }
}
