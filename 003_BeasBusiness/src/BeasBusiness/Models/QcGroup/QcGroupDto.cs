/*
 * Defines an Entity Framework entity over BEAS_QSGROUP keyed by a 20-character Code, a domain
 * object whose Validate applies the column length limits, and a public DTO that adds audit stamps
 * and users. The entity is tagged as auditable and as the read-only "qc-groups" permission
 * resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcGroup
{
    [Table("BEAS_QSGROUP")]
    [PrimaryKey(nameof(Code))]
    [Auditable("QcGroup", Category = "QualityControl")]
    [PermissionResource("qc-groups", Category = "Master Data", Module = "Quality", ReadOnly = true)]
    internal class QcGroupDB
    {
        [Column("GROUP_ID")]
        [StringLength(20)]
        public required string Code { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        [Column("BITMAP")]
        [StringLength(50)]
        public string? Bitmap { get; set; }

        /// <summary>
        /// ColorId has no validation rule, so any int or null is accepted.
        /// </summary>
        [Column("COLORID")]
        public int? ColorId { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }

    internal class QcGroupDomain
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }

        /// <summary>
        /// Gathers every failing rule, then throws a single ValidationException with the messages
        /// joined by spaces. For example, a 21-character Code with a 60-character Bitmap gives
        /// "Code must not exceed 20 characters. Bitmap must not exceed 50 characters."
        /// </summary>
        public void Validate()
        {
            var errs = new List<string>();
            if (string.IsNullOrWhiteSpace(Code)) errs.Add("Code is required.");
            if (Code != null && Code.Length > 20) errs.Add("Code must not exceed 20 characters.");
            // Description is optional here: null or empty passes, and only lengths over 255 fail,
            // matching StringLength(255) on the entity.
            if (Description != null && Description.Length > 255) errs.Add("Description must not exceed 255 characters.");
            if (Bitmap != null && Bitmap.Length > 50) errs.Add("Bitmap must not exceed 50 characters.");
            if (errs.Count > 0) throw new ValidationException(string.Join(" ", errs));
        }
    }

    public class QcGroupDto
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
