namespace BeasBusiness.Models.Reservation.WoReservation;

/// <summary>
/// Per-component outcome of a work-order pre-assign (<c>POST workOrders/reservations/preAssign</c>).
/// </summary>
public enum WoPreAssignOutcome
{
    /// <summary>The full gap was reserved against available stock.</summary>
    Reserved,

    /// <summary>Part of the gap was reserved; the rest stayed short.</summary>
    PartiallyReserved,

    /// <summary>No available stock left — nothing reserved.</summary>
    NotCovered,

    /// <summary>No open gap for this component (fully delivered or already reserved).</summary>
    NothingOpen,

    /// <summary>
    /// The component has <c>IssueMethod = 'M'</c> (backflush) and nothing was manually
    /// issued yet — pre-assigning would block the backflush.
    /// </summary>
    SkippedManualIssue,

    /// <summary>
    /// One of the component's batch/serial lines has no batch-number assignment, so
    /// there is no stock row for the warehouse to reserve against — the sync would
    /// only move the batch-assign gap onto an unresolved description line.
    /// </summary>
    SkippedBatchNumbersNotAssigned,
}
