/*
 * Reads MRP scenarios and their result rows from the database and shapes them into dashboard data.
 * GetScenariosAsync loads every scenario in sort order, joins per-scenario result counts in
 * memory, and maps each one to a DTO with its age, run duration and staleness flag. The result
 * loaders build filtered queries so the database does the filtering. They then trim the space
 * padding from item codes and versions so later lookups and grouping match.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.Views.MrpDashboard;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard
{
	public partial class MrpDashboardService : IMrpDashboardRepository
	{
		// An MRP run older than this is flagged stale.
		private const double StaleAfterHours = 24;
		private const int SoonWindowDays = 14;
		private const int MaxRiskItems = 300;
		private const int MaxActions = 400;
		private const int MaxOverdueSupplies = 200;
		private const int MaxPlannedOrders = 200;
		private const int MaxTimelineWeeks = 52;
		private const int MaxDrivers = 10;
		private const int WeekBuckets = 18;
		private const int NotPlannedState = 0;
		private const int HealthyState = 1;
		private const int ShortageState = 2;
		private const int BelowMinimumState = 3;
		private const int OverMaximumState = 4;
		private const string MakeProcurement = "M";

		private readonly BeasDbContext beasContext;

		public MrpDashboardService(BeasDbContext beasContext)
		{
			this.beasContext = beasContext;
		}

		public async Task<List<MrpDashboardScenarioDto>> GetScenariosAsync(CancellationToken cancellationToken)
		{
			var scenarios = await beasContext.MrpScenarios
				.AsNoTracking()
				.OrderBy(s => s.SortId)
				.ThenBy(s => s.Id)
				.ToListAsync(cancellationToken);

			// Keyed by scenario id; a scenario with no result rows has no entry and gets a
			// zero-count default below.
			var countsByScenario = await ScenarioResultCountsQuery().ToDictionaryAsync(c => c.ScenarioId, cancellationToken);
			// One timestamp is taken for the whole list so every scenario's age is measured
			// against the same instant.
			var now = DateTime.Now;

			return scenarios
				.Select(s => ToScenarioDto(
					s,
					countsByScenario.GetValueOrDefault(s.Id) ?? new ScenarioResultCounts { ScenarioId = s.Id },
					now))
				.ToList();
		}

		private static MrpDashboardScenarioDto ToScenarioDto(MrpScenarioDB scenario, ScenarioResultCounts counts, DateTime now)
		{
			// A scenario that was never calculated has no age and is treated as stale. For
			// example, a run 30 hours old gives 30 > 24, so it is stale; one exactly 24 hours old
			// is not.
			var ageHours = scenario.LastCalculation.HasValue
				? (now - scenario.LastCalculation.Value).TotalHours
				: (double?)null;

			// Duration is only known when both start and end are set, so a run still in progress
			// yields null.
			var durationSeconds = scenario.StartDate.HasValue && scenario.EndDate.HasValue
				? (scenario.EndDate.Value - scenario.StartDate.Value).TotalSeconds
				: (double?)null;

			return new MrpDashboardScenarioDto
			{
				Id = scenario.Id,
				Description = scenario.Description?.Trim(),
				CalculationStatus = scenario.CalculationStatus?.Trim(),
				LastCalculation = scenario.LastCalculation,
				StartedAt = scenario.StartDate,
				FinishedAt = scenario.EndDate,
				DurationSeconds = durationSeconds,
				AgeHours = ageHours,
				IsStale = ageHours is null || ageHours > StaleAfterHours,
				TotalLines = scenario.TotalLines ?? 0,
				MultiLevelCount = scenario.QuantityMultiLevel,
				MultiLevelTimeMs = scenario.TimeMultiLevel,
				ResourceScheduling = IsYes(scenario.ResourceScheduling),
				AutomaticCalculation = IsYes(scenario.CalculateSwitch),
				ItemFrom = scenario.ItemFrom,
				ItemTo = scenario.ItemTo,
				ItemsPlanned = counts.ItemsPlanned,
				ItemsExploded = counts.ItemsExploded,
				ItemsShortage = counts.ItemsShortage
			};
		}

		private async Task<List<ResultRow>> LoadResultsAsync(int scenarioId, IReadOnlyCollection<string> itemCodes, CancellationToken cancellationToken)
		{
			var rows = await ResultsOfItemsQuery(scenarioId, itemCodes).ToListAsync(cancellationToken);
			return Trimmed(rows);
		}

		/// <summary>
		/// MRP result for the selected items only, as a query so EF Core pushes the filter into the
		/// database instead of shipping the whole scenario.
		/// </summary>
		internal IQueryable<ResultRow> ResultsOfItemsQuery(int scenarioId, IReadOnlyCollection<string> itemCodes)
		{
			// The stored code is trimmed inside the query because padded CHAR values would not
			// equal the trimmed codes passed in. Callers must therefore pass codes without
			// trailing spaces.
			return ResultRowsQuery(scenarioId)
				.Where(r => itemCodes.Contains(r.ItemCode.Trim()));
		}

		private async Task<Dictionary<string, ResultRow>> LoadResultsByItemAsync(
			int scenarioId,
			IEnumerable<string> itemCodes,
			CancellationToken cancellationToken)
		{
			// Duplicates are removed before they reach the IN filter, and an empty list returns
			// early without a database round trip.
			var distinctCodes = itemCodes.Distinct().ToList();
			if (distinctCodes.Count == 0)
			{
				return new Dictionary<string, ResultRow>();
			}

			var results = await LoadResultsAsync(scenarioId, distinctCodes, cancellationToken);
			// Keeps one row per item code. When an item has several versions, the surviving row is
			// whichever comes first in the query's row order.
			return results
				.GroupBy(r => r.ItemCode)
				.ToDictionary(g => g.Key, g => g.First());
		}

		private async Task<List<ResultRow>> LoadAtRiskResultsAsync(int scenarioId, CancellationToken cancellationToken)
		{
			var rows = await AtRiskResultsQuery(scenarioId).ToListAsync(cancellationToken);
			return Trimmed(rows);
		}

		/// <summary>Scenario results limited to rows that need action: shortage, minimum, or maximum.</summary>
		internal IQueryable<ResultRow> AtRiskResultsQuery(int scenarioId)
		{
			// Only direct items qualify. A MinLevel or MaxLevel of 0 switches that bound off. For
			// example, balance 5 with minimum 10 is flagged, while balance 500 with maximum 0 is
			// not.
			return ResultRowsQuery(scenarioId)
				.Where(r => r.DirectItem == 1 && (
					r.Balance < 0 ||
					(r.MinLevel > 0 && r.Balance < r.MinLevel) ||
					(r.MaxLevel > 0 && r.Balance > r.MaxLevel)))
				.OrderBy(r => r.ItemCode)
				.ThenBy(r => r.ItemVersion);
		}

		/// <summary>
		/// CHAR(n) is space padded in SAP HANA, so raw reads carry trailing spaces. Trim the grouping
		/// columns that are compared or searched downstream.
		/// </summary>
		private static List<ResultRow> Trimmed(List<ResultRow> rows)
		{
			// Rows are changed in place, and the same list instance is returned.
			foreach (var row in rows)
			{
				row.ItemCode = row.ItemCode.Trim();
				row.ItemVersion = row.ItemVersion.Trim();
			}

			return rows;
		}
	}
}
