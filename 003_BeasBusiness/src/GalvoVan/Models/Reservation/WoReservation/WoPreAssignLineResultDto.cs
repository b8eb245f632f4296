namespace BeasBusiness.Models.Reservation.WoReservation;

/// <summary>
///     One row response of the WO pre-assign per-line explainer. Same
///     decision as the batch round, but scoped to a single component — see
///     <see cref="WoPreAssignOutcome"/> for the outcome matrix.
/// </summary>
public class WoPreAssignLineResultDto
{
    public required int WorkOrderId { get; set; }
    public required int WorkOrderPositionId { get; set; }
    public required int BomLineId { get; set; }

    /// <summary>
    ///     Component item code. Resolved server-side; null only when the BOM
    ///     line points to a missing item (defensive — UI treats as "?").
    /// </summary>
    public string? ItemCode { get; set; }

    /// <summary>
    ///     Item inventory UoM. Null when the item has none recorded.
    /// </summary>
    public string? UnitOfMeasure { get; set; }

    /// <summary>
    ///     Total component quantity demanded by the position's Bom quantity.
    /// </summary>
    public required decimal Required { get; set; }

    /// <summary>
    ///     Quantity actually reserved on success (= <see cref="Required"/>);
    ///     0 when blocked.
    /// </summary>
    public required decimal Allocated { get; set; }

    /// <summary>
    ///     <see cref="Required"/> − <see cref="Allocated"/>; 0 when success.
    /// </summary>
    public required decimal Shortage { get; set; }

    public required WoPreAssignOutcome Outcome { get; set; }

    /// <summary>
    ///     Optional machine-readable reason (e.g. "binLocked",
    ///     "rfidBlocked"). Null for soft consumes and successes.
    /// </summary>
    public string? ReasonKey { get; set; }
}
