/*
 * Holds a QC valuation with its three In* flags as bools rather than the ints stored in
 * QcValuationDB. Validate checks every rule before it throws, so one ValidationException reports
 * all failures. Its length limits match the StringLength sizes on the QcValuationDB columns.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcValuation
{
    internal class QcValuationDomain
    {
        public required string ValuationId { get; set; }
        public string? Description { get; set; }
        public string? GroupId { get; set; }
        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }
        public bool InOrder { get; set; }
        public bool InMeasuring { get; set; }
        public bool InMeasuringPos { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }

        public void Validate()
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(ValuationId))
            {
                errors.Add("Valuation ID is required.");
            }

            // The null guard skips the length check when the ID is null, because that case is
            // already reported above. An empty string fails only the first check.
            if (ValuationId != null && ValuationId.Length > 20)
            {
                errors.Add("Valuation ID must not exceed 20 characters.");
            }

            if (Description != null && Description.Length > 255)
            {
                errors.Add("Description must not exceed 255 characters.");
            }

            if (GroupId != null && GroupId.Length > 20)
            {
                errors.Add("Group ID must not exceed 20 characters.");
            }

            if (Bitmap != null && Bitmap.Length > 50)
            {
                errors.Add("Bitmap must not exceed 50 characters.");
            }

            // An open-ended range, with either date null, is accepted.
            if (FromDate != null && ToDate != null && FromDate > ToDate)
            {
                errors.Add("From Date must not be later than To Date.");
            }

            if (errors.Count > 0)
            {
                // The messages are joined with spaces. For example: "Valuation ID is required.
                // From Date must not be later than To Date."
                throw new ValidationException(string.Join(" ", errors));
            }
        }
    }
}
