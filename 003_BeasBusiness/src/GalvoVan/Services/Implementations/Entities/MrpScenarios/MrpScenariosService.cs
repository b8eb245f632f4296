/*
 * Reads, creates, updates, copies and deletes MRP scenarios through the EF context, and answers
 * the period layout and planning-end questions the scenario dialogs ask. Create and update follow
 * one path: validate the dto, resolve the planning end against the plant calendar, prune the stock
 * warehouse list, map onto the entity, store the end-date preview, save, and re-read through Get.
 * Every method that returns a scenario re-reads it through Get after saving, so callers get the
 * same projection that list queries return. Deletion checks the standard-scenario system setting
 * first, then removes the scenario's child rows before the scenario itself. Today's date comes
 * from the injected TimeProvider, so calendar results follow whatever clock is supplied.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.MrpScenario;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpResource;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.MrpWorkOrderLink;
using BeasBusiness.Models.System;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Mrp;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MrpScenarios
{
    public partial class MrpScenariosService(BeasDbContext beasContext, ISystemSettingsRepository systemSettings, TimeProvider timeProvider) : IMrpScenariosRepository
    {

        /// <summary>
        /// Untracked query projected by the mapper's expression; because it stays an IQueryable,
        /// filters such as the ones in GetByKeyAsync and after each save are translated into the
        /// database query.
        /// </summary>
        public IQueryable<MrpScenarioDto> Get()
        {
            return beasContext.MrpScenarios
                .AsNoTracking()
                .Select(MrpScenarioMapper.FromDbToDto);
        }
        // The standard scenario is the one MRP planning runs when the caller names no scenario.
        // It is protected: it can be edited but not deleted.
        private const string StandardScenarioVariable = "mrp_std";

        // Horizon of a scenario created from scratch: the ERP standard creation dialog.
        private const int NewScenarioPlanningDays = 60;

        // Upper bound of the planning end, in workdays.
        private const int MaxPlanningEndDays = 3650;

        // Highest period base code: days (0), weeks (1), months (2).
        private const int MaxProposalBase = 2;

        // Maximum length of MRP_SCENARIO.DESCRIPTION.
        private const int DescriptionLength = 80;

        /// <summary>
        /// Separator of the warehouse code lists stored in WarehouseCodes and
        /// ReplenishmentWarehouseCodes.
        /// </summary>
        private const char WarehouseListSeparator = ',';

        /// <summary>
        /// Yields null when no scenario has the id, rather than throwing.
        /// </summary>
        public Task<MrpScenarioDto?> GetByKeyAsync(int id) => Get()
            .FirstOrDefaultAsync(x => x.Id == id);

        // ERP12: the result list sizes its columns from the scenario's date range, so the
        // periods are answered separately, from the scenario itself.
        public async Task<MrpScenarioPeriodsDto?> GetPeriodsAsync(int id)
        {
            // Read untracked and unprojected, because the 18 period columns are needed and the dto
            // projection is not; a missing id yields null.
            MrpScenarioDB? scenario = await beasContext.MrpScenarios.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
            if (scenario == null)
                return null;
            // The From, To and Title arrays are parallel, 18 entries each, so the same index
            // addresses one period in all three.
            DateTime?[] from = [scenario.PeriodFrom1, scenario.PeriodFrom2, scenario.PeriodFrom3,
                scenario.PeriodFrom4, scenario.PeriodFrom5, scenario.PeriodFrom6, scenario.PeriodFrom7,
                scenario.PeriodFrom8, scenario.PeriodFrom9, scenario.PeriodFrom10, scenario.PeriodFrom11,
                scenario.PeriodFrom12, scenario.PeriodFrom13, scenario.PeriodFrom14, scenario.PeriodFrom15,
                scenario.PeriodFrom16, scenario.PeriodFrom17, scenario.PeriodFrom18];
            DateTime?[] to = [scenario.PeriodTo1, scenario.PeriodTo2, scenario.PeriodTo3,
                scenario.PeriodTo4, scenario.PeriodTo5, scenario.PeriodTo6, scenario.PeriodTo7,
                scenario.PeriodTo8, scenario.PeriodTo9, scenario.PeriodTo10, scenario.PeriodTo11,
                scenario.PeriodTo12, scenario.PeriodTo13, scenario.PeriodTo14, scenario.PeriodTo15,
                scenario.PeriodTo16, scenario.PeriodTo17, scenario.PeriodTo18];
            string?[] titles = [scenario.OrderProposalTitle1, scenario.OrderProposalTitle2, scenario.OrderProposalTitle3,
                scenario.OrderProposalTitle4, scenario.OrderProposalTitle5, scenario.OrderProposalTitle6, scenario.OrderProposalTitle7,
                scenario.OrderProposalTitle8, scenario.OrderProposalTitle9, scenario.OrderProposalTitle10, scenario.OrderProposalTitle11,
                scenario.OrderProposalTitle12, scenario.OrderProposalTitle13, scenario.OrderProposalTitle14, scenario.OrderProposalTitle15,
                scenario.OrderProposalTitle16, scenario.OrderProposalTitle17, scenario.OrderProposalTitle18];
            // A null calculation mode or week flag is reported as 0.
            return new MrpScenarioPeriodsDto
            {
                OrderRecommendationBy = scenario.OrderProposalCalculate ?? 0,
                ShowWeeks = scenario.ShowWeeks ?? 0,
                Periods = from.Select((from, index) => new MrpScenarioPeriodDto
                {
                    Index = index + 1,
                    From = from,
                    To = to[index],
                    Title = string.IsNullOrWhiteSpace(titles[index]) ? null : titles[index]!.Trim(),
                }).ToList()
            };
        }

        // ERP11: the standard creation dialog opens with a horizon of 60 workdays, counted on
        // the plant work calendar, and its end date computed from it.
        public async Task<MrpScenarioDto> GetDefaultsAsync(CancellationToken ct)
        {
            // The end date depends on today and on the calendar rows, so it is recomputed on each
            // call instead of being stored.
            DateOnly endDate = await MrpPlanningEndCalendar.AddWorkdaysAsync(beasContext.BeasKalenders, Today(), NewScenarioPlanningDays, ct);
            return new MrpScenarioDto
            {
                PlanningEndDays = NewScenarioPlanningDays,
                PlanningEndDate = endDate.ToDateTime(TimeOnly.MinValue),
            };
        }

        // ERP13: the planning end is resolved from field 8 or field 9 and judged against the
        // plant work calendar.
        public async Task<MrpPlanningEndDto> GetPlanningEndAsync(int? planningEndDays, DateTime? planningEndDate, CancellationToken ct)
        {
            // Either a day count or an explicit date may be supplied; the calendar helper turns
            // whichever it uses into one end date.
            DateOnly endDate = await MrpPlanningEndCalendar.ResolveEndDateAsync(beasContext.BeasKalenders, planningEndDays, planningEndDate, Today(), ct);
            DateOnly? calendarMaxDate = await MrpPlanningEndCalendar.ReadCalendarMaxDateAsync(beasContext.BeasKalenders, ct);
            // When the calendar yields no maximum date, BeyondCalendar is false and no horizon
            // limit applies.
            return new MrpPlanningEndDto
            {
                EndDate = endDate,
                CalendarMaxDate = calendarMaxDate,
                BeyondCalendar = calendarMaxDate.HasValue && endDate > calendarMaxDate.Value,
            };
        }

        /// <summary>
        /// Validation runs before any database read, so a malformed dto fails without touching the
        /// calendar; a horizon beyond the calendar then fails unless force is true.
        /// </summary>
        public async Task<MrpScenarioDto> CreateAsync(MrpScenarioDto dto, bool force = false)
        {
            Validate(dto);
            DateOnly endDate = await CheckPlanningEndAsync(dto, force);
            // The new id is the current maximum plus one, computed before the row is added.
            int nextId = await NextIdAsync();
            MrpScenarioDB newEntity = new() { Id = nextId };
            // Defaults are applied before the dto is mapped, so any field ApplyToDb sets overrides
            // its default.
            MrpScenarioMapper.ApplyNewScenarioDefaults(newEntity);
            // The stock list is pruned on the dto itself, before mapping, so the pruned value is
            // what the mapper writes.
            dto.ReplenishmentWarehouseCodes = ReplenishmentBesidePlanned(dto.WarehouseCodes, dto.ReplenishmentWarehouseCodes);
            MrpScenarioMapper.ApplyToDb(dto, newEntity);
            // Runs after mapping, so a positive day count replaces whatever date the dto carried.
            StoreEndDatePreview(newEntity, endDate);
            beasContext.MrpScenarios.Add(newEntity);
            await beasContext.SaveChangesAsync();
            // Re-read through the projection so the caller receives the stored values, defaults
            // included.
            return Get().First(x => x.Id == nextId);
        }

        public async Task<MrpScenarioDto> UpdateAsync(int id, MrpScenarioDto dto, bool force = false)
        {
            // A missing id fails with not-found before the dto is validated; the entity is
            // tracked, so the mapped changes are saved by SaveChangesAsync.
            MrpScenarioDB? dbEntity = await beasContext.MrpScenarios.FirstOrDefaultAsync(x => x.Id == id)
                ?? throw new EntityNotFoundException("MRP_SCENARIO", id);
            Validate(dto);
            DateOnly endDate = await CheckPlanningEndAsync(dto, force);
            dto.ReplenishmentWarehouseCodes = ReplenishmentBesidePlanned(dto.WarehouseCodes, dto.ReplenishmentWarehouseCodes);
            MrpScenarioMapper.ApplyToDb(dto, dbEntity);
            StoreEndDatePreview(dbEntity, endDate);
            await beasContext.SaveChangesAsync();
            return Get().First(x => x.Id == id);
        }

        // ERP17: "Copy scenario" keeps all planning settings and appends the copy suffix to the
        // description.
        public async Task<MrpScenarioDto> CopyAsync(int id, string copySuffix)
        {
            // Untracked source: the mapper builds a separate entity under the new id, and the
            // original row is left unchanged.
            MrpScenarioDB source = await beasContext.MrpScenarios.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id)
                ?? throw new EntityNotFoundException("MRP_SCENARIO", id);
            // SortId is nullable, so its maximum is null on an empty table or when no row has one,
            // and the copy then gets SortId 1.
            int nextSortId = (await beasContext.MrpScenarios.MaxAsync(x => x.SortId) ?? 0) + 1;
            int nextId = await NextIdAsync();
            MrpScenarioDB copy = MrpScenarioMapper.ToCopy(source, nextId, nextSortId, CopyDescription(source.Description, copySuffix));
            beasContext.MrpScenarios.Add(copy);
            await beasContext.SaveChangesAsync();
            return Get().First(x => x.Id == nextId);
        }

        // ERP18: the system scenario "mrp_std" is protected; deleting any other scenario
        // removes its MRP_DETAIL and MRP_RESULT rows with it.
        public async Task DeleteAsync(int id)
        {
            // Not-found is reported before the standard-scenario check, so a missing id never
            // reaches the settings lookup.
            MrpScenarioDB dbEntity = await beasContext.MrpScenarios.FirstOrDefaultAsync(x => x.Id == id)
                ?? throw new EntityNotFoundException("MRP_SCENARIO", id);
            await EnsureNotStandardScenarioAsync(id);
            // Providers without a relational database do not support ExecuteDeleteAsync or
            // database transactions, so they take the tracked path instead.
            if (!beasContext.Database.IsRelational())
            {
                await DeleteTrackedAsync(dbEntity);
                return;
            }
            // Child rows first, in one transaction, then the scenario row itself.
            await using var transaction = await beasContext.Database.BeginTransactionAsync();
            // ExecuteDeleteAsync issues the delete immediately and bypasses the change tracker; if
            // any step throws, the transaction is disposed without commit and every earlier delete
            // is rolled back.
            await beasContext.MrpWorkOrderLinks.Where(x => x.ScenarioId == id).ExecuteDeleteAsync();
            await beasContext.MrpDetails.Where(x => x.ScenarioId == id).ExecuteDeleteAsync();
            await beasContext.MrpResults.Where(x => x.ScenarioId == id).ExecuteDeleteAsync();
            await beasContext.MrpResources.Where(x => x.ScenarioId == id).ExecuteDeleteAsync();
            // The scenario row goes last, after its links, details, results and resources, so no
            // child row is left pointing at a removed scenario.
            beasContext.MrpScenarios.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
            await transaction.CommitAsync();
        }

        // Child rows are deleted first, in EF's tracked graph.
        private async Task DeleteTrackedAsync(MrpScenarioDB scenario)
        {
            int id = scenario.Id;
            // Each child set is loaded so EF can track and remove it; one SaveChangesAsync then
            // writes all removals together.
            beasContext.MrpWorkOrderLinks.RemoveRange(await beasContext.MrpWorkOrderLinks.Where(x => x.ScenarioId == id).ToListAsync());
            beasContext.MrpDetails.RemoveRange(await beasContext.MrpDetails.Where(x => x.ScenarioId == id).ToListAsync());
            beasContext.MrpResults.RemoveRange(await beasContext.MrpResults.Where(x => x.ScenarioId == id).ToListAsync());
            beasContext.MrpResources.RemoveRange(await beasContext.MrpResources.Where(x => x.ScenarioId == id).ToListAsync());
            beasContext.MrpScenarios.Remove(scenario);
            await beasContext.SaveChangesAsync();
        }

        private static void Validate(MrpScenarioDto dto)
        {
            int? days = dto.PlanningEndDays;
            // A null day count passes, because a null never matches either pattern; 3651 or -1 are
            // rejected.
            if (days is < 0 or > MaxPlanningEndDays)
            {
                throw new ArgumentException($"The planning end must lie between 0 and {MaxPlanningEndDays} workdays ahead.");
            }
            if (dto.ProposalBase is < 0 or > MaxProposalBase)
            {
                throw new ArgumentException("The period base must be days (0), weeks (1) or months (2).");
            }
            // The 18 period lengths, in period order.
            int[] lengths = PeriodLengths(dto);
            if (lengths.Any(length => length < 0))
            {
                throw new ArgumentException("A period length cannot be negative.");
            }
            // ODPOS-BORD1: an empty period is closed - the lists cannot restart past one.
            int closedGap = Enumerable.Range(0, lengths.Length - 1)
                .FirstOrDefault(n => lengths[n] == 0 && lengths[n + 1] != 0, -1);
            if (closedGap >= 0)
            {
                throw new ArgumentException($"Period {closedGap + 1} has no length, so period {closedGap + 2} cannot have one.");
            }
            // Only an exactly empty list is rejected here; a null list passes, and the stock list
            // for it is then cleared.
            if (dto.WarehouseCodes == string.Empty)
            {
                throw new LocalizedValidationException("SYSTEM.MESSAGES.ERRORS.MRP_SCENARIO_WAREHOUSE_REQUIRED", "Select at least one warehouse.");
            }
        }

        // The replenishment stock warehouses and the planned warehouses are complements: a
        // warehouse supplies stock or is planned, never both. Whatever of this save's planned
        // warehouses is also selected as a stock warehouse is dropped from the stock list.
        private static string ReplenishmentBesidePlanned(string? warehouseCodes, string? replenishmentCodes)
        {
            // With no planned warehouses, the stock list is cleared as well.
            if (string.IsNullOrWhiteSpace(warehouseCodes))
            {
                return string.Empty;
            }
            string[] planned = SplitWarehouseCodes(warehouseCodes);
            string[] stock = SplitWarehouseCodes(replenishmentCodes);
            // Codes are compared case-insensitively after trimming; for planned "01,02" and stock
            // ",02,03", only "03" survives.
            string[] stockBesidePlanned = stock.Where(code => !planned.Contains(code, StringComparer.OrdinalIgnoreCase)).ToArray();
            // When nothing was dropped, the caller's string is kept as given, spacing included.
            if (stockBesidePlanned.Length == stock.Length)
            {
                return replenishmentCodes!;
            }
            // A rebuilt list starts with the separator, so the example above yields ",03"; if
            // every stock code was planned, the result is empty.
            return stockBesidePlanned.Length == 0 ? string.Empty : WarehouseListSeparator + string.Join(WarehouseListSeparator, stockBesidePlanned);
        }

        /// <summary>
        /// Empty entries and surrounding spaces are discarded, so " ,A, B," yields A and B; null
        /// yields no codes.
        /// </summary>
        private static string[] SplitWarehouseCodes(string? codes) => (codes ?? string.Empty)
            .Split(WarehouseListSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        private static int[] PeriodLengths(MrpScenarioDto dto) => [
            dto.OrderProposalDay1, dto.OrderProposalDay2, dto.OrderProposalDay3, dto.OrderProposalDay4,
            dto.OrderProposalDay5, dto.OrderProposalDay6, dto.OrderProposalDay7, dto.OrderProposalDay8,
            dto.OrderProposalDay9, dto.OrderProposalDay10, dto.OrderProposalDay11, dto.OrderProposalDay12,
            dto.OrderProposalDay13, dto.OrderProposalDay14, dto.OrderProposalDay15, dto.OrderProposalDay16,
            dto.OrderProposalDay17, dto.OrderProposalDay18];

        // Resolves the end date and, when it lies beyond the calendar, refuses the save unless the
        // client sent ?force=true (ERP's "save despite a shorter horizon" prompt).
        private async Task<DateOnly> CheckPlanningEndAsync(MrpScenarioDto dto, bool force)
        {
            // CancellationToken.None is passed, so a save is never cancelled midway through the
            // calendar lookup.
            MrpPlanningEndDto planningEnd = await GetPlanningEndAsync(dto.PlanningEndDays, dto.PlanningEndDate, CancellationToken.None);
            if (planningEnd.BeyondCalendar && !force)
            {
                string endDate = Format(planningEnd.EndDate);
                // CalendarMaxDate is non-null here, because BeyondCalendar is true only when it
                // has a value.
                string calendarMaxDate = Format(planningEnd.CalendarMaxDate!.Value);
                throw new BusinessRuleException(
                    "MRP_SCENARIO_END_BEYOND_CALENDAR",
                    "SYSTEM.MESSAGES.ERRORS.MRP_SCENARIO_END_BEYOND_CALENDAR",
                    $"The planning end {endDate} lies beyond the factory calendar, which ends on {calendarMaxDate}.")
                {
                    Params = new Dictionary<string, object?> { ["endDate"] = endDate, ["calendarMaxDate"] = calendarMaxDate },
                    MessageParams = new Dictionary<string, object?> { ["endDate"] = endDate, ["calendarMaxDate"] = calendarMaxDate },
                };
            }
            // The resolved end date is returned so the caller can store it as the preview.
            return planningEnd.EndDate;
        }

        // When the horizon is a day count, the resolved end date is stored as its preview.
        private static void StoreEndDatePreview(MrpScenarioDB dbEntity, DateOnly endDate)
        {
            // A day count of 0 or null leaves the mapped date as given, so an explicit date is
            // kept.
            if (dbEntity.PlanningEndDays is > 0)
            {
                dbEntity.PlanningEndDate = endDate.ToDateTime(TimeOnly.MinValue);
            }
        }

        private async Task EnsureNotStandardScenarioAsync(int id)
        {
            // The setting holds the id of the standard scenario as text.
            IReadOnlyDictionary<string, string> settings = await systemSettings.GetMapAsync([StandardScenarioVariable]);
            // Compared as trimmed text against the id in invariant digits, so a setting of " 7 "
            // protects scenario 7.
            if (settings.String(StandardScenarioVariable)?.Trim() == id.ToString(global::System.Globalization.CultureInfo.InvariantCulture))
            {
                throw new BusinessRuleException("MRP_SCENARIO_IS_STANDARD", "SYSTEM.MESSAGES.ERRORS.MRP_SCENARIO_IS_STANDARD",
                    "The standard MRP scenario cannot be deleted.")
                {
                    Params = new Dictionary<string, object?> { ["key"] = id },
                };
            }
        }

        /// <summary>
        /// Yields 1 on an empty table, otherwise the highest id plus one.
        /// </summary>
        private async Task<int> NextIdAsync() => (await beasContext.MrpScenarios.AnyAsync() ? await beasContext.MrpScenarios.MaxAsync(x => x.Id) : 0) + 1;

        // ERP: the copied description is truncated to fit the column - "samples"+"(Copy)" yields
        // "samples(Copy)".
        private static string? CopyDescription(string? description, string copySuffix)
        {
            // A null description stays null and receives no suffix.
            if (description == null)
                return null;
            string trimmed = description.Trim();
            // With the 80-character column and the suffix "(Copy)", at most 74 characters of the
            // trimmed description are kept, so the result fits in 80. A suffix of 80 characters or
            // more leaves the suffix alone.
            int maxLength = Math.Max(0, DescriptionLength - copySuffix.Length);
            return (trimmed.Length > maxLength ? trimmed[..maxLength] : trimmed) + copySuffix;
        }

        // ERP11: the creation dialog's computed end date is relative to today.
        private DateOnly Today() => DateOnly.FromDateTime(timeProvider.GetLocalNow().DateTime);

        /// <summary>
        /// Invariant yyyy-MM-dd keeps the dates in the error message and its parameters identical
        /// whatever the server culture.
        /// </summary>
        private static string Format(DateOnly date) => date.ToString("yyyy-MM-dd", global::System.Globalization.CultureInfo.InvariantCulture);
    }
}
