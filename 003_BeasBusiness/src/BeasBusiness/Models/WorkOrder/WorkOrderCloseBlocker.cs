namespace BeasBusiness.Models.WorkOrder
{
    /// <summary>
    /// Why a work order cannot be closed.
    /// </summary>
    public enum WorkOrderCloseBlocker
    {
        /// <summary>No blocker -- the work order may be closed.</summary>
        None,

        /// <summary>The work order is already closed.</summary>
        AlreadyClosed,

        /// <summary>The work order has transfer requests.</summary>
        HasTransferRequests
    }
}
