namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

/// <summary>
/// Why a position cannot be deleted — drives the backend's deletability query.
/// </summary>
public enum WorkOrderPositionDeleteBlocker
{
    /// <summary>Nothing blocks deletion.</summary>
    None,

    /// <summary>Position is linked to a project position.</summary>
    LinkedToProject,

    /// <summary>Changes are not allowed on this work order.</summary>
    ChangesNotAllowed,

    /// <summary>Time bookings exist against the position.</summary>
    HasTimeBookings,

    /// <summary>Open (unclosed) time receipts exist against the position.</summary>
    HasOpenTimeReceipts,

    /// <summary>QC orders exist against the position.</summary>
    HasQcOrders,

    /// <summary>Purchase invoice lines reference the position.</summary>
    HasPurchaseInvoiceLines,

    /// <summary>Purchase order lines reference the position.</summary>
    HasPurchaseOrderLines,

    /// <summary>Transfer request lines reference the position.</summary>
    HasTransferRequestLines,

    /// <summary>Goods issue lines reference the position.</summary>
    HasStockTransferLines,

    /// <summary>Reservations are booked against the position.</summary>
    HasReservations,

    /// <summary>The position has produced some quantity already.</summary>
    HasProducedQuantity,

    /// <summary>BOM quantity has been booked against the position.</summary>
    HasBookedBomQuantity,
}
