/*
 * Trimmed form of a reservation line that keeps only its two-part key, the item code with an
 * optional item, the quantity and the reservation type.
 */
using BeasBusiness.Models.Item;

namespace BeasBusiness.Models.Reservation;

internal class ReservationDomain
{
    public required int DocEntry { get; set; }
    public required int LineNumber { get; set; }

    public string? ItemCode { get; set; }
    internal virtual ItemDomain? Item { get; set; }
    public decimal? Quantity { get; set; }

    public string? ReservationType { get; set; }
}
