/*
 * Trimmed reservation line holding only the key, item, quantity and type. Item points to
 * ItemDomain rather than the ItemDB entity.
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
