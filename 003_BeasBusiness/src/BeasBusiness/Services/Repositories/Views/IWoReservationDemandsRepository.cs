/*
 * Queries the reservation demands of one work order. The position and BOM line ids are nullable,
 * but the work order id is required.
 */
using BeasBusiness.Models.Views.WoReservationDemand;

namespace BeasBusiness.Services.Repositories.Views;

public interface IWoReservationDemandsRepository
{
    IQueryable<WoReservationDemandDto> Get(int workOrderId, int? positionId, int? bomLineId);
}
