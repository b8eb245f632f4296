/*
 * Exposes one position parameter with DataAnnotations checks that mirror the table mapping:
 * DocEntry at least 1, LineNumber at least 0, and Parameter non-empty and at most 30 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter
{
    public class WorkOrderPositionParameterDto
    {
        [Range(1, int.MaxValue)]    // > 0
        public required int DocEntry { get; set; }

        [Range(0, int.MaxValue)]    // >= 0
        public required int LineNumber { get; set; }

        /// <summary>
        /// Required also rejects empty or whitespace-only strings, which the required modifier
        /// alone allows.
        /// </summary>
        [Required, StringLength(30)]
        public required string Parameter { get; set; }

        public int? SortId { get; set; }
        public string? Contents { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }

        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
