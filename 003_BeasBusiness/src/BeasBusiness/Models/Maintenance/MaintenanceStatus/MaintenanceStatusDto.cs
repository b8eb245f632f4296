/*
 * Maintenance status transfer object carrying the editable fields plus created and modified audit
 * stamps.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Maintenance.MaintenanceStatus
{
    public class MaintenanceStatusDto
    {
        public required string StatusId { get; set; }
        public string? Description { get; set; }

        /// <summary>
        /// A null PercentId passes this range check, as in MaintenanceStatusDomain.Validate.
        /// </summary>
        [Range(0, 100)]
        public int? PercentId { get; set; }

        public bool Locked { get; set; }
        public int? SortId { get; set; }

        public bool HasSortId { get; set; }

        public bool SetLocked { get; set; }

        public string? SetLockedReason { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }

        /// <summary>
        /// Defaults to "M" whenever the sender leaves it out.
        /// </summary>
        public string Type { get; set; } = "M";
    }
}
