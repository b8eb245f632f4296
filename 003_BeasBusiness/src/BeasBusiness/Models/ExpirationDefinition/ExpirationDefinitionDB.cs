/*
 * Holds three shapes of an expiration definition: the BEAS_EXPIRATION_DEF row keyed by Code, a
 * domain form whose EndOfTheMonth is a bool instead of the one-character column, and a public DTO.
 * Validate on the domain form checks Code, Description and the period parts, and collects every
 * failure before it throws a single ValidationException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ExpirationDefinition
{
    // Beas-owned domain table BEAS_EXPIRATION_DEF
    [Table("BEAS_EXPIRATION_DEF")]
    [PrimaryKey("Code")]
    [Audit.Auditable("ExpirationDefinition", Category = "MasterData")]
    [Permission.PermissionResource("expiration-definitions", Category = "Master Data", Module = "Items")]
    internal class ExpirationDefinitionDB
    {
        [Key]
        [Column("EXPIRATION_ID")]
        [StringLength(20)]
        public required string Code { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        [Column("DAYS")]
        public int? Days { get; set; }

        [Column("MONTHS")]
        public int? Months { get; set; }

        [Column("YEARS")]
        public int? Years { get; set; }

        /// <summary>
        /// Stored as one character, while the domain and DTO forms carry the same flag as a bool.
        /// </summary>
        [Column("ENDOFTHEMONTH")]
        [StringLength(1)]
        public required string EndOfTheMonth { get; set; }
    }

    internal class ExpirationDefinitionDomain
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public int? Days { get; set; }
        public int? Months { get; set; }
        public int? Years { get; set; }
        public bool EndOfTheMonth { get; set; }

        public void Validate()
        {
            List<string> errors = new();

            if (string.IsNullOrWhiteSpace(Code))
                errors.Add("Code is required.");
            else if (Code.Trim().Length > 20)
                errors.Add("Code must not exceed 20 characters.");

            if (Description?.Length > 255)
                errors.Add("Description must not exceed 255 characters.");

            // Lifted comparisons with null give false, so unset parts pass: with Days = null and
            // Months = -1, only Months makes this fail.
            if (Days < 0 || Months < 0 || Years < 0)
                errors.Add("Days, months and years must not be negative.");

            // The messages are joined with spaces, so a blank Code plus a negative Years gives one
            // exception that names both.
            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }
    }

    public class ExpirationDefinitionDto
    {
        [MinLength(1)]
        public required string Code { get; set; }
        public string? Description { get; set; }
        public int? Days { get; set; }
        public int? Months { get; set; }
        public int? Years { get; set; }
        public bool EndOfTheMonth { get; set; }
    }
}
