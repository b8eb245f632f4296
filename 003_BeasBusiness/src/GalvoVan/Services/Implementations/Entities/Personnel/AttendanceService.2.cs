using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Implements <see cref="IAttendanceRepository"/> on the attendance time bookings.
///
/// Create/update re-resolve the day-effective values (shift, period rule, wage type, duration) through
/// <see cref="AttendanceEffectiveValueResolver"/>.
/// Delete and recalculation reset, re-apply and rewrite the existing rows of a person or a date range
/// without changing their bookings. Every write rewrites the person's roster days through
/// <see cref="FdcRosterWriter"/>.
/// </summary>
public class AttendanceService : IAttendanceRepository
{
    /// <summary>
    /// Maximum booking window accepted by one recalculation.
    /// </summary>
    internal const int MaxRecalculationPeriodDays = 62;

    private readonly BeasDbContext beasContext;

    public AttendanceService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<List<AttendanceDto>> GetByPersonAsync(string persId)
    {
        // trimmed equality instead of StartsWith — a prefix match would pull bookings of other persons too.
        var trimmed = persId.Trim();
        var rows = await beasContext.AttendanceTimes.AsNoTracking()
            .Where(x => x.PersId != null && x.PersId.Trim() == trimmed)
            .ToListAsync();

        // The three display tables are loaded once per call and shared by every returned booking.
        var shifts = await ShiftDisplayByKey();
        var periodRules = await PeriodRuleDisplayByKey();
        var wageTypes = await WageTypeDisplayByKey();

        return rows.OrderByDescending(db => db.VonDat).Select(db => AttendanceMapper.ToDto(
            db,
            Resolve(shifts, db.RechSchichtId),
            Resolve(periodRules, db.RechStdRglId),
            Resolve(wageTypes, db.RechWageType))).ToList();
    }

    public async Task<AttendanceDto?> GetByKeyAsync(double buchNrId)
    {
        var db = await beasContext.AttendanceTimes.AsNoTracking().FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);
        // A missing booking gives null here, whereas update and delete throw KeyNotFoundException.
        if (db == null)
        {
            return null;
        }

        var shift = Resolve(await ShiftDisplayByKey(), db.RechSchichtId);
        var periodRule = Resolve(await PeriodRuleDisplayByKey(), db.RechStdRglId);
        var wageType = Resolve(await WageTypeDisplayByKey(), db.RechWageType);

