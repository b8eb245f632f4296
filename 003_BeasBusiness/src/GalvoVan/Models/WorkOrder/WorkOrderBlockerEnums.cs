namespace BeasBusiness.Models.WorkOrder;

/// <summary>
/// Why <c>WorkOrderOperationsService</c> refuses to close a work order
/// (<c>POST workOrders/{docEntry}/close</c>).
/// </summary>
public enum WorkOrderCloseBlocker
{
    /// <summary>No blocker — the work order is cleared to close.</summary>
    None,

    /// <summary>The work order is already closed.</summary>
    AlreadyClosed,

    /// <summary>Transfer requests are still attached that have not been issued yet.</summary>
    HasTransferRequests,
}

/// <summary>
/// Why <c>POST workOrders/planning/dispatch/screen</c> refuses a work order — mirrors
/// <c>DispatchEligibility.Blocker</c> in <c>Steps/SoS_Dispatch/sos_dispatch.mjs</c>.
/// </summary>
public enum WorkOrderDispatchBlocker
{
    /// <summary>No blocker — the work order is eligible.</summary>
    None,

    /// <summary>Scheduling via capacity planning is not enabled for the company.</summary>
    CapacityPlanningDisabled,

    /// <summary>The work order is already closed.</summary>
    AlreadyClosed,

    /// <summary>The work order is not assigned to the automatic scheduling method.</summary>
    NotScheduledAutomatically = 4,

    /// <summary>The work order is visibility-locked against the current user.</summary>
    Invisible,

    /// <summary>Locked work order, and it is not a planning order.</summary>
    LockedAndNotPlanningOrder,

    /// <summary>The work order is already planned by the APS.</summary>
    AlreadyPlannedByAps,
}
