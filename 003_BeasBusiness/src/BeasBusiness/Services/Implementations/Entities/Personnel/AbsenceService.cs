using BeasBusiness.Data;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.WageType;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// PERS_ZE — absence bookings. A booking is a day/time range for one person with an
/// absence reason (PERS_FA) and up to two wage types (PERS_ZA).
///
/// Every create/update/delete re-bakes the roster via FdcRosterWriter afterwards —
/// an absence inside a shift window changes the roster day, and removing a booking
/// must undo that.
/// </summary>
public class AbsenceService : IAbsenceRepository
{
    private readonly BeasDbContext beasContext;

    // Serialises booking-number allocation and insert so concurrent creates cannot pick the same number.
    private static readonly SemaphoreSlim NextIdLock = new SemaphoreSlim(1, 1);

    public AbsenceService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <inheritdoc />
    public async Task<List<AbsenceDto>> GetByPersonAsync(string persId)
    {
        // Stored PERS_ID values are compared trimmed, so padded keys still match the trimmed
        // argument.
        string trimmed = persId.Trim();
        List<AbsenceTimeDB> rows = await beasContext.AbsenceTimes
            .AsNoTracking()
            .Where(x => x.PersId != null && x.PersId.Trim() == trimmed)
            .ToListAsync();

        Dictionary<string, string> reasonNames = await ReasonNamesByKey();
        Dictionary<string, string> wageTypeNames = await WageTypeNamesByKey();

        // Sorting happens in memory after loading, newest booking first by Von.
        return rows
            .OrderByDescending(db => db.Von)
            .Select(db => Mappings.Entities.Personnel.AbsenceMapper.ToDto(
                db,
                Resolve(reasonNames, db.AbsenceReasonId),
                Resolve(wageTypeNames, db.WageType1),
                Resolve(wageTypeNames, db.WageType2)))
            .ToList();
    }

    /// <inheritdoc />
    public async Task<AbsenceDto?> GetByKeyAsync(int buchNrId)
    {
        var db = await beasContext.AbsenceTimes
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

        if (db == null)
        {
            return null;
        }

        Dictionary<string, string> wageTypeNames = await WageTypeNamesByKey();
        Dictionary<string, string> reasonNames = await ReasonNamesByKey();
        return Mappings.Entities.Personnel.AbsenceMapper.ToDto(
            db,
            Resolve(reasonNames, db.AbsenceReasonId),
            Resolve(wageTypeNames, db.WageType1),
            Resolve(wageTypeNames, db.WageType2));
    }

