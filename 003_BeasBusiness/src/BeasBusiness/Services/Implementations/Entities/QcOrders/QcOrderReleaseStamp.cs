using BeasBusiness.Models.QcOrder;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

// What a roll-up asks for: release the batches, and close the order afterwards.
internal readonly record struct QcOrderRollUpResult(bool ReleaseBatches, bool CloseAfterBatchRelease)
{
    /// <summary>
    /// Neither release the batches nor close the order.
    /// </summary>
    internal static readonly QcOrderRollUpResult Nothing = new(false, false);
}

// Stamps an order as released by the current user.
internal static class QcOrderReleaseStamp
{
    private const string ReleaseStationId = "WEB";

    internal static void Apply(QcOrderDB order, string currentUser, string personName, DateTime now)
    {
        // Release 1 is the value that QcOrderFlags-independent checks such as the sample guard
        // treat as released (1 or more).
        order.Release = 1;
        order.ReleasePersonId = currentUser;
        order.ReleasePersonName = personName;
        // Releases from this service always carry station "WEB".
        order.ReleaseStationId = ReleaseStationId;
        // The same timestamp is used for release and modification, so both match exactly.
        order.ReleaseDate = now;
        order.ModifiedTimestamp = now;
        order.ModifiedUser = currentUser;
    }
}
