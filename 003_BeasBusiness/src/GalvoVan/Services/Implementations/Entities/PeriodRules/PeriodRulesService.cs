/*
 * Provides create, read, update and delete access to period rule records through the injected
 * database context. Records are keyed by the StdRglId text, with surrounding spaces ignored on
 * both the argument and the stored column. On create and update, the incoming DTO is turned into a
 * domain object by PeriodRuleMapper. Blank wage type fields become null, the domain object
 * validates itself, and only then is a database entity built or updated and saved. Delete first
 * runs a fixed sequence of reference checks against other tables and refuses on the first table
 * that still points at the rule. The static reference predicates are expression trees, so each
 * comparison is translated into the database query instead of running in memory.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PeriodRule;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.PeriodRules;

public class PeriodRulesService : IPeriodRulesRepository
{
    /// <summary>
    /// Returns an untracked, deferred query projected to DTOs by the mapper's expression. Callers
    /// can add filtering or paging that still runs in the database, and nothing is read until the
    /// query is enumerated.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.PeriodRule.PeriodRuleDto> Get() => beasContext.PeriodRules.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.PeriodRule.PeriodRuleMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public PeriodRulesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Trims both the argument and the stored value, so ' R1 ' finds a row stored as 'R1  '. The
    /// comparison is otherwise exact, so case must match. Returns null when no row matches, and the
    /// read is untracked because the entity is only mapped and returned.
    /// </summary>
    public async Task<PeriodRuleDto?> GetByKeyAsync(string stdRglId)
    {
        string trimmed = stdRglId.Trim();

        PeriodRuleDB? entity = await beasContext.PeriodRules
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.StdRglId.Trim() == trimmed);

        return entity == null
            ? null
            : PeriodRuleMapper.CompiledFromDbToDto(entity);
    }

    /// <summary>
    /// Inserts a new rule under the trimmed key and stamps creator and modifier with currentUser.
    /// The duplicate check upper-cases both sides, so with 'AB' stored, a request for ' ab ' throws
    /// AlreadyExistsException with 'ab' before anything is validated or written. The DTO's key is
    /// overwritten with the trimmed value, so the stored key never carries outer spaces.
    /// </summary>
    public async Task<PeriodRuleDto> CreateAsync(PeriodRuleDto dto, string currentUser)
    {
        string trimmed = dto.StdRglId.Trim();
        string upper = trimmed.ToUpperInvariant();

        if (await beasContext.PeriodRules.AnyAsync(x => x.StdRglId.Trim().ToUpper() == upper))
            throw new AlreadyExistsException("PERIOD_RULE", trimmed);

        dto.StdRglId = trimmed;

        // Blank wage types are nulled before Validate, so both validation and the stored row see
        // null rather than an empty or space-only string.
        PeriodRuleDomain domain = PeriodRuleMapper.FromDtoToDomain(dto);
        NormalizeWageTypes(domain);
        domain.Validate();

        // One timestamp serves both the created and the modified fields, so a new row shows them
        // equal. DateTime.Now gives local time.
        DateTime now = DateTime.Now;

        PeriodRuleDB entity = PeriodRuleMapper.FromDomainToDb(domain);
        entity.CreatedTimestamp = now;
        entity.CreatedUser = currentUser;
        entity.ModifiedTimestamp = now;
        entity.ModifiedUser = currentUser;

        beasContext.PeriodRules.Add(entity);
        await beasContext.SaveChangesAsync();

        // The returned DTO is mapped from the entity after SaveChangesAsync, so it includes the
        // audit fields set above.
        return PeriodRuleMapper.CompiledFromDbToDto(entity);
    }

    /// <summary>
    /// Replaces the editable fields of an existing rule with the values from dto, keyed by the
    /// trimmed stdRglId argument. The key inside dto is overwritten with that argument, so an
    /// update cannot rename the rule. The entity is loaded with tracking, so the plain property
    /// assignments below are what SaveChangesAsync writes. Throws EntityNotFoundException if no row
    /// matches.
    /// </summary>
    public async Task<PeriodRuleDto> UpdateAsync(string stdRglId, PeriodRuleDto dto, string currentUser)
    {
        string trimmed = stdRglId.Trim();

        PeriodRuleDB? entity = await beasContext.PeriodRules
            .FirstOrDefaultAsync(x => x.StdRglId.Trim() == trimmed)
            ?? throw new EntityNotFoundException("PERIOD_RULE", trimmed);

        dto.StdRglId = trimmed;

        PeriodRuleDomain domain = PeriodRuleMapper.FromDtoToDomain(dto);
        NormalizeWageTypes(domain);
        domain.Validate();

        // The DTO goes through the same mapper, normalisation and validation chain as on create
        // and is then copied field by field. The key and the created user and timestamp are not
        // copied, so they keep their stored values.
        PeriodRuleDB source = PeriodRuleMapper.FromDomainToDb(domain);

        entity.Bez = source.Bez;
        entity.Color = source.Color;
        entity.BitmapId = source.BitmapId;

        entity.BegVorKernzt = source.BegVorKernzt;
        entity.BegWaehKernzt = source.BegWaehKernzt;
        entity.BegNachRundung = source.BegNachRundung;
        entity.EndWaehKernzt = source.EndWaehKernzt;
        entity.EndNachKernzt = source.EndNachKernzt;
        entity.EndNachGltzt = source.EndNachGltzt;
        entity.TolztBeg = source.TolztBeg;
        entity.TolztEnde = source.TolztEnde;
        entity.Urlstd = source.Urlstd;

        entity.Sperren = source.Sperren;
        entity.PauseStmp = source.PauseStmp;
        entity.HolidayWorkDay = source.HolidayWorkDay;
        entity.Locked = source.Locked;

        entity.GleitzeitGrenze = source.GleitzeitGrenze;
        entity.GleitzeitGrenze2 = source.GleitzeitGrenze2;
        entity.GleitzeitGrenzePc = source.GleitzeitGrenzePc;
        entity.GleitzeitGrenze2Pc = source.GleitzeitGrenze2Pc;
        entity.GleitzeitGrenzeWagetype = source.GleitzeitGrenzeWagetype;
        entity.GleitzeitGrenze2Wagetype = source.GleitzeitGrenze2Wagetype;

        entity.OverloudWagetype = source.OverloudWagetype;
        entity.OverloudPc = source.OverloudPc;

        entity.Uberstd1Ab = source.Uberstd1Ab;
        entity.Uberstd1Zuschlag = source.Uberstd1Zuschlag;
        entity.Uberstd1Wagetype = source.Uberstd1Wagetype;
        entity.Uberstd2Ab = source.Uberstd2Ab;
        entity.Uberstd2Zuschlag = source.Uberstd2Zuschlag;
        entity.Uberstd2Wagetype = source.Uberstd2Wagetype;
        entity.Uberstd3Ab = source.Uberstd3Ab;
        entity.Uberstd3Zuschlag = source.Uberstd3Zuschlag;
        entity.Uberstd3Wagetype = source.Uberstd3Wagetype;

        entity.SaUberstd1Ab = source.SaUberstd1Ab;
        entity.SaUberstd1Zuschlag = source.SaUberstd1Zuschlag;
        entity.SaUberstd1Wagetype = source.SaUberstd1Wagetype;
        entity.SaUberstd2Ab = source.SaUberstd2Ab;
        entity.SaUberstd2Zuschlag = source.SaUberstd2Zuschlag;
        entity.SaUberstd2Wagetype = source.SaUberstd2Wagetype;
        entity.SaUberstd3Ab = source.SaUberstd3Ab;
        entity.SaUberstd3Zuschlag = source.SaUberstd3Zuschlag;
        entity.SaUberstd3Wagetype = source.SaUberstd3Wagetype;

        entity.SoUberstd1Ab = source.SoUberstd1Ab;
        entity.SoUberstd1Zuschlag = source.SoUberstd1Zuschlag;
        entity.SoUberstd1Wagetype = source.SoUberstd1Wagetype;
        entity.SoUberstd2Ab = source.SoUberstd2Ab;
        entity.SoUberstd2Zuschlag = source.SoUberstd2Zuschlag;
        entity.SoUberstd2Wagetype = source.SoUberstd2Wagetype;
        entity.SoUberstd3Ab = source.SoUberstd3Ab;
        entity.SoUberstd3Zuschlag = source.SoUberstd3Zuschlag;
        entity.SoUberstd3Wagetype = source.SoUberstd3Wagetype;

        entity.WeekUber1Ab = source.WeekUber1Ab;
        entity.WeekUber1Zuschlag = source.WeekUber1Zuschlag;
        entity.WeekUber1Wagetype = source.WeekUber1Wagetype;
        entity.WeekUber2Ab = source.WeekUber2Ab;
        entity.WeekUber2Zuschlag = source.WeekUber2Zuschlag;
        entity.WeekUber2Wagetype = source.WeekUber2Wagetype;
        entity.WeekUber3Ab = source.WeekUber3Ab;
        entity.WeekUber3Zuschlag = source.WeekUber3Zuschlag;
        entity.WeekUber3Wagetype = source.WeekUber3Wagetype;

        entity.Zuschl1Von = source.Zuschl1Von;
        entity.Zuschl1Bis = source.Zuschl1Bis;
        entity.Zuschl1bVon = source.Zuschl1bVon;
        entity.Zuschl1bBis = source.Zuschl1bBis;
        entity.Zuschl2Von = source.Zuschl2Von;
        entity.Zuschl2Bis = source.Zuschl2Bis;
        entity.Zuschl1Pz = source.Zuschl1Pz;
        entity.Zuschl1Wagetype = source.Zuschl1Wagetype;
        entity.Zuschl1bPz = source.Zuschl1bPz;
        entity.Zuschl1bWagetype = source.Zuschl1bWagetype;
        entity.Zuschl2Pz = source.Zuschl2Pz;
        entity.Zuschl2Wagetype = source.Zuschl2Wagetype;

        // Only the modified audit fields change here. A field added to the mapper must also be
        // copied above, or updates will keep its old stored value.
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return PeriodRuleMapper.CompiledFromDbToDto(entity);
    }

    /// <summary>
    /// Loads the tracked row first, so a missing key raises EntityNotFoundException before any
    /// reference query runs. The row is then removed only if no other table still refers to the
    /// key.
    /// </summary>
    public async Task DeleteAsync(string stdRglId)
    {
        string trimmed = stdRglId.Trim();

        PeriodRuleDB? entity = await beasContext.PeriodRules
            .FirstOrDefaultAsync(x => x.StdRglId.Trim() == trimmed)
            ?? throw new EntityNotFoundException("PERIOD_RULE", trimmed);

        await EnsureNotReferencedAsync(trimmed);

        beasContext.PeriodRules.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Runs the checks one at a time in a fixed order and throws on the first hit, so the exception
    /// names only the first referring table. The order is personnel, personnel shift models,
    /// shifts, attendance times on either of two columns, then personnel day times. Both attendance
    /// checks report ATTENDANCE_BOOKING, but the second matches on RechStdRglId instead of
    /// StdRglId.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string stdRglId)
    {
        if (await beasContext.Personnel.AsNoTracking().AnyAsync(PersonnelReferences(stdRglId)))
            throw new EntityInUseException("PERIOD_RULE", new object[] { stdRglId }, new[] { "PERSONNEL" });

        if (await beasContext.PersonnelRuleWorkingTimes.AsNoTracking().AnyAsync(ShiftModelReferences(stdRglId)))
            throw new EntityInUseException("PERIOD_RULE", new object[] { stdRglId }, new[] { "PERSONNEL_SHIFT_MODEL" });

        if (await beasContext.ShiftDefinitions.AsNoTracking().AnyAsync(ShiftDefinitionReferences(stdRglId)))
            throw new EntityInUseException("PERIOD_RULE", new object[] { stdRglId }, new[] { "SHIFT" });

        if (await beasContext.AttendanceTimes.AsNoTracking().AnyAsync(AttendanceBookingReferences(stdRglId)))
            throw new EntityInUseException("PERIOD_RULE", new object[] { stdRglId }, new[] { "ATTENDANCE_BOOKING" });

        if (await beasContext.AttendanceTimes.AsNoTracking().AnyAsync(AttendanceEvaluationReferences(stdRglId)))
            throw new EntityInUseException("PERIOD_RULE", new object[] { stdRglId }, new[] { "ATTENDANCE_BOOKING" });

        if (await beasContext.PersonnelDayTimes.AsNoTracking().AnyAsync(PersonnelDayTimeReferences(stdRglId)))
            throw new EntityInUseException("PERIOD_RULE", new object[] { stdRglId }, new[] { "PERSONNEL_DAY_TIME" });
    }

    /// <summary>
    /// Each predicate trims the stored column and compares it exactly to a key the caller has
    /// already trimmed. They are internal, so other code can reuse the same matching. This one has
    /// no null test, while the ones below test the nullable column before trimming.
    /// </summary>
    internal static Expression<Func<PersonnelDB, bool>> PersonnelReferences(string stdRglId)
    {
        return person => person.StdRglId.Trim() == stdRglId;
    }

    internal static Expression<Func<PersonnelRuleWorkingTimeDB, bool>> ShiftModelReferences(string stdRglId)
    {
        return model => model.StdRglId != null && model.StdRglId.Trim() == stdRglId;
    }

    internal static Expression<Func<ShiftDefinitionDB, bool>> ShiftDefinitionReferences(string stdRglId)
    {
        return shift => shift.StdRglId != null && shift.StdRglId.Trim() == stdRglId;
    }

    internal static Expression<Func<AttendanceTimeDB, bool>> AttendanceBookingReferences(string stdRglId)
    {
        return booking => booking.StdRglId != null && booking.StdRglId.Trim() == stdRglId;
    }

    /// <summary>
    /// Matches attendance rows through their RechStdRglId column rather than StdRglId.
    /// </summary>
    internal static Expression<Func<AttendanceTimeDB, bool>> AttendanceEvaluationReferences(string stdRglId)
    {
        return booking => booking.RechStdRglId != null && booking.RechStdRglId.Trim() == stdRglId;
    }

    internal static Expression<Func<PersonnelDayTimeDB, bool>> PersonnelDayTimeReferences(string stdRglId)
    {
        return dayTime => dayTime.StdRglId != null && dayTime.StdRglId.Trim() == stdRglId;
    }

    /// <summary>
    /// Applies NullIfBlank in place to the eighteen wage type fields listed here. Values with text
    /// are kept as given, including outer spaces, so ' X ' is stored unchanged.
    /// </summary>
    private static void NormalizeWageTypes(PeriodRuleDomain domain)
    {
        domain.GleitzeitGrenzeWagetype = NullIfBlank(domain.GleitzeitGrenzeWagetype);
        domain.GleitzeitGrenze2Wagetype = NullIfBlank(domain.GleitzeitGrenze2Wagetype);
        domain.OverloudWagetype = NullIfBlank(domain.OverloudWagetype);
        domain.Uberstd1Wagetype = NullIfBlank(domain.Uberstd1Wagetype);
        domain.Uberstd2Wagetype = NullIfBlank(domain.Uberstd2Wagetype);
        domain.Uberstd3Wagetype = NullIfBlank(domain.Uberstd3Wagetype);
        domain.SaUberstd1Wagetype = NullIfBlank(domain.SaUberstd1Wagetype);
        domain.SaUberstd2Wagetype = NullIfBlank(domain.SaUberstd2Wagetype);
        domain.SaUberstd3Wagetype = NullIfBlank(domain.SaUberstd3Wagetype);
        domain.SoUberstd1Wagetype = NullIfBlank(domain.SoUberstd1Wagetype);
        domain.SoUberstd2Wagetype = NullIfBlank(domain.SoUberstd2Wagetype);
        domain.SoUberstd3Wagetype = NullIfBlank(domain.SoUberstd3Wagetype);
        domain.WeekUber1Wagetype = NullIfBlank(domain.WeekUber1Wagetype);
        domain.WeekUber2Wagetype = NullIfBlank(domain.WeekUber2Wagetype);
        domain.WeekUber3Wagetype = NullIfBlank(domain.WeekUber3Wagetype);
        domain.Zuschl1Wagetype = NullIfBlank(domain.Zuschl1Wagetype);
        domain.Zuschl1bWagetype = NullIfBlank(domain.Zuschl1bWagetype);
        domain.Zuschl2Wagetype = NullIfBlank(domain.Zuschl2Wagetype);
    }

    /// <summary>
    /// null, '' and '   ' all become null; any other string is returned as is.
    /// </summary>
    private static string? NullIfBlank(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
