/*
 * Holds a personnel special shift as a domain model that checks itself and as a DTO for transport.
 * Validate runs every check, collects the messages and throws one ValidationException that joins
 * them with spaces, or returns when none fail. The DTO adds a shift description and audit fields
 * that the domain model lacks.
 */
namespace BeasBusiness.Models.Personnel
{
    using System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel.DataAnnotations;

    internal class PersonnelSpecialShiftDomain
    {
        public required string PersId { get; set; }

        public DateTime DatumId { get; set; }

        public DateTime? DateTo { get; set; }

        public required string SchichtId { get; set; }

        public string? Information { get; set; }

        /// <summary>
        /// Unlike the nullable column on the entity, DateTo is required here. A null end date
        /// therefore adds both a message and skips the ordering check.
        /// </summary>
        public void Validate()
        {
            List<string> errors = new();

            if (string.IsNullOrWhiteSpace(this.PersId))
            {
                errors.Add("Personnel is required.");
            }

            // Counts the untrimmed length, so trailing spaces count toward the 20-character limit.
            if (this.PersId != null && this.PersId.Length > 20)
            {
                errors.Add("Personnel ID must not exceed 20 characters.");
            }

            if (this.DatumId == default)
            {
                errors.Add("Date from is required.");
            }

            if (this.DateTo == null)
            {
                errors.Add("Date to is required.");
            }

            if (string.IsNullOrWhiteSpace(this.SchichtId))
            {
                errors.Add("Shift is required.");
            }

            // This check is independent of the required check above, so a 21-character whitespace
            // string adds both messages.
            if (this.SchichtId != null && this.SchichtId.Length > 20)
            {
                errors.Add("Shift ID must not exceed 20 characters.");
            }

            // Equal start and end dates pass, so a single-day special shift is valid.
            if (this.DateTo != null && this.DateTo < this.DatumId)
            {
                errors.Add("Date to must not be earlier than date from.");
            }

            // Checks the same 100-character limit as the INFORMATION column. Null is allowed.
            if (this.Information != null && this.Information.Length > 100)
            {
                errors.Add("Information must not exceed 100 characters.");
            }

            if (errors.Count > 0)
            {
                throw new ValidationException(string.Join(" ", errors));
            }
        }
    }

    public class PersonnelSpecialShiftDto
    {
        public required string PersId { get; set; }

        public DateTime DatumId { get; set; }

        public DateTime? DateTo { get; set; }

        public required string SchichtId { get; set; }

        public string? Information { get; set; }

        /// <summary>
        /// Not stored on the entity, so it has to be filled from elsewhere before the DTO is
        /// returned.
        /// </summary>
        public string? ShiftDescription { get; set; }

        public DateTime? CreatedTimestamp { get; set; }

        public string? CreatedUser { get; set; }

        public DateTime? ModifiedTimestamp { get; set; }

        public string? ModifiedUser { get; set; }
    }
}
