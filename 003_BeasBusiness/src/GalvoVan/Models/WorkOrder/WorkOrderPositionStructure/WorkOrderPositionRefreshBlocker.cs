namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;

/// <summary>
/// Why a position cannot be refreshed from the item master.
/// </summary>
public enum WorkOrderPositionRefreshBlocker
{
    /// <summary>No blocker — the position can be refreshed.</summary>
    None,

    /// <summary>Refreshing from the item master is not enabled in settings.</summary>
    Disabled,

    /// <summary>The work order's production behaviour is unknown.</summary>
    UnknownBehaviour,

    /// <summary>Collective work orders cannot be refreshed.</summary>
    CollectiveOrder,

    /// <summary>The position is already closed.</summary>
    PositionClosed,

    /// <summary>Changes are not allowed on this work order.</summary>
    ChangesNotAllowed,

    /// <summary>Quantity has already been reported against the position.</summary>
    QuantityReported,

    /// <summary>Documents exist against the position.</summary>
    DocumentsExist,
}
