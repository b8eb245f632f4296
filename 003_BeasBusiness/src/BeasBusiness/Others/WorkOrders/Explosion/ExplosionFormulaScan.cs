using BeasBusiness.Models.WorkOrder.WorkOrderPosition;

namespace BeasBusiness.Others.WorkOrders.Explosion;

/// <summary>
/// One spot where a master still carries formula text.
///
/// <para>
/// <see cref="Master"/> is deliberately <c>object</c> rather than a specific
/// master type, so the same record can describe any kind of master.
/// </para>
/// </summary>
internal sealed record ExplosionFormulaSite(
    WorkOrderPositionDB Position,
    string Target,
    string? StructureCode,
    int PositionId,
    string? ItemCode,
    string? CaftInfo,
    object Master);

/// <summary>
/// Every formula site an explosion reached, plus whether it stopped early.
/// </summary>
/// <param name="Sites">
/// The formula sites in the order they were visited.
/// </param>
/// <param name="StoppedAt">
/// Null when the whole tree was walked; otherwise why it could not be, and
/// <see cref="Sites"/> is what had been reached until then.
/// </param>
internal sealed record ExplosionFormulaScan(
    IReadOnlyList<ExplosionFormulaSite> Sites,
    string? StoppedAt);
