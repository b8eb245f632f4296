using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Reservation.WoReservation;

/// <summary>
/// Lines must contain at least one key, so an empty request fails validation. PriorityWarehouseCode
/// is limited to 20 characters, the same width as WhsCode on reservation lines.
/// </summary>
public class WoPreAssignRequestDto
{
    [Required]
    [MinLength(1)]
    public required IReadOnlyList<WoPreAssignLineKeyDto> Lines { get; set; }

    [StringLength(20)]
    public string? PriorityWarehouseCode { get; set; }

    /// <summary>
    ///     Optional anchor for the SAP <c>DocEntry</c> of every freshly
    ///     created <c>BEAS_RESERVATION_LINE</c> row, so all lines of one round
    ///     share one id (matches regular reservation creation). Only needed
    ///     for forensic grouping in reports — null lets the backend pick its
    ///     own anchor.
    /// </summary>
    public int? DocEntry { get; set; }
}
