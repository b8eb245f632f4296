using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcBlockageReason
{
    /// <summary>
    /// Domain model for blockage reasons. Keyed by the code alone; codes are user-assigned.
    /// </summary>
    internal class QcBlockageReasonDomain
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public string? GroupId { get; set; }
        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }

        /// <summary>Inspect order flag.</summary>
        public bool QcOrder { get; set; }

        /// <summary>Inspect sample flag.</summary>
        public bool Sample { get; set; }

        /// <summary>Inspect measurement flag.</summary>
        public bool Measurement { get; set; }

        /// <summary>Release block flag.</summary>
        public bool ReleaseBlock { get; set; }

        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// Validates the domain invariants: code and description, and the validity range.
        /// </summary>
        public void Validate()
        {
            // Failures are collected so one ValidationException reports all of them, joined by
            // single spaces.
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(Code))
                errors.Add("Code is required.");
            // The null guard is needed because a null code is already reported above and has no
            // Length; 20 matches the SPERRGRUNDID column length.
            if (Code != null && Code.Length > 20)
                errors.Add("Code must not exceed 20 characters.");
            if (string.IsNullOrWhiteSpace(Description))
                errors.Add("Description is required.");
            // 200 matches the DTO's StringLength, while the entity's SPERRGRUND column carries no
            // length attribute.
            if (Description != null && Description.Length > 200)
                errors.Add("Description must not exceed 200 characters.");
            // Checked only when both dates are set, so an open end on either side always passes;
            // equal dates also pass.
            if (ValidFrom.HasValue && ValidTo.HasValue && ValidFrom.Value > ValidTo.Value)
                errors.Add("Valid From must not be later than Valid To.");
            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }
    }
}
