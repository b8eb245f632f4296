namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    /// <summary>
    /// Why a work-order position is NOT deletable.
    /// </summary>
    public enum WorkOrderPositionDeleteBlocker
    {
        /// <summary>No blocker exists -- the position may be deleted.</summary>
        None,

        /// <summary>The position is linked to a project.</summary>
        LinkedToProject,

        /// <summary>The work order forbids position changes.</summary>
        ChangesNotAllowed,

        /// <summary>The position has time bookings.</summary>
        HasTimeBookings,

        /// <summary>The position has open time receipts.</summary>
        HasOpenTimeReceipts,

        /// <summary>The position has QC orders.</summary>
        HasQcOrders,

        /// <summary>The position has purchase invoice lines.</summary>
        HasPurchaseInvoiceLines,

        /// <summary>The position has purchase order lines.</summary>
        HasPurchaseOrderLines,

        /// <summary>The position has transfer request lines.</summary>
        HasTransferRequestLines,

        /// <summary>The position has stock transfer lines.</summary>
        HasStockTransferLines,

        /// <summary>The position has reservations.</summary>
        HasReservations,

        /// <summary>The position has produced quantity.</summary>
        HasProducedQuantity,

        /// <summary>The position has booked BOM quantity.</summary>
        HasBookedBomQuantity
    }
}
