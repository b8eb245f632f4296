namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Result of a dispatch run: the refusal (None when the work order was scheduled) with its detail, the
/// earliest start and latest end of the scheduled operations, and how many positions and operations were
/// scheduled.
/// </summary>
public sealed record DispatchOutcome(
    DispatchRefusal Refusal = DispatchRefusal.None,
    string? RefusalDetail = null,
    DateTime? Start = null,
    DateTime? End = null,
    int PositionsScheduled = 0,
    int OperationsScheduled = 0)
{
    /// <summary>True when dispatch did not refuse the work order.</summary>
    public bool Scheduled => Refusal == DispatchRefusal.None;
}
