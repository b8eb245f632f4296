using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderBatchOption;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

/// <summary>
/// Releases every batch/serial of a QC order and closes the order with the shared roll-up
/// rule. An order without a document entry has no batches to release; it is only closed
/// when due.
/// </summary>
internal static class QcOrderBatchRelease
{
    /// <summary>
    /// Releases the order's batches, then closes it when the roll-up says so. A failed batch
    /// or a failed release call does not throw (cancellation does): the order stays open and
    /// the failure messages are returned. The return value is the batch error text, or null
    /// when released.
    /// </summary>
    internal static async Task<string?> RunAsync(
        BeasDbContext beasContext,
        IQcOrderBatchOptionsRepository batchOptions,
        QcOrderDB order,
        QcOrderRollUpResult rollUp,
        string currentUser)
    {
        // Nothing is released or closed unless the roll-up asks for a batch release, so closing
        // always depends on that flag as well.
        if (!rollUp.ReleaseBatches)
            return null;

        // An order with no document entry has nothing to release, so it goes straight to the close
        // check.
        if (order.DocEntry is not int docEntry)
        {
            await CloseIfDueAsync(beasContext, order, rollUp, currentUser);
            return null;
        }

        string? error;
        try
        {
            QcOrderBatchStatusResultDto result = await batchOptions.ReleaseAllAsync(docEntry);
            // Every failed batch is joined as "DistNumber: Error" with "; ", e.g. two failures
            // give "B1: locked; B2: missing".
            error = result.Failed.Count == 0
                ? null
                : string.Join("; ", result.Failed.Select(failure => $"{failure.DistNumber}: {failure.Error}"));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation becomes the returned message, so the order stays
            // open and the caller sees why.
            error = ex.Message;
        }

        // The order is closed only after every batch was released; a partial release leaves it
        // open.
        if (error is null)
            await CloseIfDueAsync(beasContext, order, rollUp, currentUser);

        return error;
    }

    /// <summary>When the roll-up asks for it, closes the order in the acting user's name and saves.</summary>
    private static async Task CloseIfDueAsync(
        BeasDbContext beasContext, QcOrderDB order, QcOrderRollUpResult rollUp, string currentUser)
    {
        if (!rollUp.CloseAfterBatchRelease)
            return;

        // The name is resolved before closing because the close records it alongside the user
        // code.
        string releasedBy = await QcOrderPersonName.ResolveAsync(beasContext, currentUser);
        QcOrderReleaseRollUp.Close(order, currentUser, releasedBy, DateTime.Now);
        await beasContext.SaveChangesAsync();
    }
}
