namespace BeasBusiness.Models.WorkOrder
{
    /// <summary>
    /// Why a work order is NOT ready for dispatch. A work order with no blocker is ready.
    /// </summary>
    public enum WorkOrderDispatchBlocker
    {
        /// <summary>No lock is active -- the work order is ready.</summary>
        None,

        /// <summary>Capacity planning is switched off.</summary>
        CapacityPlanningDisabled,

        /// <summary>The work order is already closed.</summary>
        AlreadyClosed,

        /// <summary>The work order is not scheduled automatically.</summary>
        NotScheduledAutomatically = 4,

        /// <summary>The work order is not visible.</summary>
        Invisible,

        /// <summary>The work order is locked and is not a planning order.</summary>
        LockedAndNotPlanningOrder,

        /// <summary>The work order is already planned by the APS.</summary>
        AlreadyPlannedByAps,
    }
}
