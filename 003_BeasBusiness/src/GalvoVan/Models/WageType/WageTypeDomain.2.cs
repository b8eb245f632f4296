/*
 * Holds a wage type's editable fields without audit stamps and checks them in Validate. Validate
 * gathers every failed rule, then throws a single ValidationException whose message joins all the
 * failures with spaces.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WageType
{
    internal class WageTypeDomain
    {
        public required string WageType { get; set; }
        public string? Description { get; set; }
        public string? KststId { get; set; }
        public string? CostCarrier { get; set; }
        public int? Color { get; set; }
        public string? BitmapId { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }

        /// <summary>
        /// For example, a 21-character WageType with a blank Description yields "Wage type must not
        /// exceed 20 characters. Description is required."
        /// </summary>
        public void Validate()
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(WageType))
            {
                errors.Add("Wage type is required.");
            }

            // For a null value the null-conditional gives null, and null > 20 is false, so null
            // adds only the "required" message.
            if (WageType?.Length > 20)
            {
                errors.Add("Wage type must not exceed 20 characters.");
            }

            if (string.IsNullOrWhiteSpace(Description))
            {
                errors.Add("Description is required.");
            }

            if (Description?.Length > 255)
            {
                errors.Add("Description must not exceed 255 characters.");
            }

            // Validate throws only after every check has run, so one call reports all failures; it
            // returns normally when none fail.
            if (errors.Count > 0)
            {
                throw new ValidationException(string.Join(" ", errors));
            }
        }
    }
}
