using BeasBusiness.Models.Views.WoReservationDemand;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Read-side of WoReservationDemands() — per-WO-line gross requirement after demand
/// satisfaction. Read-only by design (the optimizer is the only writer).
/// </summary>
public interface IWoReservationDemandsRepository
{
	/// <summary>
	/// workOrderId is required; positionId and bomLineId narrow the result when they are non-null.
	/// </summary>
	IQueryable<WoReservationDemandDto> Get(
	    int workOrderId,
	    int? positionId,
	    int? bomLineId);
}
