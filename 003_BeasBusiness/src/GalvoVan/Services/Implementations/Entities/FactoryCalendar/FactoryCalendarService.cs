/*
 * Maintains the factory calendar's day rows. It sets per-calendar capacity percentages over a date
 * range, updates single days, renumbers days by working days, stores calendar settings in system
 * settings, and previews or creates whole years. Writes that touch several rows go through
 * InTransactionAsync. Row updates branch on IsRelational: server-side ExecuteUpdate on relational
 * providers, load-modify-save otherwise. When capacity or working days may have changed, the
 * resource service recalculates capacity from today's date after the calendar writes. Day
 * numbering must be recalculated after any change to WorkingDay or after a year is inserted,
 * because each DayNumber depends on every earlier row.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.FactoryCalendar;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.Calendar;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.System;
using System.Globalization;
using System.Linq;

namespace BeasBusiness.Services.Implementations.Entities.FactoryCalendar;

/// <summary>
/// Заводской календарь: проценты мощности по календарям, нумерация рабочих
/// дней, настройки календаря и создание года. После изменений календари
/// ресурсов пересчитываются общим сервисом ресурсов.
/// </summary>
public partial class FactoryCalendarService(BeasBusiness.Data.BeasDbContext beasContext, ISystemSettingsRepository systemSettings, IResourcesRepository resourcesService) : IFactoryCalendarRepository
{
    /// <summary>
    /// No-tracking DTO projection; GetByKeyAsync and UpdateAsync read their results back through
    /// it.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Resource.FactoryCalendar.FactoryCalendarDto> Get() => beasContext.FactoryCalendars.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.FactoryCalendar.FactoryCalendarMapper.FromDbToDto);
    /// <summary>
    /// Capacity calendars are numbered 1 to 6 and map to the columns CapacityPercent through
    /// CapacityPercent6 in both SetCapacityColumn overloads.
    /// </summary>
    private const int FirstCapacityCalendar = 1;
    private const int LastCapacityCalendar = 6;
    /// <summary>
    /// Weekdays are numbered Monday = 1 to Sunday = 7, matching the DayOfWeek column. Monday is
    /// also the offset that turns a weekday number into an array index.
    /// </summary>
    private const int Monday = 1;
    private const int Sunday = 7;
    private const string DayKeyFormat = "yyyy-MM-dd";
    /// <summary>
    /// A DayTemplate whose Locked value equals this cannot be assigned to a day.
    /// </summary>
    private const int LockedDayTemplate = 1;
    /// <summary>
    /// System setting keys, read and written together with the calendar name keys in
    /// SettingVariables.
    /// </summary>
    private const string CalendarSystemVariable = "calendarsystem";
    private const string FirstWeekAnchorDayVariable = "calendarfirstmaxday";
    private const string FirstDayOfWeekVariable = "kwday";
    private const string CompanyUser = "";
    /// <summary>
    /// Fallback passed to setup.Int when reading the calendar system setting.
    /// </summary>
    private const int DefaultCalendarSystem = 1;
    private const int CalendarNameMaxLength = 40;
    /// <summary>
    /// Inclusive year range accepted by preview, holiday preset and year creation.
    /// </summary>
    private const int FirstYear = 1990;
    private const int LastYear = 2099;
    /// <summary>
    /// A year request must carry exactly this many weekday entries, index 0 being Monday.
    /// </summary>
    private const int DaysPerWeek = 7;

    /// <summary>
    /// Validates the request, then runs fourteen bulk updates: each weekday, once for normal days
    /// and once for holidays. Returns the total rows written. Example: Monday = 80, Holidays = 50
    /// sets normal Mondays to 80 and holiday Mondays to 40 in the chosen calendar column.
    /// </summary>
    public async Task<FactoryCalendarCapacityResultDto> SetCapacityAsync(FactoryCalendarCapacityRequestDto request, string currentUser)
    {
        ValidateCapacityRequest(request);

        var from = request.From.Date;
        // To is inclusive. Adding one day makes an exclusive bound, so rows stamped at any time on
        // the last date still match.
        var toExclusive = request.To.Date.AddDays(1);
        // Ordered Monday..Sunday so that weekday - Monday indexes it, e.g. Wednesday 3 → index 2.
        var weekdayPercents = new[]
        {
            request.Monday, request.Tuesday, request.Wednesday, request.Thursday,
            request.Friday, request.Saturday, request.Sunday
        };
        // One timestamp shared by every row of this call.
        var now = DateTime.Now;

        var updatedDays = 0;
        // All fourteen updates commit together. If one fails, none of them is committed.
        await InTransactionAsync(async () =>
        {
            for (int weekday = Monday; weekday <= Sunday; weekday++)
            {
                // The false pass covers days with empty Info and the true pass covers days with
                // Info set, so every day in range falls into exactly one group.
                foreach (var holiday in new[] { false, true })
                {
                    var percent = CapacityPercentFor(weekdayPercents[weekday - Monday], request.Holidays, holiday);
                    var days = beasContext.FactoryCalendars.Where(DayGroup(from, toExclusive, weekday, holiday));
                    updatedDays += await WriteCapacityAsync(days, request.Calendar, percent, now, currentUser);
                }
            }
        });

        // Runs after the transaction has committed and starts from today, not from request.From.
        await RebuildResourceCalendarsAsync(DateTime.Now.Date, currentUser);
        return new FactoryCalendarCapacityResultDto { UpdatedDays = updatedDays };
    }

    /// <summary>
    /// Процент календарного дня: праздничный день — процент праздников,
    /// взвешенный процентом дня календарной недели; обычный день — процент
    /// дня календарной недели как есть.
    /// </summary>
    internal static int CapacityPercentFor(int weekdayPercent, int holidayPercent, bool holiday) =>
        holiday
            ? (int)Math.Round(
                (decimal)weekdayPercent * holidayPercent / 100,
                MidpointRounding.AwayFromZero)
            : weekdayPercent;

    /// <summary>
    /// Предикат набора дней одной группы: дни с данным днём недели в диапазоне,
    /// праздничные (<paramref name="holiday"/>, с заполненным Info) или обычные.
    /// </summary>
    internal static global::System.Linq.Expressions.Expression<Func<FactoryCalendarDB, bool>> DayGroup(
        DateTime from,
        DateTime toExclusive,
        decimal weekday,
        bool holiday) =>
        holiday
            ? day => day.DateId >= from && day.DateId < toExclusive
                  && day.DayOfWeek == weekday && day.Info != null && day.Info != ""
            : day => day.DateId >= from && day.DateId < toExclusive
                  && day.DayOfWeek == weekday && (day.Info == null || day.Info == "");

    /// <summary>
    /// Запись столбца мощности набора дней. Реляционный провайдер обновляет
    /// строки на сервере (ExecuteUpdate). Резервный путь (InMemory) — список
    /// и обычное сохранение.
    /// </summary>
    private async Task<int> WriteCapacityAsync(IQueryable<FactoryCalendarDB> days, int calendar, int percent, DateTime now, string currentUser)
    {
        // ExecuteUpdateAsync writes on the server and returns the affected row count. It bypasses
        // the change tracker, so entities already tracked by this context keep their old values.
        if (beasContext.Database.IsRelational())
        {
            return await days.ExecuteUpdateAsync(setters =>
            {
                SetCapacityColumn(setters, calendar, percent);
                setters.SetProperty(x => x.ModifiedTimestamp, now);
                setters.SetProperty(x => x.ModifiedUser, currentUser);
            });
        }

        // Providers without ExecuteUpdate load the rows tracked, change them and save, returning
        // the loaded count.
        var rows = await days.ToListAsync();
        foreach (var row in rows)
        {
            SetCapacityColumn(row, calendar, percent);
            row.ModifiedTimestamp = now;
            row.ModifiedUser = currentUser;
        }
        await beasContext.SaveChangesAsync();
        return rows.Count;
    }

    /// <summary>
    /// Maps the calendar number to a column for the server-side update. Any number other than 1 to
    /// 5 falls to CapacityPercent6; validation limits it to 1 to 6. Keep this mapping identical to
    /// the row overload below.
    /// </summary>
    private static void SetCapacityColumn(
        Microsoft.EntityFrameworkCore.Query.UpdateSettersBuilder<FactoryCalendarDB> setters,
        int calendar,
        int percent)
    {
        switch (calendar)
        {
            case FirstCapacityCalendar:
                setters.SetProperty(x => x.CapacityPercent, percent);
                break;
            case 2:
                setters.SetProperty(x => x.CapacityPercent2, percent);
                break;
            case 3:
                setters.SetProperty(x => x.CapacityPercent3, percent);
                break;
            case 4:
                setters.SetProperty(x => x.CapacityPercent4, percent);
                break;
            case 5:
                setters.SetProperty(x => x.CapacityPercent5, percent);
                break;
            default:
                setters.SetProperty(x => x.CapacityPercent6, percent);
                break;
        }
    }

    /// <summary>
    /// Same calendar-to-column mapping applied to a tracked row for the non-relational path.
    /// </summary>
    private static void SetCapacityColumn(FactoryCalendarDB row, int calendar, int percent)
    {
        switch (calendar)
        {
            case FirstCapacityCalendar:
                row.CapacityPercent = percent;
                break;
            case 2:
                row.CapacityPercent2 = percent;
                break;
            case 3:
                row.CapacityPercent3 = percent;
                break;
            case 4:
                row.CapacityPercent4 = percent;
                break;
            case 5:
                row.CapacityPercent5 = percent;
                break;
            default:
                row.CapacityPercent6 = percent;
                break;
        }
    }

    /// <summary>
    /// All range errors are collected and thrown together, before any database work.
    /// </summary>
    private static void ValidateCapacityRequest(FactoryCalendarCapacityRequestDto request)
    {
        new FieldErrors()
            .Range(nameof(FactoryCalendarCapacityRequestDto.Calendar), request.Calendar, FirstCapacityCalendar, LastCapacityCalendar)
            .Range(nameof(FactoryCalendarCapacityRequestDto.Monday), request.Monday, 0, 100)
            .Range(nameof(FactoryCalendarCapacityRequestDto.Tuesday), request.Tuesday, 0, 100)
            .Range(nameof(FactoryCalendarCapacityRequestDto.Wednesday), request.Wednesday, 0, 100)
            .Range(nameof(FactoryCalendarCapacityRequestDto.Thursday), request.Thursday, 0, 100)
            .Range(nameof(FactoryCalendarCapacityRequestDto.Friday), request.Friday, 0, 100)
            .Range(nameof(FactoryCalendarCapacityRequestDto.Saturday), request.Saturday, 0, 100)
            .Range(nameof(FactoryCalendarCapacityRequestDto.Sunday), request.Sunday, 0, 100)
            .Range(nameof(FactoryCalendarCapacityRequestDto.Holidays), request.Holidays, 0, 100)
            .ThrowIfAny();

        // Only dates are compared, so From equal to To (a single day) is allowed. The error is
        // attached to To.
        if (request.From.Date > request.To.Date)
        {
            throw new FieldValidationException([new FieldError(nameof(FactoryCalendarCapacityRequestDto.To), FieldRule.Range) { Value = request.To }]);
        }
    }

    /// <summary>
    /// Matches the whole day, so a time part on the stored DateId does not prevent the lookup.
    /// Returns null when no row exists for that date.
    /// </summary>
    public Task<FactoryCalendarDto?> GetByKeyAsync(DateTime date)
    {
        var day = date.Date;
        var nextDay = day.AddDays(1);
        return Get().FirstOrDefaultAsync(x => x.DateId >= day && x.DateId < nextDay);
    }

    /// <summary>
    /// Loads the tracked row, validates the new values and the day template, and saves. It
    /// renumbers days if WorkingDay changed and rebuilds resource calendars if any percentage may
    /// have changed, then returns the fresh DTO.
    /// </summary>
    public async Task<FactoryCalendarDto> UpdateAsync(DateTime date, FactoryCalendarDto dto, string currentUser)
    {
        var day = date.Date;
        var nextDay = day.AddDays(1);
        // Missing day throws not found with the key formatted as yyyy-MM-dd in invariant culture.
        var db = await beasContext.FactoryCalendars
            .FirstOrDefaultAsync(x => x.DateId >= day && x.DateId < nextDay)
            ?? throw new EntityNotFoundException("CALENDAR_DAY", day.ToString(DayKeyFormat, CultureInfo.InvariantCulture));

        var domain = FactoryCalendarMapper.FromDtoToDomain(dto);
        // Domain validation runs before the template lookup, so invalid fields fail without
        // touching DayTemplates.
        domain.Validate();
        await EnsureDayTemplateUsableAsync(domain.DayPatternId, nameof(FactoryCalendarDto.DayPatternId));

        // Computed before ApplyDomainToDb overwrites db. Null to value and value to null both
        // count as changed; null to null does not.
        var workingDayChanged = db.WorkingDay is { } oldWorkingDay
            ? oldWorkingDay != domain.WorkingDay
            : domain.WorkingDay is not null;
        // WorkingDay feeds capacity too, so its change alone triggers the resource rebuild.
        var percentageChanged = workingDayChanged || CapacityChanged(db, domain);

        FactoryCalendarMapper.ApplyDomainToDb(domain, db);
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;
        // Numbering must follow the save because DayCounterQuery reads the stored rows. Both run
        // in one transaction so a failure leaves neither half applied.
        await InTransactionAsync(async () =>
        {
            await beasContext.SaveChangesAsync();
            if (workingDayChanged)
            {
                await RecalculateDayNumbersAsync();
            }
        });

        // Rebuild runs only after the calendar change has committed.
        if (percentageChanged)
        {
            await RebuildResourceCalendarsAsync(DateTime.Now.Date, currentUser);
        }

        // FirstAsync is used because the row was found and saved above.
        return await Get().FirstAsync(x => x.DateId >= day && x.DateId < nextDay);
    }

    /// <summary>
    /// Изменения календаря в одной транзакции: иначе обрыв соединения оставит
    /// нумерацию дней незавершённой. InMemory-провайдер транзакций не ведёт.
    /// </summary>
    private async Task InTransactionAsync(Func<Task> work)
    {
        // A transaction is opened only on relational providers with none active. If one is already
        // open, work runs inside it and this call neither commits nor disposes it.
        var tx = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction == null
            ? await beasContext.Database.BeginTransactionAsync()
            : null;
        // If work throws, CommitAsync is skipped and disposing the uncommitted transaction rolls
        // it back.
        try
        {
            await work();
            if (tx != null) await tx.CommitAsync();
        }
        finally
        {
            if (tx != null) await tx.DisposeAsync();
        }
    }

    /// <summary>
    /// Строка календаря для пересчёта нумерации дней.
    /// </summary>
    internal sealed class DayCounterRow
    {
        /// <summary>
        /// Projection of just the fields numbering needs, read without tracking.
        /// </summary>
        public DateTime DateId { get; set; }
        public decimal DayNumber { get; set; }
        /// <summary>
        /// Null or zero and below counts as a non-working day in DayNumberShifts.
        /// </summary>
        public decimal? WorkingDay { get; set; }
    }

    /// <summary>
    /// Диапазон дней, номера которых сдвигаются на одну дельту.
    /// </summary>
    internal sealed class DayNumberShift
    {
        /// <summary>
        /// From and To are both inclusive; ShiftDayNumbersAsync filters with &lt;= To.
        /// </summary>
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public decimal Delta { get; set; }
    }

    /// <summary>
    /// Нумерация дней (DayNumber) ведётся по рабочим дням: номер дня — число
    /// рабочих дней перед ним. Расходящиеся строки догоняются на дельту,
    /// без перезаписи всей таблицы.
    /// </summary>
    private async Task RecalculateDayNumbersAsync()
    {
        // Loads every calendar row ordered by date, since each number depends on all earlier
        // working days.
        var rows = await DayCounterQuery().ToListAsync();

        // Shifts come from one snapshot and cover disjoint date ranges, so applying them one after
        // another does not change what a later shift should add.
        foreach (var shift in DayNumberShifts(rows))
        {
            await ShiftDayNumbersAsync(shift);
        }
    }

    /// <summary>
    /// Сдвиг номеров одного диапазона дней. Реляционный провайдер делает его
    /// одним UPDATE на сервере.
    /// </summary>
    private async Task ShiftDayNumbersAsync(DayNumberShift shift)
    {
        // Copied to a local so the query captures a plain value rather than the shift object.
        var delta = shift.Delta;
        var days = beasContext.FactoryCalendars.Where(x => x.DateId >= shift.From && x.DateId <= shift.To);

        if (beasContext.Database.IsRelational())
        {
            // One UPDATE adds delta to the stored number, e.g. numbers 5, 6, 7 with delta -2
            // become 3, 4, 5.
            await days.ExecuteUpdateAsync(s => s.SetProperty(x => x.DayNumber, x => x.DayNumber + delta));
            return;
        }

        // Fallback: load tracked rows, add delta in memory, then save.
        foreach (var day in await days.ToListAsync())
        {
            day.DayNumber += delta;
        }
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Проекции строк для прохода по ним на клиенте.
    /// </summary>
    internal IQueryable<DayCounterRow> DayCounterQuery() =>
        beasContext.FactoryCalendars
            .AsNoTracking()
            .OrderBy(x => x.DateId)
            .Select(x => new DayCounterRow { DateId = x.DateId, DayNumber = x.DayNumber, WorkingDay = x.WorkingDay });

    /// <summary>
    /// Признак фиксации шаблона — колонка DayTemplate.Locked.
    /// </summary>
    internal IQueryable<int?> DayTemplateLockQuery(string dayPatternId) =>
        beasContext.DayTemplates
            .AsNoTracking()
            .Where(t => t.TagmusterId.Trim() == dayPatternId)
            .Select(t => t.Locked);

    /// <summary>
    /// Диапазоны дней, где номер отличается от нумерации по рабочим дням,
    /// по порядку — сдвиг на дельту приводит их к ней.
    /// </summary>
    internal static List<DayNumberShift> DayNumberShifts(IReadOnlyList<DayCounterRow> days)
    {
        // Walks rows in date order, comparing each DayNumber with the count of working days before
        // it, and groups consecutive rows needing the same correction. Example: WorkingDay 100, 0,
        // 100, 100 with DayNumber 1, 2, 3, 4 gives expected 0, 1, 1, 2. The deltas are -1, -1, -2,
        // -2, which makes two shifts: rows 1–2 by -1 and rows 3–4 by -2.
        var shifts = new List<DayNumberShift>();
        DayNumberShift? current = null;
        // No working days precede the first row, so it is expected to be 0.
        decimal expectedNumber = 0;

        foreach (var day in days)
        {
            var delta = expectedNumber - day.DayNumber;
            // A correct row ends the current run, so a later mismatch with the same delta starts a
            // new shift.
            if (delta == 0)
            {
                current = null;
            }
            else if (current is not null && current.Delta == delta)
            {
                // Same correction as the run so far: extend its inclusive end to this row.
                current.To = day.DateId;
            }
            else
            {
                // Delta differs from the open run, or no run is open: start a new range.
                current = new DayNumberShift { From = day.DateId, To = day.DateId, Delta = delta };
                shifts.Add(current);
            }

            // Counted after the comparison so a day's own working status affects only later days.
            // A null WorkingDay compares false.
            if (day.WorkingDay > 0)
            {
                expectedNumber++;
            }
        }

        return shifts;
    }

    /// <summary>
    /// Пересчёт календарей ресурсов — общим сервисом ресурсов.
    /// </summary>
    private Task RebuildResourceCalendarsAsync(DateTime from, string currentUser) =>
        resourcesService.RecalcCapacityBulkAsync([], from, currentUser);

    /// <summary>
    /// Шаблон дня должен существовать и не быть зафиксированным.
    /// </summary>
    private async Task EnsureDayTemplateUsableAsync(string dayPatternId, string field)
    {
        // Stored ids are trimmed before comparing; the passed id is compared as given. Only the
        // first result is checked.
        var locks = await DayTemplateLockQuery(dayPatternId).ToListAsync();
        if (locks.Count == 0)
        {
            // No matching template is reported as a missing reference on the given field.
            throw FieldValidationException.ReferenceNotFound(field, "DAY_TEMPLATE", dayPatternId);
        }
        // Any other Locked value, including null, leaves the template usable.
        if (locks[0] == LockedDayTemplate)
        {
            throw new FieldValidationException([new FieldError(field, FieldRule.Range) { Value = dayPatternId }]);
        }
    }

    /// <summary>
    /// True when any of the six capacity columns would change.
    /// </summary>
    private static bool CapacityChanged(FactoryCalendarDB db, FactoryCalendarDomain domain) =>
        db.CapacityPercent != domain.CapacityPercent ||
        db.CapacityPercent2 != domain.CapacityPercent2 ||
        db.CapacityPercent3 != domain.CapacityPercent3 ||
        db.CapacityPercent4 != domain.CapacityPercent4 ||
        db.CapacityPercent5 != domain.CapacityPercent5 ||
        db.CapacityPercent6 != domain.CapacityPercent6;

    /// <summary>
    /// Keys calendar1 to calendar6 plus the three calendar variables, fetched in a single
    /// GetMapAsync call. Add any new setting read by GetSettingsAsync here.
    /// </summary>
    private static readonly string[] SettingVariables =
    {
        CalendarNameVariable(FirstCapacityCalendar), CalendarNameVariable(2), CalendarNameVariable(3),
        CalendarNameVariable(4), CalendarNameVariable(5), CalendarNameVariable(6),
        CalendarSystemVariable, FirstWeekAnchorDayVariable, FirstDayOfWeekVariable
    };

    /// <summary>
    /// Blank calendar names come back as null, a missing calendar system as 1, and a first-week or
    /// first-day value of 0 or absent as null.
    /// </summary>
    public async Task<FactoryCalendarSettingsDto> GetSettingsAsync()
    {
        var setup = await systemSettings.GetMapAsync(SettingVariables);
        return new FactoryCalendarSettingsDto
        {
            Calendar1 = CalendarName(setup, FirstCapacityCalendar),
            Calendar2 = CalendarName(setup, 2),
            Calendar3 = CalendarName(setup, 3),
            Calendar4 = CalendarName(setup, 4),
            Calendar5 = CalendarName(setup, 5),
            Calendar6 = CalendarName(setup, 6),
            CalendarSystem = setup.Int(CalendarSystemVariable, DefaultCalendarSystem),
            FirstWeekAnchorDay = DayOfWeekOrNull(setup, FirstWeekAnchorDayVariable),
            FirstDayOfWeek = DayOfWeekOrNull(setup, FirstDayOfWeekVariable)
        };
    }

    /// <summary>
    /// Only non-null fields are written, so a null field keeps its stored value. The result is read
    /// back from storage through GetSettingsAsync.
    /// </summary>
    public async Task<FactoryCalendarSettingsDto> SaveSettingsAsync(FactoryCalendarSettingsDto dto)
    {
        // Validation throws before anything is written.
        ValidateSettings(dto);
        var settings = new List<SystemSettingWriteDto>();
        AddCalendarName(settings, FirstCapacityCalendar, dto.Calendar1);
        AddCalendarName(settings, 2, dto.Calendar2);
        AddCalendarName(settings, 3, dto.Calendar3);
        AddCalendarName(settings, 4, dto.Calendar4);
        AddCalendarName(settings, 5, dto.Calendar5);
        AddCalendarName(settings, 6, dto.Calendar6);
        AddNumber(settings, CalendarSystemVariable, dto.CalendarSystem);
        AddNumber(settings, FirstWeekAnchorDayVariable, dto.FirstWeekAnchorDay);
        AddNumber(settings, FirstDayOfWeekVariable, dto.FirstDayOfWeek);
        // All collected settings go to the repository in one call.
        await systemSettings.SaveAsync(settings, CompanyUser);
        return await GetSettingsAsync();
    }

    /// <summary>
    /// Builds the setting key for a calendar name, e.g. 3 → "calendar3".
    /// </summary>
    private static string CalendarNameVariable(int number) => $"calendar{number}";

    /// <summary>
    /// Names that are null or only whitespace read back as null; others are trimmed.
    /// </summary>
    private static string? CalendarName(IReadOnlyDictionary<string, string> setup, int number) =>
        setup.String(CalendarNameVariable(number))?.Trim() is { Length: > 0 } name ? name : null;

    /// <summary>
    /// A stored 0 or a missing value both mean the day is not set.
    /// </summary>
    private static int? DayOfWeekOrNull(IReadOnlyDictionary<string, string> setup, string variableId)
    {
        var day = setup.Int(variableId, 0);
        return day != 0 ? day : null;
    }

    /// <summary>
    /// Names are measured after trimming, so surrounding spaces do not count toward the
    /// 40-character limit.
    /// </summary>
    private static void ValidateSettings(FactoryCalendarSettingsDto dto)
    {
        new FieldErrors()
            .MaxLength(nameof(FactoryCalendarSettingsDto.Calendar1), dto.Calendar1?.Trim(), CalendarNameMaxLength)
            .MaxLength(nameof(FactoryCalendarSettingsDto.Calendar2), dto.Calendar2?.Trim(), CalendarNameMaxLength)
            .MaxLength(nameof(FactoryCalendarSettingsDto.Calendar3), dto.Calendar3?.Trim(), CalendarNameMaxLength)
            .MaxLength(nameof(FactoryCalendarSettingsDto.Calendar4), dto.Calendar4?.Trim(), CalendarNameMaxLength)
            .MaxLength(nameof(FactoryCalendarSettingsDto.Calendar5), dto.Calendar5?.Trim(), CalendarNameMaxLength)
            .MaxLength(nameof(FactoryCalendarSettingsDto.Calendar6), dto.Calendar6?.Trim(), CalendarNameMaxLength)
            .Range(nameof(FactoryCalendarSettingsDto.CalendarSystem), dto.CalendarSystem, 1, 4)
            .Range(nameof(FactoryCalendarSettingsDto.FirstWeekAnchorDay), dto.FirstWeekAnchorDay, Monday, Sunday)
            .Range(nameof(FactoryCalendarSettingsDto.FirstDayOfWeek), dto.FirstDayOfWeek, Monday, Sunday)
            .ThrowIfAny();
    }

    /// <summary>
    /// A null name is skipped and keeps the stored value; any other name is stored trimmed.
    /// </summary>
    private static void AddCalendarName(List<SystemSettingWriteDto> settings, int number, string? name)
    {
        if (name == null)
        {
            return;
        }
        settings.Add(new SystemSettingWriteDto { VariableId = CalendarNameVariable(number), Value = name.Trim() });
    }

    /// <summary>
    /// Invariant culture keeps the stored text culture-independent, e.g. 4 → "4".
    /// </summary>
    private static void AddNumber(List<SystemSettingWriteDto> settings, string variableId, int? value)
    {
        if (value is null)
        {
            return;
        }
        settings.Add(new SystemSettingWriteDto { VariableId = variableId, Value = value.Value.ToString(CultureInfo.InvariantCulture) });
    }

    /// <summary>
    /// One row per year, ordered by year, from the server-side grouping in YearFactsQuery.
    /// </summary>
    public Task<List<FactoryCalendarYearDto>> GetYearsAsync() =>
        YearFactsQuery().ToListAsync();

    /// <summary>
    /// Первый день недели, день-якорь первой недели и предпросмотр первой и
    /// последней недели года в выбранной системе.
    /// </summary>
    public FactoryCalendarYearPreviewDto PreviewYear(int year, int calendarSystem, int? firstDayOfWeek, int? firstWeekAnchorDay)
    {
        // Must run first: ResolveWeekPair dereferences the nullable days for system 4 without
        // checking them.
        WeekSystemErrors(year, calendarSystem, firstDayOfWeek, firstWeekAnchorDay).ThrowIfAny();
        var (firstDay, anchorDay) = ResolveWeekPair(calendarSystem, firstDayOfWeek, firstWeekAnchorDay);
        // The first and last weeks are those containing 1 January and 31 December of the year.
        return new FactoryCalendarYearPreviewDto
        {
            FirstDayOfWeek = firstDay,
            FirstWeekAnchorDay = anchorDay,
            FirstWeek = FactoryCalendarWeek.WeekPart(FactoryCalendarWeek.Of(new DateTime(year, 1, 1), anchorDay, firstDay)),
            LastWeek = FactoryCalendarWeek.WeekPart(FactoryCalendarWeek.Of(new DateTime(year, 12, 31), anchorDay, firstDay))
        };
    }

    public IReadOnlyList<FactoryCalendarHolidayDto> GetGermanHolidays(int year)
    {
        // Rejects years outside 1990 to 2099 before building the preset list.
        new FieldErrors()
            .Range(nameof(year), year, FirstYear, LastYear)
            .ThrowIfAny();
        return FactoryCalendarHolidays.GermanPreset(year);
    }

    /// <summary>
    /// Validates the request and its templates, refuses an existing year unless Overwrite is set,
    /// and builds the days in memory. Inside one transaction it inserts them, renumbers all days
    /// and saves the week settings, then rebuilds resource calendars.
    /// </summary>
    public async Task<FactoryCalendarYearResultDto> CreateYearAsync(FactoryCalendarYearRequestDto request, string currentUser)
    {
        ValidateYearRequest(request);
        // Each distinct template is checked once. An error is reported against the first weekday
        // index that uses it.
        var checkedTemplates = new HashSet<string>();
        for (var i = 0; i < request.Weekdays.Count; i++)
        {
            // Trimmed the same way BuildYear stores it, so the checked id matches the stored one.
            var templateId = request.Weekdays[i].DayPatternId.Trim();
            if (checkedTemplates.Add(templateId))
            {
                await EnsureDayTemplateUsableAsync(templateId, WeekdayField(i, nameof(FactoryCalendarWeekdayDto.DayPatternId)));
            }
        }

        // True if any row already lies in the requested year.
        var yearExists = await YearDaysQuery(request.Year).AnyAsync();
        if (yearExists && !request.Overwrite)
        {
            throw new AlreadyExistsException("CALENDAR_DAY", request.Year);
        }

        var (firstDayOfWeek, anchorDay) = ResolveWeekPair(request.CalendarSystem, request.FirstDayOfWeek, request.FirstWeekAnchorDay);
        // Rows are built before the transaction starts, so building errors leave the database
        // untouched.
        var days = BuildYear(request, firstDayOfWeek, anchorDay, DateTime.Now, currentUser);
        await InTransactionAsync(async () =>
        {
            await InsertYearAsync(request.Year, days, yearExists);
            await RecalculateDayNumbersAsync();
            // For systems 1 to 3 both day fields are null and are not written, so only
            // CalendarSystem changes and the stored day values stay as they were.
            await SaveSettingsAsync(new FactoryCalendarSettingsDto
            {
                CalendarSystem = request.CalendarSystem,
                FirstDayOfWeek = request.CalendarSystem == 4 ? firstDayOfWeek : null,
                FirstWeekAnchorDay = request.CalendarSystem == 4 ? anchorDay : null
            });
        });

        // Runs after the transaction so resources see the committed year.
        await RebuildResourceCalendarsAsync(DateTime.Now.Date, currentUser);
        // Days is the number of rows built, one per week id.
        return new FactoryCalendarYearResultDto { Year = request.Year, Days = days.Count };
    }

    /// <summary>
    /// Сводка календаря по годам одним запросом с группировкой на сервере.
    /// Изменённым считается день, у которого процент какого-либо календаря
    /// отличается от процента рабочего дня.
    /// </summary>
    internal IQueryable<FactoryCalendarYearDto> YearFactsQuery() => beasContext.FactoryCalendars
        .AsNoTracking()
        .GroupBy(d => d.DateId.Year)
        .Select(year => new FactoryCalendarYearDto
        {
            Year = year.Key,
            Days = year.Count(),
            HolidayDays = year.Sum(d => d.Info != null && d.Info != "" ? 1 : 0),
            ModifiedDays = year.Sum(d => d.CapacityPercent != d.WorkingDay
                || d.CapacityPercent2 != d.WorkingDay
                || d.CapacityPercent3 != d.WorkingDay
                || d.CapacityPercent4 != d.WorkingDay
                || d.CapacityPercent5 != d.WorkingDay
                || d.CapacityPercent6 != d.WorkingDay ? 1 : 0),
            LastModified = year.Max(d => d.ModifiedTimestamp)
        })
        .OrderBy(year => year.Year);

    /// <summary>
    /// Half-open range from 1 January up to, but excluding, 1 January of the next year.
    /// </summary>
    internal IQueryable<FactoryCalendarDB> YearDaysQuery(int year)
    {
        var firstDay = new DateTime(year, 1, 1);
        var nextYear = firstDay.AddYears(1);
        return beasContext.FactoryCalendars.Where(d => d.DateId >= firstDay && d.DateId < nextYear);
    }

    /// <summary>
    /// Дни года по шаблонам дней недели и праздникам. Процент — праздник,
    /// иначе день календарной недели.
    /// </summary>
    internal static List<FactoryCalendarDB> BuildYear(FactoryCalendarYearRequestDto request, int firstDayOfWeek, int anchorDay, DateTime now, string currentUser)
    {
        // One week id per day of the year; its count sets how many rows are built.
        var weekIds = FactoryCalendarWeek.YearWeekIds(request.Year, firstDayOfWeek, anchorDay);
        // ToDictionary throws on a repeated date; ValidateYearRequest rejects duplicate dates
        // first.
        var holidays = request.Holidays.ToDictionary(h => h.Date.Date);
        var firstDay = new DateTime(request.Year, 1, 1);
        var days = new List<FactoryCalendarDB>(weekIds.Count);
        for (var i = 0; i < weekIds.Count; i++)
        {
            var date = firstDay.AddDays(i);
            // The weekday number 1 to 7 picks Weekdays[weekday - 1], so index 0 is Monday.
            var weekday = FactoryCalendarWeek.IsoWeekday(date);
            var weekdaySettings = request.Weekdays[weekday - 1];
            // holiday stays null for ordinary days.
            holidays.TryGetValue(date, out var holiday);
            // A holiday's percent replaces the weekday percent outright, unlike
            // CapacityPercentFor's weighting. Example: Monday 100 with a holiday at 0 gives 0.
            var percent = holiday?.Percent ?? weekdaySettings.Percent;
            // WorkingDay and all six capacity columns start equal, so YearFactsQuery counts a
            // fresh day as unmodified.
            days.Add(new FactoryCalendarDB
            {
                DayNumber = i + 1,
                DateId = date,
                CalendarWeekId = weekIds[i],
                DayOfWeek = weekday,
                WorkingDay = percent,
                DayPatternId = weekdaySettings.DayPatternId.Trim(),
                CapacityPercent = percent,
                CapacityPercent2 = percent,
                CapacityPercent3 = percent,
                CapacityPercent4 = percent,
                CapacityPercent5 = percent,
                CapacityPercent6 = percent,
                Info = holiday?.Text.Trim() ?? "",
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            });
        }
        // Rows are returned untracked; InsertYearAsync adds them.
        return days;
    }

    /// <summary>
    /// Запись года без событий вебхуков; вставка новых дней идёт в обход
    /// AuditInterceptor. При перезаписи старый год сначала удаляется.
    /// </summary>
    private async Task InsertYearAsync(int year, List<FactoryCalendarDB> days, bool replaceExisting)
    {
        // Webhook suppression covers both the delete and the insert; audit suppression covers only
        // the insert below.
        using var noWebhooks = WebhookEventInterceptor.Suppress();
        if (replaceExisting)
        {
            // The old year is removed and saved before the new rows are added, so old and new rows
            // never coexist for the same dates.
            await DeleteYearAsync(year);
        }
        using var noAudit = AuditInterceptor.Suppress();
        beasContext.FactoryCalendars.AddRange(days);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Rows are loaded and tracked so the delete runs through SaveChanges.
    /// </summary>
    private async Task DeleteYearAsync(int year)
    {
        var toRemove = await YearDaysQuery(year).ToListAsync();
        beasContext.FactoryCalendars.RemoveRange(toRemove);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Первый день недели и день-якорь первой недели: для систем 1–3 —
    /// фиксированная пара, для системы 4 — значения из запроса.
    /// </summary>
    private static (int FirstDayOfWeek, int AnchorDay) ResolveWeekPair(int calendarSystem, int? firstDayOfWeek, int? firstWeekAnchorDay)
    {
        // Systems 1 to 3 use a fixed pair from FactoryCalendarWeek, and request values are
        // ignored.
        if (calendarSystem != 4)
        {
            return FactoryCalendarWeek.FixedPair(calendarSystem);
        }
        // Safe only after WeekSystemErrors has required both values for system 4.
        return (firstDayOfWeek!.Value, firstWeekAnchorDay!.Value);
    }

    /// <summary>
    /// Shared by PreviewYear and ValidateYearRequest. It returns the error collection without
    /// throwing so callers can add more checks.
    /// </summary>
    private static FieldErrors WeekSystemErrors(int year, int calendarSystem, int? firstDayOfWeek, int? firstWeekAnchorDay)
    {
        var errors = new FieldErrors()
            .Range(nameof(FactoryCalendarYearRequestDto.Year), year, FirstYear, LastYear)
            .Range(nameof(FactoryCalendarYearRequestDto.CalendarSystem), calendarSystem, 1, 4);
        // Only system 4 needs the caller's week days.
        if (calendarSystem != 4)
        {
            return errors;
        }
        // Both days are required and must lie between Monday and Sunday.
        return errors
            .Required(nameof(FactoryCalendarYearRequestDto.FirstDayOfWeek), firstDayOfWeek?.ToString(CultureInfo.InvariantCulture))
            .Range(nameof(FactoryCalendarYearRequestDto.FirstDayOfWeek), firstDayOfWeek, Monday, Sunday)
            .Required(nameof(FactoryCalendarYearRequestDto.FirstWeekAnchorDay), firstWeekAnchorDay?.ToString(CultureInfo.InvariantCulture))
            .Range(nameof(FactoryCalendarYearRequestDto.FirstWeekAnchorDay), firstWeekAnchorDay, Monday, Sunday);
    }

    private static void ValidateYearRequest(FactoryCalendarYearRequestDto request)
    {
        // Range with min = max = 7 demands exactly seven weekday entries.
        var errors = WeekSystemErrors(request.Year, request.CalendarSystem, request.FirstDayOfWeek, request.FirstWeekAnchorDay)
            .Range(nameof(FactoryCalendarYearRequestDto.Weekdays), request.Weekdays.Count, DaysPerWeek, DaysPerWeek);

        // Errors carry the entry index, e.g. Weekdays[0].DayPatternId for Monday.
        for (var i = 0; i < request.Weekdays.Count; i++)
        {
            var day = request.Weekdays[i];
            errors
                .Required(WeekdayField(i, nameof(FactoryCalendarWeekdayDto.DayPatternId)), day.DayPatternId)
                .MaxLength(WeekdayField(i, nameof(FactoryCalendarWeekdayDto.DayPatternId)), day.DayPatternId?.Trim(), 20)
                .Range(WeekdayField(i, nameof(FactoryCalendarWeekdayDto.Percent)), day.Percent, 0, 100);
        }

        // Holidays are compared by date only, so two entries on the same day at different times
        // count as duplicates.
        var seenHolidays = new HashSet<DateTime>();
        for (var i = 0; i < request.Holidays.Count; i++)
        {
            var holiday = request.Holidays[i];
            var dateField = HolidayField(i, nameof(FactoryCalendarHolidayDto.Date));
            errors
                .Range(dateField, holiday.Date.Year, request.Year, request.Year)
                .Required(HolidayField(i, nameof(FactoryCalendarHolidayDto.Text)), holiday.Text)
                .MaxLength(HolidayField(i, nameof(FactoryCalendarHolidayDto.Text)), holiday.Text?.Trim(), 50)
                .Range(HolidayField(i, nameof(FactoryCalendarHolidayDto.Percent)), holiday.Percent, 0, 100);
            // The first entry for a date is accepted; each later entry for that date is reported
            // as already used.
            if (!seenHolidays.Add(holiday.Date.Date))
            {
                errors.AlreadyUsed(dateField, holiday.Date.Date);
            }
        }

        // All collected errors are thrown together.
        errors.ThrowIfAny();
    }

    /// <summary>
    /// Builds indexed field names, e.g. (2, "Percent") → "Weekdays[2].Percent".
    /// </summary>
    private static string WeekdayField(int index, string property) =>
        $"{nameof(FactoryCalendarYearRequestDto.Weekdays)}[{index}].{property}";

    /// <summary>
    /// Builds holiday field names, e.g. (0, "Date") → "Holidays[0].Date".
    /// </summary>
    private static string HolidayField(int index, string property) =>
        $"{nameof(FactoryCalendarYearRequestDto.Holidays)}[{index}].{property}";
}
