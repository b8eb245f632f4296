/*
 * Holds an item version in business form and checks it. Validate gathers every rule violation into
 * one list and throws a single ValidationException whose message joins them with spaces, so a
 * caller sees all problems at once rather than only the first. Release and Block are plain
 * booleans here.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item.ItemVersion
{
    internal class ItemVersionDomain
    {
        public required string ItemCode { get; set; }
        internal virtual ItemDomain Item { get; set; }
        public required string Version { get; set; }
        public string? Description { get; set; }
        public string? DrawingNumber { get; set; }
        public string? StlItemCode { get; set; }
        public string? RoutingId { get; set; }
        public string? Status { get; set; }
        public bool Release { get; set; }
        public bool Block { get; set; }

        public void Validate()
        {
            var errors = new List<string>();

            // A whitespace-only code counts as absent. Otherwise the length is measured after
            // Trim, so "  A1  " counts as 2 characters against the limit of 60.
            if (string.IsNullOrWhiteSpace(ItemCode))
            {
                errors.Add("Item code is required.");
            }
            else if (ItemCode.Trim().Length > 60)
            {
                errors.Add("Item code must not exceed 60 characters.");
            }

            if (string.IsNullOrWhiteSpace(Version))
            {
                errors.Add("Version is required.");
            }
            else if (Version.Trim().Length > 20)
            {
                errors.Add("Version must not exceed 20 characters.");
            }

            // The optional fields are measured untrimmed. A null value skips its check because the
            // lifted comparison null > 200 yields false.
            if (Description?.Length > 200)
            {
                errors.Add("Description must not exceed 200 characters.");
            }

            if (DrawingNumber?.Length > 50)
            {
                errors.Add("Drawing number must not exceed 50 characters.");
            }

            if (StlItemCode?.Length > 60)
            {
                errors.Add("Bill of materials must not exceed 60 characters.");
            }

            if (RoutingId?.Length > 60)
            {
                errors.Add("Routing must not exceed 60 characters.");
            }

            if (errors.Count > 0)
            {
                throw new ValidationException(string.Join(" ", errors));
            }
        }
    }
}
