namespace BeasBusiness.Models.Views.MrpDashboard
{
    /// <summary>
    /// The action an MRP dashboard row suggests.
    /// </summary>
    public static class MrpActionType
    {
        /// <summary>
        /// Lower-case values are part of the dashboard response; clients match on them.
        /// </summary>
        public const string Purchase = "purchase";
        public const string Produce = "produce";
        public const string Expedite = "expedite";
        public const string Replenish = "replenish";
        public const string Reduce = "reduce";
    }

    /// <summary>
    /// How urgent a suggested action is.
    /// </summary>
    public static class MrpActionUrgency
    {
        /// <summary>
        /// Listed from most to least urgent.
        /// </summary>
        public const string Overdue = "overdue";
        public const string Now = "now";
        public const string Soon = "soon";
        public const string Planned = "planned";
    }

    /// <summary>
    /// Type codes of MRP flow rows and their source tables.
    /// </summary>
    public static class MrpFlowType
    {
        /// <summary>
        /// Single-letter codes are matched against stored flow rows, so the letters must not be
        /// changed.
        /// </summary>
        public const string SalesOrder = "A";
        public const string PurchaseOrder = "B";
        public const string ScmFramework = "C";
        public const string ProductionReceipt = "F";
        public const string Calculation = "K";
        public const string MinimumStock = "M";
        public const string Forecast = "P";
        public const string ProductionRequest = "R";
        public const string ComponentDemand = "S";
        public const string TransferRequest = "T";
        public const string UserDefined = "U";
        /// <summary>
        /// These entries hold source table names rather than letter codes.
        /// </summary>
        public const string SalesOrderTable = "ORDR";
        public const string InvoiceTable = "OINV";
        public const string WorkOrderBomTable = "BEAS_FTSTL";
    }

    /// <summary>
    /// Stock health of an item in the MRP dashboard.
    /// </summary>
    public static class MrpHealthState
    {
        /// <summary>
        /// The values are camel-case strings sent to clients.
        /// </summary>
        public const string Healthy = "healthy";
        public const string Shortage = "shortage";
        public const string BelowMinimum = "belowMinimum";
        public const string OverMaximum = "overMaximum";
    }
}
