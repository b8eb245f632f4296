namespace BeasBusiness.Models.Maintenance.MaintenancePlan
{
    /// <summary>
    /// Request for copying one maintenance plan onto another, identified by their
    /// MaintenanceNumber keys.
    /// </summary>
    public class MaintenancePlanCopyRequestDto
    {
        /// <summary>
        /// Both numbers are required, so a body missing either one fails to deserialise instead of
        /// defaulting to 0.
        /// </summary>
        public required int SourceMaintenanceNumber { get; set; }

        public required int TargetMaintenanceNumber { get; set; }
    }
}
