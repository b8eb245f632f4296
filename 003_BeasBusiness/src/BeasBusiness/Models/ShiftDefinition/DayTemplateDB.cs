/*
 * Pairs the BEAS_TAGMUSTER entity with a domain model whose Validate method enforces the same
 * string lengths the entity declares: 20, 30 and 50 characters. Validate collects every failure
 * before throwing, so one call reports all problems together in a single ValidationException.
 * Neither type converts to the other. That includes Locked, which is an int? on the entity and a
 * bool on the domain model.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ShiftDefinition
{
    // Maps to BEAS_TAGMUSTER
    [PermissionResource("day-templates", Category = "Master Data", Module = "Attendance")]
    [Table("BEAS_TAGMUSTER")]
    [Auditable("DayTemplate", Category = "Attendance")]
    internal class DayTemplateDB
    {
        /// <summary>
        /// The string key is nullable on the entity even though DayTemplateDomain marks it
        /// required.
        /// </summary>
        [Key, Column("TAGMUSTER_ID"), StringLength(20)]
        public string? TagmusterId { get; set; }

        [Column("BEZ"), StringLength(30)]
        public string? Bez { get; set; }
        [Column("BITMAPID"), StringLength(50)]
        public string? BitmapId { get; set; }
        [Column("COLOR_ID")]
        public int? ColorId { get; set; }
        [Column("Locked")]
        public int? Locked { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER"), StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER"), StringLength(25)]
        public string? ModifiedUser { get; set; }
    }

    /// <summary>
    /// Domain model for DayTemplate with business validation rules.
    /// </summary>
    internal class DayTemplateDomain
    {
        // Business Properties (mapping fields from DB model)
        public required string TagmusterId { get; set; }
        public string? Bez { get; set; }
        public string? BitmapId { get; set; }
        public int? ColorId { get; set; }
        public bool Locked { get; set; }

        /// <summary>
        /// Validates the DayTemplate domain model according to business rules.
        /// </summary>
        public void Validate()
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(TagmusterId))
            {
                errors.Add("Day template is required.");
            }

            // This is not an else of the previous check. An id of 25 spaces fails both and gives
            // "Day template is required. Day template must not exceed 20 characters."
            if (TagmusterId != null && TagmusterId.Length > 20)
            {
                errors.Add("Day template must not exceed 20 characters.");
            }

            if (Bez != null && Bez.Length > 30)
            {
                errors.Add("Description must not exceed 30 characters.");
            }

            if (BitmapId != null && BitmapId.Length > 50)
            {
                errors.Add("Bitmap id must not exceed 50 characters.");
            }

            // Messages are joined with single spaces. ColorId and Locked are never checked, so any
            // values pass.
            if (errors.Count != 0)
            {
                throw new ValidationException(string.Join(" ", errors));
            }
        }
    }
}
