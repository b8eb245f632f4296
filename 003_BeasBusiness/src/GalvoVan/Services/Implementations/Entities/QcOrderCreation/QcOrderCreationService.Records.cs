using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation;

/// <summary>
/// Creates inspection QC work orders from ordinary document lines.
///
/// A purchase-delivery line without a production order is turned into a small
/// virtual production parent so the existing QC lifecycle can be reused. A
/// production order or existing BOM material line remains the real source.
/// Existing orders stop repeat creation immediately (status-reference
/// LE Done), or at any status when QcOrderPerBatch is disabled.
/// </summary>
public partial class QcOrderCreationService : IQcOrderCreationRepository
{
    private sealed record WarehouseLock(string BeasLocked);

    /// <summary>
    /// Pairs the inspection plan with its QC reference so both travel together into
    /// DocumentLinePlan.
    /// </summary>
    private sealed record InspectionPlanMatch(
        QcInspectionPlanDB Plan,
        QcReferenceDB Reference);

    /// <summary>
    /// Fully-planned order before persistence. Construction runs every
    /// skip-worthy business check; an unplannable line never becomes one.
    /// </summary>
    private sealed record DocumentLinePlan(
        InspectionPlanMatch Plan,
        DocumentLineOrigin Origin,
        string WarehouseLock)
    {
    }

    /// <summary>
    /// Company settings read once per document and applied to every line, holding the
    /// one-order-per-batch flag and the quality-control warehouse rule.
    /// </summary>
    private sealed record DocumentQcSettings(
        string OrderPerBatch,
        string QcWarehouseRule);

    /// <summary>
    /// Snapshot of a line/quantity's current QC orders. Own-company orders block
    /// repeat creation immediately once quality closed them (status-reference
    /// LE Done): finished/completed orders are never recreated, however old.
    /// Other companies' orders count too: one batch is one quality intervention,
    /// even when several companies sell the same physical batch.
    /// </summary>
    private sealed record DocumentLineOrders(
        List<QcOrderCreatedFromDocument> Created,
        ExistingOrders Existing)
    {
        /// <summary>
        /// Builds a fresh empty list on every access, so callers may add to Created without
        /// touching a shared instance.
        /// </summary>
        public static DocumentLineOrders None => new([], ExistingOrders.None);
    }

    /// <summary>
    /// Any covers orders of every company, so another company's order on the same batch counts; Own
    /// and OwnOpen cover this company only.
    /// </summary>
    private sealed record ExistingOrders(bool Any, bool Own, bool OwnOpen)
    {
        /// <summary>
        /// Shared sentinel for a line or quantity with no QC orders found in any company.
        /// </summary>
        public static readonly ExistingOrders None = new(false, false, false);
    }

    /// <summary>
    /// QC fields taken from a source work order; each may be null when the source does not set it.
    /// </summary>
    private sealed record WorkOrderQcFields(
        string? CustomerId,
        string? Project,
        int? ProjectUid,
        string? QcInspectionPlanId);

    /// <summary>
    /// Everything derived from the source lines that becomes a work order.
    /// </summary>
    private sealed partial record DocumentLineOrigin(
        string? CardCode,
        string? Project,
        int? ProjectUid,
        int WorkOrderId,
        int WorkOrderPositionId,
        int BomLineId,
        string? WorkOrderPlanId);
}
