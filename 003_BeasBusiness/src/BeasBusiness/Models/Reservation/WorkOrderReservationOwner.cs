/*
 * Value-compared owner of a reservation: a work order, a position and an optional line id.
 */
namespace BeasBusiness.Models.Reservation;

public sealed record WorkOrderReservationOwner(
    int WorkOrderId,
    int PositionId,
    int? BomLineId
);
