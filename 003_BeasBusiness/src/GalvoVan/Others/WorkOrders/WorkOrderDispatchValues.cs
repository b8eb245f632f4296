/*
 * Immutable records carry work-order dispatch data: positions with parent links and quantities,
 * operations that add display and resource details to a scheduling operation, and an operation
 * list returned together with a refusal value and detail text.
 */
namespace BeasBusiness.Others.WorkOrders;

public sealed record DispatchPosition(
    int        LineNumber,
    int        ParentLineNumber,
    int        ParentOperationId,
    short      Level,
    DateTime   DeliveryDate,
    string     ItemCode,
    decimal    Quantity,
    decimal    OperationQuantity
);

public sealed record DispatchOperation(
    SchedulingOperation Scheduling,
    string              Description,
    string              ResourceGroup,
    int                 PoolLimit,
    int?                ApsView,
    bool                ReportsFeedback,
    bool                Closed
)
{
    /// <summary>
    /// These two are computed from Scheduling on each read, not stored, so record equality and
    /// copying cover them only through Scheduling itself.
    /// </summary>
    public int    PosId    => Scheduling.PosId;
    public string Resource => Scheduling.Resource;
}

public sealed record DispatchOperationSet(
    IReadOnlyList<DispatchOperation> Operations,
    DispatchRefusal                  Refusal,
    string                           RefusalDetail
);