    /// <inheritdoc />
    public async Task<AbsenceDto> CreateAsync(AbsenceDto dto, string currentUser)
    {
        AbsenceDomain domain = Mappings.Entities.Personnel.AbsenceMapper.FromDtoToDomain(dto);
        domain.PersId = domain.PersId.Trim();

        // Validation runs on the mapped domain before the payroll lock check, so a malformed range
        // is refused without querying PERS_MLP.
        domain.Validate();

        // Payroll lock (PERS_MLP) — refuse when the month is closed.
        await PayrollLockGuard.EnsureNotLockedAsync(beasContext, domain.PersId, domain.Von, domain.Bis);

        // The row is inserted with the next free booking number ...
        int nextId;
        await NextIdLock.WaitAsync();
        try
        {
            nextId = await beasContext.AbsenceTimes.AnyAsync()
                ? await beasContext.AbsenceTimes.MaxAsync(x => x.BuchNrId) + 1
                : 1;

            // One timestamp is used for both created and modified so a fresh row shows equal values.
            DateTime now = DateTime.Now;
            var newDb = new AbsenceTimeDB
            {
                BuchNrId = nextId,
                PersId = domain.PersId,
                ZeitBeachtung = "J",
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            Mappings.Entities.Personnel.AbsenceMapper.ApplyFields(domain, newDb);
            beasContext.AbsenceTimes.Add(newDb);
            await beasContext.SaveChangesAsync();
        }
        finally
        {
            NextIdLock.Release();
        }

        // ... then its days are re-baked in the roster.
        await new FdcRosterWriter(beasContext).RewriteDaysAsync(
            domain.PersId, FdcRosterWriter.DayRange(domain.Von, domain.Bis));

        // Re-read so the returned DTO carries the resolved reason and wage type names, not only
        // the stored keys.
        return (await GetByKeyAsync(nextId))!;
    }

    /// <inheritdoc />
    public async Task<AbsenceDto> UpdateAsync(int buchNrId, AbsenceDto dto, string currentUser)
    {
        var db = await beasContext.AbsenceTimes
            .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

        if (db == null)
        {
            throw new KeyNotFoundException($"Absence booking '{buchNrId}' not found.");
        }

        // The person of a booking is never rebound — the current row's PERS_ID
        // wins, whatever is in the body.
        dto.PersId = (db.PersId ?? string.Empty).Trim();
        AbsenceDomain domain = Mappings.Entities.Personnel.AbsenceMapper.FromDtoToDomain(dto);

        domain.Validate();

        // Payroll lock (PERS_MLP) — refuse while the stored range (it may move) or new range is locked.
        await PayrollLockGuard.EnsureNotLockedAsync(
            beasContext, dto.PersId, db.Von, db.Bis, domain.Von, domain.Bis);

        // Both ranges are re-baked: the booking may have moved.
        var affectedDays = db.Von.HasValue
            ? FdcRosterWriter.DayRange(db.Von.Value, db.Bis ?? db.Von.Value).ToList()
            : new List<DateTime>();

        Mappings.Entities.Personnel.AbsenceMapper.ApplyFields(domain, db);
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();

        affectedDays.AddRange(FdcRosterWriter.DayRange(domain.Von, domain.Bis));
        await new FdcRosterWriter(beasContext).RewriteDaysAsync(dto.PersId, affectedDays);

        return (await GetByKeyAsync(buchNrId))!;
    }

    /// <inheritdoc />
    public async Task DeleteAsync(int buchNrId)
    {
        var db = await beasContext.AbsenceTimes
            .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

        if (db == null)
        {
            throw new KeyNotFoundException($"Absence booking '{buchNrId}' not found.");
        }

        // Payroll lock (PERS_MLP) — a locked month's bookings cannot be removed.
        await PayrollLockGuard.EnsureNotLockedAsync(beasContext, db.PersId ?? string.Empty, db.Von, db.Bis);

        string persId = (db.PersId ?? string.Empty).Trim();
        // Days are captured before Remove, since the entity's range is needed after the row is
        // gone.
        var affectedDays = db.Von.HasValue
            ? FdcRosterWriter.DayRange(db.Von.Value, db.Bis ?? db.Von.Value).ToList()
            : new List<DateTime>();

        beasContext.AbsenceTimes.Remove(db);
        await beasContext.SaveChangesAsync();

        // Removing the booking must undo what it baked into the roster.
        await new FdcRosterWriter(beasContext).RewriteDaysAsync(persId, affectedDays);
    }

    /// <inheritdoc />
    public async Task<int> CountWorkdaysAsync(DateTime from, DateTime to)
    {
        // Only the date part counts, so both ends are inclusive whole days: 3 May 14:00 to 5 May
        // 08:00 covers 3, 4 and 5 May.
        DateTime lo = from.Date;
        DateTime hi = to.Date;
        if (hi < lo)
        {
            return 0;
        }

        // Days with no calendar row or a null WorkPercentage are not counted, so gaps in the
        // calendar lower the result.
        return await beasContext.BeasKalenders
            .AsNoTracking()
            .CountAsync(k => k.DateId >= lo && k.DateId <= hi
                             && k.WorkPercentage > (decimal?)0);
    }

    /// <inheritdoc />
    public async Task<DateTime?> AddWorkdaysAsync(DateTime from, int workdays)
    {
        // Zero or a negative count returns the start date unchanged, even when that date is not a
        // working day in the calendar.
        if (workdays <= 0)
        {
            return from.Date;
        }

        DateTime lo = from.Date;
        // The search starts on the date of from itself, so when that day is a working day it
        // counts as the first one: from Monday with workdays 1 returns that Monday.
        List<DateTime> workingDays = await beasContext.BeasKalenders
            .AsNoTracking()
            .Where(k => k.DateId >= lo && k.WorkPercentage > (decimal?)0)
            .OrderBy(k => k.DateId)
            .Take(workdays)
            .Select(k => k.DateId)
            .ToListAsync();

        // Calendar is not populated far enough ahead — no guess.
        return workingDays.Count < workdays ? null : workingDays[workdays - 1];
    }

    private async Task<Dictionary<string, string>> ReasonNamesByKey()
    {
        var types = await beasContext.AbsenceTypes.AsNoTracking()
            .Select(a => new { a.AbsenceReasonId, a.Description })
            .ToListAsync();

        // Keys are grouped after trimming so duplicate or padded keys cannot make ToDictionary
        // throw; the first row's description wins.
        return types
            .GroupBy(a => a.AbsenceReasonId.Trim())
            .ToDictionary(g => g.Key, g => g.First().Description?.Trim());
    }

    private async Task<Dictionary<string, string>> WageTypeNamesByKey()
    {
        var types = await beasContext.WageTypes.AsNoTracking()
            .Select(w => new { w.WageType, w.Description })
            .ToListAsync();

        return types
            .GroupBy(w => w.WageType.Trim())
            .ToDictionary(g => g.Key, g => g.First().Description?.Trim());
    }

    /// <summary>
    /// A null key or one without a matching row resolves to null rather than throwing.
    /// </summary>
    private static string? Resolve(Dictionary<string, string> names, string? key) =>
        key != null && names.TryGetValue(key.Trim(), out string? name) ? name : null;
}
