namespace BeasBusiness.Models.Maintenance.MaintenanceHistory
{
    /// <summary>
    /// Maintenance history entry types.
    /// </summary>
    internal static class MaintenanceHistoryTypes
    {
        /// <summary>A component was replaced (+1).</summary>
        public const int ComponentReplaced = 1;

        /// <summary>A service call was created from the order (+2).</summary>
        public const int ServiceCallCreated = 2;

        /// <summary>A work order was created from the order (+4).</summary>
        public const int WorkOrderCreated = 4;

        /// <summary>An activity was created from the order (+5).</summary>
        public const int ActivityCreated = 5;

        /// <summary>An interruption was created from the order (+6).</summary>
        public const int InterruptionCreated = 6;

        /// <summary>A maintenance order was created from the order (+7).</summary>
        public const int MaintenanceOrderCreated = 7;

        /// <summary>The order's counter reading was changed (-1).</summary>
        public const int CounterChanged = -1;
    }
}
