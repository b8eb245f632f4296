using BeasBusiness.Models.AvailableToPromise;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Read repository for the Available-to-Promise analysis stored procedures
/// (<c>BEAS.usp_GetAvailableToPromise&lt;Daily|Weekly|Monthly&gt;</c>). Same transport as
/// the sibling capacity-planning analyses — executed on the latest BEAS backend via
/// <c>ISqlJsonService</c> — but a distinct procedure path at every tier (Command Center,
/// SOP and Shop Floor), so the executor is identified by name rather than blast radius.
/// </summary>
public interface IAvailableToPromiseRepository
{
	/// <summary>
	/// Executes the terminal ATP procedure for the query's horizon and returns its raw JSON
	/// payload. Pure transport — forwards <see cref="AvailableToPromiseQuery.HorizonId"/> to
	/// the stored procedure without interpreting, clamping or defaulting it; a null horizon
	/// resolves to the procedure's DAILY horizon.
	/// </summary>
	Task<string> GetAnalysisAsync(AvailableToPromiseQuery query, CancellationToken ct);

	/// <summary>
	/// Returns the "Take working days only" setting (<c>VariableID = 250</c>); false when
	/// the variable row is absent, zero or empty. When on, the weekly/monthly horizons
	/// average the daily availability over MON..FRI only before rounding; the daily horizon
	/// is unaffected and the average stays rounded DOWN to whole units.
	/// </summary>
	Task<bool> GetOnlyWorkingDaysAsync(CancellationToken ct);
}
