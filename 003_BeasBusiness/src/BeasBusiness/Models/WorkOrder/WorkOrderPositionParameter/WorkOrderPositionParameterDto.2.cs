/*
 * Transfers a position parameter. Validation requires DocEntry to be at least 1, LineNumber at
 * least 0, and a non-empty parameter name of at most 30 characters, which matches the length of
 * the stored key column.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter
{
    public class WorkOrderPositionParameterDto
    {
        [Range(1, int.MaxValue)]
        public required int DocEntry { get; set; }

        [Range(0, int.MaxValue)]
        public required int LineNumber { get; set; }

        [Required]
        [StringLength(30)]
        public required string Parameter { get; set; }
        public string? Contents { get; set; }
        public int? SortId { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
