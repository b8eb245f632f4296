using System.Data;
using System.Globalization;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.MrpCalculation;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Mrp;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Mrp;

public class MrpCalculationService : IMrpCalculationRepository
{
	/// <summary>
	/// The status a scenario holds once its calculation has finished.
	/// </summary>
	private const string FinishedStatus = "ok";

	/// <summary>
	/// Key of the setting that switches the planning-data consistency check warning on.
	/// </summary>
	private const string DataCheckVariable = "mrpcheck";

	/// <summary>
	/// The message shown when the planning-data consistency check finds problems.
	/// </summary>
	private const string DataCheckMessageId = "mrpdbchecku";

	/// <summary>
	/// The user recorded when no user is known.
	/// </summary>
	private const short FallbackUserSign = 1;

	private readonly BeasDbContext beasContext;
	private readonly ISystemSettingsRepository systemSettings;
	private readonly IMrpScenariosRepository mrpScenarios;
	private readonly IMrpRunLauncher runLauncher;

	/// <summary>
	/// Identifies the tenant the calculation runs against.
	/// </summary>
	private readonly TenantProvider tenantProvider;

	/// <summary>
	/// The current system date. Server time.
	/// </summary>
	private readonly TimeProvider timeProvider;

	public MrpCalculationService(
		BeasDbContext beasContext, ISystemSettingsRepository systemSettings,
		IMrpScenariosRepository mrpScenarios, IMrpRunLauncher runLauncher,
		TenantProvider tenantProvider, TimeProvider timeProvider)
	{
		this.beasContext = beasContext;
		this.systemSettings = systemSettings;
		this.mrpScenarios = mrpScenarios;
		this.runLauncher = runLauncher;
		this.tenantProvider = tenantProvider;
		this.timeProvider = timeProvider;
	}

	/// <summary>
	/// Reads the scenario's status, the two end-of-planning-horizon fields and the operating calendar,
	/// and reports whether a calculation may be started.
	/// </summary>
	public async Task<MrpCalculationPreflightDto> PreflightAsync(int scenarioNr, string user, CancellationToken ct)
	{
		ScenarioGuardFields scenario = await ReadScenarioAsync(scenarioNr, ct);
		return await PreflightAsync(scenario, user, ct);
	}

	/// <summary>
	/// Launches the calculation and claims the scenario. A scenario that is still being calculated, or
	/// whose last run did not finish, is refused unless <paramref name="force"/> is set. A planning end
	/// date beyond the operating calendar is always refused.
	/// </summary>
	public async Task<MrpScenarioDto> StartAsync(int scenarioNr, bool force, string user, CancellationToken ct)
	{
		ScenarioGuardFields scenario = await ReadScenarioAsync(scenarioNr, ct);
		MrpCalculationPreflightDto preflight = await PreflightAsync(scenario, user, ct);
		// With force, the running check is skipped but the calendar check and the atomic claim
		// still apply.
		if (preflight.Running && !force)
		{
			throw new InvalidOperationException(
				$"MRP scenario {scenarioNr} is still being calculated or its last run did not finish (status '{preflight.LastStatus}'). "
				+ "Start it again only if the last run did not start correctly.");
		}

		// A calendar that ends before the planning end date is a configuration problem, not a
		// transient one, so it is refused outright - never overridable by force.
		if (preflight.EndDateBeyondCalendar)
		{
			throw new ArgumentException(
				$"The planning end date {Format(preflight.EndDate)} of MRP scenario {scenarioNr} falls outside the operating calendar, "
				+ $"which ends on {Format(preflight.CalendarMaxDate!.Value)}. Extend the operating calendar before calculating.");
		}

		// Atomic claim with a status guard: two concurrent starts (double click, two browser tabs)
		// must launch at most one calculation.
		if (!await MrpRunClaim.TakeAsync(beasContext, scenarioNr, scenario.Status, ct))
		{
			throw new InvalidOperationException(
				$"MRP scenario {scenarioNr} was started by someone else a moment ago. Wait for that run to finish.");
		}
		try
		{
			// The scenario's prior status is handed to the launcher along with the tenant, so the
			// run can restore it.
			await runLauncher.StartAsync(scenarioNr, tenantProvider.GetTenantId(), scenario.Status, ct);
		}
		catch
		{
			// The run did not start - restore the status so the next start does not have to be forced.
			await MrpRunClaim.ReleaseAsync(beasContext, scenarioNr, scenario.Status);
			throw;
		}

		// Re-read rather than guess the status the run left behind.
		return await mrpScenarios.GetByKeyAsync(scenarioNr);
	}

