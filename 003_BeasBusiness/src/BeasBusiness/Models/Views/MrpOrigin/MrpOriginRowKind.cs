namespace BeasBusiness.Models.Views.MrpOrigin
{
    /// <summary>
    /// The kind of an MRP origin row.
    /// </summary>
    public static class MrpOriginRowKind
    {
        /// <summary>
        /// The values are strings that match the member names and are sent as the row kind.
        /// </summary>
        public const string Line = "Line";
        public const string WorkOrder = "WorkOrder";
        public const string PurchaseOrder = "PurchaseOrder";
        public const string Warehouse = "Warehouse";
        public const string OrderMultiple = "OrderMultiple";
    }
}
