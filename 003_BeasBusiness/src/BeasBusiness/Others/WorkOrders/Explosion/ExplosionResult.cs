using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

namespace BeasBusiness.Others.WorkOrders.Explosion;

/// <summary>
/// The complete set of child rows a work‑order explosion produces, plus the
/// WorkOrder state changes the run implies.
///
/// <para>
/// This carries full entities on purpose, so that derived material, operation
/// and parameter rows keep every field copied from their master data.
/// </para>
/// </summary>
internal sealed record ExplosionResult(
    IReadOnlyList<WorkOrderPositionDB> SubPositions,
    IReadOnlyList<WorkOrderMaterialDB> Materials,
    IReadOnlyList<WorkOrderRoutingDB> Operations,
    IReadOnlyList<WorkOrderPositionParameterDB> Parameters,
    bool LocksWorkOrder)
{
    /// <summary>
    /// Instantiated tools. Empty unless set explicitly.
    /// </summary>
    public IReadOnlyList<WorkOrderRoutingTUPADB> Tools { get; init; } =
        Array.Empty<WorkOrderRoutingTUPADB>();

    /// <summary>
    /// Findings that qualify rather than veto the result.
    ///
    /// <para>
    /// Separate from <see cref="ExplosionUnsupportedException"/>, which is a
    /// veto. A notice means the result is still valid; the caller decides how to
    /// surface and keep it.
    /// </para>
    ///
    /// <para>
    /// Default empty rather than a required member, so call sites need not care.
    /// </para>
    /// </summary>
    public IReadOnlyList<ExplosionNotice> Notices { get; init; } =
        Array.Empty<ExplosionNotice>();
}

/// <summary>
/// One observation made during an explosion that is worth keeping but does not
/// warrant stopping it. See <see cref="ExplosionResult.Notices"/>.
/// </summary>
internal sealed record ExplosionNotice(string Text, string Source);
