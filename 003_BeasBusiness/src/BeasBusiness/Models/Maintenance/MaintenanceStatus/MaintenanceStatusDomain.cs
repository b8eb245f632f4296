/*
 * Maintenance status domain model that checks its own fields before use. Validate collects every
 * rule violation into one list and throws a single ValidationException joining them with spaces,
 * so a caller sees all problems at once rather than one per attempt.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Maintenance.MaintenanceStatus
{
    internal class MaintenanceStatusDomain
    {
        public required string StatusId { get; set; }
        public string? Description { get; set; }
        public int? PercentId { get; set; }
        public bool Locked { get; set; }
        public int? SortId { get; set; }

        public bool SetLocked { get; set; }

        public string? SetLockedReason { get; set; }

        /// <summary>
        /// Checks every field and throws a <see cref="ValidationException"/> listing all problems found.
        /// </summary>
        public void Validate()
        {
            var errors = new List<string>();

            // Whitespace-only IDs count as missing; the length limit applies to the trimmed value,
            // so "  ABC  " counts as 3 characters.
            if (string.IsNullOrWhiteSpace(StatusId))
            {
                errors.Add("Status ID is required.");
            }
            else if (StatusId.Trim().Length > 20)
            {
                errors.Add("Status ID must not exceed 20 characters.");
            }

            // Description is measured untrimmed, and a null Description passes.
            if (Description?.Length > 100)
            {
                errors.Add("Description must not exceed 100 characters.");
            }

            // A null PercentId matches neither bound and passes; 0 and 100 are both allowed.
            if (PercentId is < 0 or > 100)
            {
                errors.Add("Percent must be between 0 and 100.");
            }

            // A null SortId passes, while 0 or any negative value fails.
            if (SortId is < 1)
            {
                errors.Add("Sort order must be 1 or more.");
            }

            if (SetLockedReason?.Length > 200)
            {
                errors.Add("Set-locked reason must not exceed 200 characters.");
            }

            if (errors.Count > 0)
            {
                throw new ValidationException(string.Join(" ", errors));
            }
        }
    }
}
