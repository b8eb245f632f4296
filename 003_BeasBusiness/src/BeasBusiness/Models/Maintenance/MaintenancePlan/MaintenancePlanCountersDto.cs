using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Maintenance.MaintenancePlan
{
    /// <summary>
    /// Counters since the last maintenance of a plan.
    /// </summary>
    public class MaintenancePlanCountersDto
    {
        public DateTime? LastMaintenanceDate { get; set; }
        /// <summary>
        /// This is nullable like the date, so it can be empty when LastMaintenanceDate is null.
        /// </summary>
        public int? DaysSinceLastMaintenance { get; set; }
        public decimal PiecesSinceLastMaintenance { get; set; }
        public decimal RunningHoursSinceLastMaintenance { get; set; }
    }
}