        return AttendanceMapper.ToDto(db, shift, periodRule, wageType);
    }

    public async Task<AttendanceDto> CreateAsync(AttendanceDto dto, string currentUser)
    {
        var domain = AttendanceMapper.FromDtoToDomain(dto);
        domain.PersId = domain.PersId.Trim();
        domain.Validate();
        // The lock check uses the requested booking day, before any number is drawn or row is
        // built, so a locked period leaves the table untouched.
        await PayrollLockGuard.EnsureNotLockedAsync(beasContext, domain.PersId, domain.VonDat);

        var maxId = await beasContext.AttendanceTimes.AnyAsync()
            ? await beasContext.AttendanceTimes.MaxAsync(x => x.BuchNrId)
            : 0;
        // The new booking number is one above the highest stored number, or 1 on an empty table;
        // it is read before the insert, so two creates running at once can derive the same number.
        var buchNrId = maxId + 1;

        var now = DateTime.Now;
        AttendanceTimeDB db = new AttendanceTimeDB
        {
            BuchNrId = buchNrId,
            PersId = domain.PersId,
            Geaendert = "M",
            OrginalZeit = "Manuell eingetragen",
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };
        AttendanceMapper.ApplyFields(domain, db);
        await ApplyEffectiveValuesAsync(db);

        beasContext.AttendanceTimes.Add(db);
        await beasContext.SaveChangesAsync();
        // The roster day is the valuation date when one is set, otherwise the booking date,
        // matching the day payroll reads.
        await new FdcRosterWriter(beasContext).RewriteDaysAsync(domain.PersId, [db.BewertungDat ?? db.VonDat]);
        // Re-reads the stored row so the returned DTO carries the resolved display texts.
        return (await GetByKeyAsync(buchNrId))!;
    }

    public async Task<AttendanceDto> UpdateAsync(double buchNrId, AttendanceDto dto, string currentUser)
    {
        var db = await beasContext.AttendanceTimes.FirstOrDefaultAsync(x => x.BuchNrId == buchNrId) ??
            throw new KeyNotFoundException($"Attendance booking '{buchNrId}' not found.");

        // the booking's person is read-only: it is taken from the database, not from the client.
        dto.PersId = (db.PersId ?? string.Empty).Trim();
        var domain = AttendanceMapper.FromDtoToDomain(dto);
        domain.Validate();
        // both the current day and a requested day change lie in a possibly frozen period and must be free.
        await PayrollLockGuard.EnsureNotLockedAsync(beasContext, dto.PersId, db.VonDat, domain.VonDat);

        // Captured before ApplyFields overwrites the row, so a booking moved to another day still
        // has its former roster day rewritten.
        var oldDay = (db.BewertungDat ?? db.VonDat).Date;
        AttendanceMapper.ApplyFields(domain, db);
        await ApplyEffectiveValuesAsync(db);
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();
        // rewrite both the old and the new day of the person.
        await new FdcRosterWriter(beasContext).RewriteDaysAsync(dto.PersId, [oldDay, (db.BewertungDat ?? db.VonDat).Date]);
        return (await GetByKeyAsync(buchNrId))!;
    }

    public async Task DeleteAsync(double buchNrId)
    {
        var db = await beasContext.AttendanceTimes.FirstOrDefaultAsync(x => x.BuchNrId == buchNrId) ??
            throw new KeyNotFoundException($"Attendance booking '{buchNrId}' not found.");

        // Checked before the key is trimmed and before removal, so a locked period throws and the
        // booking stays.
        await PayrollLockGuard.EnsureNotLockedAsync(beasContext, db.PersId ?? string.Empty, db.VonDat);
        var persId = (db.PersId ?? string.Empty).Trim();
        // Taken before Remove, since the row's values are needed afterwards to rewrite the vacated
        // roster day.
        var valuationDay = (db.BewertungDat ?? db.VonDat).Date;

        beasContext.AttendanceTimes.Remove(db);
        // Saved first so the roster rewrite no longer finds the deleted booking.
        await beasContext.SaveChangesAsync();
        await new FdcRosterWriter(beasContext).RewriteDaysAsync(persId, [valuationDay]);
    }

    /// <summary>
    /// Re-runs the duration and wage calculation for a person (empty string = every active person) over a
    /// booking-date range. Existing bookings are changed in place — no new entries are created — and each
    /// person's roster days are rewritten. Returns the number of recalculated bookings.
    /// </summary>
    public async Task<int> RecalculateAsync(string persId, DateTime fromDate, DateTime toDate)
    {
        if (fromDate.Date > toDate.Date)
        {
            throw new ValidationException("The start date must not be after the end date.");
        }
        // The span is counted between the dates, so 62 days means 63 calendar days inclusive; a
        // 1-to-31 January range gives 30 and passes.
        if ((toDate.Date - fromDate.Date).TotalDays > MaxRecalculationPeriodDays)
        {
            throw new ValidationException($"The maximum period is {MaxRecalculationPeriodDays} days.");
        }

        var trimmedPersId = (persId ?? string.Empty).Trim();
        if (trimmedPersId != string.Empty)
        {
            return await RecalculatePersonAsync(trimmedPersId, fromDate, toDate);
        }

        // A person whose Aktiv flag is null counts as active; only people with some other value
        // are skipped.
        var personIds = await beasContext.Personnel.AsNoTracking()
            .Where(x => x.Aktiv == null || x.Aktiv == 1)
            .Select(x => x.PersId)
            .ToListAsync();
        var total = 0;
        foreach (var id in personIds)
        {
            // Keys are trimmed here as well, because the booking query compares against trimmed
            // stored keys.
            total += await RecalculatePersonAsync(id.Trim(), fromDate, toDate);
            // bound the change tracker per person — tracking the bookings of the whole workforce
            // would otherwise exhaust memory.
            beasContext.ChangeTracker.Clear();
        }
        return total;
    }

    public async Task<int> RecalculatePersonAsync(string persId, DateTime fromDate, DateTime toDate)
    {
        persId = persId.Trim();
        // The end date is inclusive: the window runs up to midnight of the following day, so
        // bookings with a time on the last day are included.
        var windowEnd = toDate.Date.AddDays(1);
        var rows = await beasContext.AttendanceTimes
            .Where(x => x.PersId != null && x.PersId.Trim() == persId && x.VonDat >= fromDate.Date && x.VonDat < windowEnd)
            .ToListAsync();
        if (rows.Count > 0)
        {
            // one window load for all bookings instead of one per booking.
            var resolver = await BuildResolverAsync(persId, rows.Min(x => x.VonDat).Date, rows.Max(x => x.VonDat).Date);
            foreach (var db in rows)
            {
                resolver.Apply(db);
            }
            // Saved before the roster rewrite so the writer sees the recalculated values.
            await beasContext.SaveChangesAsync();
        }
        // rewrite even an empty range — the write removes the days e.g. after the last booking of a period was deleted.
        await new FdcRosterWriter(beasContext).RewriteDaysAsync(persId, FdcRosterWriter.DayRange(fromDate, toDate));
        return rows.Count;
    }

    /// <summary>
    /// Sets the day-effective values of one booking through the shared <see cref="FdcDataSetLoader"/> +
    /// <see cref="AttendanceEffectiveValueResolver"/> path that the recalculation uses as well.
    /// </summary>
    private async Task ApplyEffectiveValuesAsync(AttendanceTimeDB db)
    {
        var trimmedPersId = (db.PersId ?? string.Empty).Trim();
        // The resolver window is the booking date alone, the same date the payroll lock check
        // used.
        var day = db.VonDat.Date;
        var resolver = await BuildResolverAsync(trimmedPersId, day, day);
        resolver.Apply(db);
    }

    /// <summary>
    /// Loads every table the resolver needs for one person and an inclusive date window — one load
    /// per person and range instead of one per booking.
    /// </summary>
    private async Task<AttendanceEffectiveValueResolver> BuildResolverAsync(string trimmedPersId, DateTime minDay, DateTime maxDay)
    {
        var loader = await FdcDataSetLoader.LoadAsync(beasContext, trimmedPersId, minDay, maxDay);
        return loader.CreateResolver();
    }

    private async Task<Dictionary<string, (string? Bez, string? BitmapId)>> ShiftDisplayByKey()
    {
        var rows = await beasContext.ShiftDefinitions.AsNoTracking()
            .Select(s => new { Key = s.SchichtId, s.Bez, s.BitmapId }).ToListAsync();
        // Duplicate keys that differ only in padding collapse into one entry; the first row wins.
        return rows.GroupBy(s => s.Key.Trim()).ToDictionary(g => g.Key, g => (g.First().Bez?.Trim(), g.First().BitmapId?.Trim()));
    }

    private async Task<Dictionary<string, (string? Bez, string? BitmapId)>> PeriodRuleDisplayByKey()
    {
        var rows = await beasContext.PeriodRules.AsNoTracking()
            .Select(p => new { Key = p.StdRglId, p.Bez, p.BitmapId }).ToListAsync();
        return rows.GroupBy(p => p.Key.Trim()).ToDictionary(g => g.Key, g => (g.First().Bez?.Trim(), g.First().BitmapId?.Trim()));
    }

    private async Task<Dictionary<string, (string? Description, string? BitmapId)>> WageTypeDisplayByKey()
    {
        var rows = await beasContext.WageTypes.AsNoTracking()
            .Select(w => new { Key = w.WageType, w.Description, w.BitmapId }).ToListAsync();
        return rows.GroupBy(w => w.Key.Trim()).ToDictionary(g => g.Key, g => (g.First().Description?.Trim(), g.First().BitmapId?.Trim()));
    }

    private static (string? Bez, string? BitmapId) Resolve(Dictionary<string, (string? Bez, string? BitmapId)> display, string? key) =>
        key != null && display.TryGetValue(key.Trim(), out var entry) ? entry : (null, null);
}
