/*
 * Names one BOM line of a work order position for pre-assignment. The ranges reject a WorkOrderId
 * of zero or below but accept 0 for both other ids.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Reservation.WoReservation;

public class WoPreAssignLineKeyDto
{
    [Range(1, int.MaxValue)]
    public required int WorkOrderId { get; set; }

    [Range(0, int.MaxValue)]
    public required int WorkOrderPositionId { get; set; }

    [Range(0, int.MaxValue)]
    public required int BomLineId { get; set; }
}
