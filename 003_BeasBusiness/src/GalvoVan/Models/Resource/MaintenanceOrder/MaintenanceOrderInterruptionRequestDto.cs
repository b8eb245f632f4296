namespace BeasBusiness.Models.Resource.MaintenanceOrder
{
    /// <summary>Request body for interrupting a maintenance order.</summary>
    public class MaintenanceOrderInterruptionRequestDto
    {
        /// <summary>Reason code identifier.</summary>
        public string? ReasonId { get; set; }

        /// <summary>Free-form information about the interruption.</summary>
        public string? ReasonInfo { get; set; }

        /// <summary>Optional personnel performing the interruption.</summary>
        public string? PersonnelId { get; set; }
    }
}
