
namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// The capacity-consequence decision of a committing position write: whether
/// it releases a position and whether it runs planning.
/// </summary>
public readonly record struct PositionCapacityDecision(bool Release, bool Plan)
{
    /// <summary>Whether the write changes a position at all.</summary>
    public bool Nothing => !Release && !Plan;
}

/// <summary>
/// The capacity consequence one committing write obtained, including the
/// refusal and its detail when the write was refused.
/// </summary>
public sealed record PositionCapacityOutcome(
    bool Released,
    bool Planned,
    DispatchRefusal Refusal,
    string RefusalDetail)
{
    /// <summary>No capacity consequence.</summary>
    public static readonly PositionCapacityOutcome None =
        new(Released: false, Planned: false, Refusal: DispatchRefusal.None, RefusalDetail: null);
}
