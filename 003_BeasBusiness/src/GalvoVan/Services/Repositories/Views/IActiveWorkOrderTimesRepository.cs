using BeasBusiness.Models.Views.ActiveWorkOrderTime;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Currently running operator time bookings.
/// </summary>
public interface IActiveWorkOrderTimesRepository
{
	/// <summary>
	/// Queryable list of active bookings.
	/// </summary>
	IQueryable<ActiveWorkOrderTimeDto> Get();

	// Raw count of distinct operator UserIDs currently active. The Timetable page's
	// Back-end Operator service (polled every 30s) uses this to detect needless
	// sessions — when more than one BEAS user has a live booking, the timetable is
	// immediately redirected back to main menu (see Timetable.page.register.js).
	Task<int> GetDistinctOperatorsCountAsync();

	// Cancel a running operator session by its TimeBookingID (mid_id).
	// Hard-deletes the BEAS_MasterIndexedSources row; the WO position's
	// mat_begtim/mat_endtim are left as-is — the position was about to start
	// or finish on the operator's screen when this runs, and the operator
	// expects the position to come back to Ready (recomputed by the UI from
	// mat_clocktype + the absence of an active booking row).
	Task DeleteAsync(double bookingId);
}
