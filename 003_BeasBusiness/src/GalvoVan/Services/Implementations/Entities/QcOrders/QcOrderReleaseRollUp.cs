/*
 * Decides whether a QC order rolls up once its inspection ends. The order needs a plan and must
 * not be closed, and every one of its measurements must carry ReleasedFlag with release 1. No
 * child order may still have a null or zero release. It then stamps the release when the plan's
 * OrderRelease is null or zero, and closes the order or, for batch-managed items, returns the
 * close decision to the caller. Only the passed entity is changed and nothing is saved here.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

internal static class QcOrderReleaseRollUp
{
    private const string ReleasedFlag = "F";
    private const string ClosedYes = "J";
    private const int TransferOpen = 1;

    internal static async Task<QcOrderRollUpResult> ApplyAsync(BeasDbContext beasContext, QcOrderDB order, QcInspectionPlanDB? plan, string currentUser, DateTime now)
    {
        if (plan is null || QcOrderFlags.IsClosed(order.ClosedFlag))
        {
            return QcOrderRollUpResult.Nothing;
        }

        // A null flag or release counts as open, because an empty trimmed flag never equals
        // ReleasedFlag and a null release becomes 0.
        var hasOpenMeasurement = await beasContext.QcOrderMeasurements.AnyAsync(m =>
            m.ChargeId == order.ChargeId && m.DocumentNumber == order.DocumentNumber &&
            ((m.InspectionFlag ?? "").Trim() != ReleasedFlag || (m.Release ?? 0) != TransferOpen));
        if (hasOpenMeasurement)
        {
            return QcOrderRollUpResult.Nothing;
        }

        // Children are the orders whose ParentChargeId is this order's ChargeId.
        var hasOpenChildren = await beasContext.QcOrders.AnyAsync(p => p.ParentChargeId == order.ChargeId && (p.Release ?? 0) == 0);
        if (hasOpenChildren)
        {
            return QcOrderRollUpResult.Nothing;
        }

        if ((plan.OrderRelease ?? 0) == 0 && order.Release != TransferOpen)
        {
            QcOrderReleaseStamp.Apply(order, currentUser, await QcOrderPersonName.ResolveAsync(beasContext, currentUser), now);
        }

        var itemManagesBatches = false;
        if (plan.ReleaseBatchnumStatus == 1)
        {
            var itemCode = order.ItemCode.TrimEnd();
            itemManagesBatches = await beasContext.Items.AnyAsync(i => i.ItemCode == itemCode && i.ManageBatchNumbers == "Y");
        }

        // closeOrder is worked out before the batch branch so that the result can carry it even
        // though this method then leaves the order open.
        var closeOrder = (plan.CloseOrderAutomatic ?? 0) == 0 && order.MaterialTransfer != TransferOpen;
        if (itemManagesBatches)
        {
            // A batch-managed item is never closed here; the result holds true together with
            // whether the order should close.
            return new QcOrderRollUpResult(true, closeOrder);
        }

        if (closeOrder)
        {
            Close(order, currentUser, await QcOrderPersonName.ResolveAsync(beasContext, currentUser), now);
        }

        return QcOrderRollUpResult.Nothing;
    }

    /// <summary>
    /// Sets the closed flag and audit fields in memory only, and CloseOrderDate and
    /// ModifiedTimestamp both get the same now.
    /// </summary>
    internal static void Close(QcOrderDB order, string currentUser, string? personName, DateTime now)
    {
        order.ClosedFlag = ClosedYes;
        order.CloseOrderPersonName = personName;
        order.CloseOrderDate = now;
        order.ModifiedTimestamp = now;
        order.ModifiedUser = currentUser;
    }
}
