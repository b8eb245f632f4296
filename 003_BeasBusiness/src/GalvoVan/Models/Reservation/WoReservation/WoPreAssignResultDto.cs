namespace BeasBusiness.Models.Reservation.WoReservation;

/// <summary>
///     Response of the WO pre-assign batch round. Per-line results are the
///     authoritative success/conflict/blocked payload; the aggregate counters
///     are a convenience for the UI summary chip and avoid the round-trip
///     through the still-open transaction.
/// </summary>
public class WoPreAssignResultDto
{
    public required IReadOnlyList<WoPreAssignLineResultDto> Lines { get; set; }

    /// <summary>
    ///     Number of reservations actually persisted across the batch — the
    ///     same value <c>ReservationOperation.CreateReservation</c> returns.
    /// </summary>
    public required int AllocationCount { get; set; }

    /// <summary>
    ///     Anchor <c>DocEntry</c> written onto every new reservation row of
    ///     this round. Equals the one passed in <c>WoPreAssignRequestDto</c>
    ///     if set, otherwise the backend-picked anchor — surface it so the
    ///     frontend can log/display the round id.
    /// </summary>
    public required int DocEntry { get; set; }

    /// <summary>
    ///     True when some batch numbers could not be assigned in this round.
    /// </summary>
    public required bool NotAssignedBatchNumbers { get; set; }
}
