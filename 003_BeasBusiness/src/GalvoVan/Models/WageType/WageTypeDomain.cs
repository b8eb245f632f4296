/*
 * Holds the editable fields of a wage type. Validate checks them, collects every failure, and
 * throws one ValidationException whose message joins the failures with spaces.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WageType
{
    class WageTypeDomain
    {
        /// <summary>
        /// Because it is required, callers must assign WageType. Null is still accepted at
        /// assignment and is caught later by Validate.
        /// </summary>
        public required string? WageType { get; set; }
        public string? Description { get; set; }
        public string? KststId { get; set; }
        public string? CostCarrier { get; set; }
        public int? Color { get; set; }
        public string? BitmapId { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }

        public void Validate()
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(WageType))
                errors.Add("Wage type is required.");
            if (WageType != null && WageType.Length > 20)
                errors.Add("Wage type must not exceed 20 characters.");
            // This check also runs when WageType is blank, so a blank value may add a second
            // message, depending on BeasIdentifier.IsValid.
            if (!Validation.BeasIdentifier.IsValid(WageType))
                errors.Add(Validation.BeasIdentifier.ErrorMessageFor("Wage type") + ".");
            if (string.IsNullOrWhiteSpace(Description))
                errors.Add("Description is required.");
            if (Description != null && Description.Length > 255)
                errors.Add("Description must not exceed 255 characters.");
            // For example, a blank WageType plus a 300-character Description yields "Wage type is
            // required." and the 255-character message in a single exception.
            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }
    }
}