	private async Task<MrpCalculationPreflightDto> PreflightAsync(ScenarioGuardFields scenario, string user, CancellationToken ct)
	{
		// The opt-out key depends on the user, so both settings are fetched in one call.
		string optOutVariable = await DataCheckOptOutVariableAsync(user, ct);
		IReadOnlyDictionary<string, string> settings = await systemSettings.GetMapAsync(
			[DataCheckVariable, optOutVariable]);

		bool dataCheckOn = IsTrue(settings.String(DataCheckVariable));
		// Any non-blank value counts as an opt-out, because what is stored is a date rather than a
		// flag, so the date's content is never checked.
		bool optedOut = !string.IsNullOrWhiteSpace(settings.String(optOutVariable));

		// The end date is resolved from the planning-end days or date against the operating calendar.
		DateOnly endDate = await MrpPlanningEndCalendar.ResolveEndDateAsync(
			beasContext.BeasKalenders, scenario.PlanningEndDays, scenario.PlanningEndDate, Today(), ct);
		DateOnly? calendarMax = await MrpPlanningEndCalendar.ReadCalendarMaxDateAsync(beasContext.BeasKalenders, ct);

		return new MrpCalculationPreflightDto
		{
			Running = IsRunning(scenario.Status),
			LastStatus = scenario.Status?.Trim(),
			DataCheckWarning = dataCheckOn && !optedOut,
			DataCheckOptOut = optedOut,
			EndDate = endDate,
			CalendarMaxDate = calendarMax,
			EndDateBeyondCalendar = calendarMax is { } max && endDate > max
		};
	}

	/// <summary>
	/// Records that this user does not want the planning-data check's warning any more.
	/// The value is today's date, taken from the server's clock.
	/// </summary>
	public async Task OptOutDataCheckAsync(string user, CancellationToken ct)
	{
		string variable = await DataCheckOptOutVariableAsync(user, ct);
		// Invariant culture keeps the stored date in the same form whatever the server's locale.
		string value = Today().ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
		await systemSettings.SaveAsync([new SystemSettingWriteDto { VariableId = variable, Value = value }], string.Empty);
	}

	/// <summary>
	/// <c>mrp_status</c> is "ok" once a calculation has completed. An empty status is treated as idle;
	/// any other value means a run is going or did not finish.
	/// </summary>
	internal static bool IsRunning(string? status)
	{
		string normalised = status?.Trim() ?? string.Empty;
		// A null, empty or whitespace status counts as idle, so a scenario that has never been
		// calculated can start without force. The comparison ignores case and surrounding spaces,
		// so " OK " also counts as finished.
		return normalised.Length > 0 && !normalised.Equals(FinishedStatus, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The three fields the start path needs, read in one round trip.
	/// A scenario that does not exist raises <see cref="EntityNotFoundException"/>.
	/// </summary>
	private async Task<ScenarioGuardFields> ReadScenarioAsync(int scenarioNr, CancellationToken ct)
	{
		// No tracking: only three fields are read, and nothing is written back through this
		// context.
		ScenarioGuardFields? fields = await beasContext.MrpScenarios
			.AsNoTracking()
			.Where(s => s.Id == scenarioNr)
			.Select(s => new ScenarioGuardFields
			{
				Status = s.CalculationStatus,
				PlanningEndDate = s.PlanningEndDate,
				PlanningEndDays = s.PlanningEndDays
			})
			.FirstOrDefaultAsync(ct);
		return fields ?? throw new EntityNotFoundException("MRP_SCENARIO", scenarioNr);
	}

	/// <summary>
	/// The setting key recording the user's opt-out for <see cref="DataCheckMessageId"/>.
	/// An unknown user falls back to <see cref="FallbackUserSign"/>.
	/// </summary>
	private async Task<string> DataCheckOptOutVariableAsync(string user, CancellationToken ct)
	{
		// A user code with no match gives null through the nullable projection, which triggers the
		// fallback sign.
		short? userId = await beasContext.SapUsers
			.AsNoTracking()
			.Where(u => u.UserCode == user)
			.Select(u => u.UserId)
			.FirstOrDefaultAsync(ct);
		// One key per user and message, so opting out affects only this user. Every unknown user
		// code shares the same fallback key, so an opt-out saved for one of them silences the
		// warning for all of them.
		return $"msg:{userId ?? FallbackUserSign}:{DataCheckMessageId}";
	}

	/// <summary>
	/// Accepts <c>true</c>, <c>j</c>, <c>y</c> or <c>1</c>, case-insensitively.
	/// </summary>
	private static bool IsTrue(string? value)
	{
		string? normalised = value?.Trim().ToLowerInvariant();
		// A null or blank setting is false, so the warning stays off unless the setting is
		// present.
		return normalised is "true" or "j" or "y" or "1";
	}

	/// <summary>
	/// Uses the server's local date, not UTC, so near midnight "today" follows the server's time
	/// zone.
	/// </summary>
	private DateOnly Today() => DateOnly.FromDateTime(timeProvider.GetLocalNow().DateTime);

	private static string Format(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

	/// <summary>
	/// The slice of the scenario the guards read.
	/// </summary>
	private sealed class ScenarioGuardFields
	{
		public string? Status { get; set; }

		public DateTime? PlanningEndDate { get; set; }

		public int? PlanningEndDays { get; set; }
	}
}
