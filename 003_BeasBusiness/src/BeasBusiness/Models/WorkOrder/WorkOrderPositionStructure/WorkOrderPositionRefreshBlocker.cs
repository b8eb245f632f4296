namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure
{
    /// <summary>
    /// Why a work-order-position structure refresh MUST NOT run.
    /// 'None' = the refresh may run.
    /// </summary>
    public enum WorkOrderPositionRefreshBlocker
    {
        /// <summary>No blocker exists -- the structure may be refreshed.</summary>
        None,

        /// <summary>The refresh is switched off.</summary>
        Disabled,

        /// <summary>The position's behaviour is unknown.</summary>
        UnknownBehaviour,

        /// <summary>The position belongs to a collective order.</summary>
        CollectiveOrder,

        /// <summary>The position is closed.</summary>
        PositionClosed,

        /// <summary>Changes to the position are not allowed.</summary>
        ChangesNotAllowed,

        /// <summary>Quantity has already been reported.</summary>
        QuantityReported,

        /// <summary>Documents exist for the position.</summary>
        DocumentsExist,

        /// <summary>The position is planned by the APS.</summary>
        ApsPlanned,
    }
}
