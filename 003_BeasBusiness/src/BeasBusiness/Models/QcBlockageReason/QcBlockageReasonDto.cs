/*
 * Defines three shapes of a blockage reason: an Entity Framework entity over BEAS_QSSPERRGRUND
 * keyed by Code, a domain object with a Validate check, and a public DTO that adds audit stamps
 * and users. The entity stores its four flag columns as nullable ints, while the domain object and
 * the DTO hold them as bools, so copying between them needs a conversion in each direction. The
 * entity is tagged as auditable and as the "qc-blockage-reasons" permission resource, without the
 * ReadOnly flag that the purchase entities set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcBlockageReason
{
    [Table("BEAS_QSSPERRGRUND")]
    [PrimaryKey(nameof(Code))]
    [Auditable("QcBlockageReason", Category = "QualityControl")]
    [PermissionResource("qc-blockage-reasons", Category = "Master Data", Module = "Quality")]
    internal class QcBlockageReasonDB
    {
        /// <summary>
        /// The key is capped at 20 characters, matching the limit that Validate enforces on Code.
        /// </summary>
        [Column("SPERRGRUNDID")]
        [StringLength(20)]
        public required string Code { get; set; }

        /// <summary>
        /// This column has no StringLength; the 200-character limit on Description exists only in
        /// Validate.
        /// </summary>
        [Column("SPERRGRUND")]
        public string? Description { get; set; }

        [Column("GROUP_ID")]
        [StringLength(20)]
        public string? GroupId { get; set; }

        [Column("BITMAP")]
        [StringLength(50)]
        public string? Bitmap { get; set; }

        [Column("COLORID")]
        public int? ColorId { get; set; }

        /// <summary>
        /// A null value in any of these int columns has no direct bool equivalent, so mapping code
        /// must decide what null becomes.
        /// </summary>
        [Column("InOrder")]
        public int? QcOrder { get; set; }

        [Column("InMeasuring")]
        public int? Sample { get; set; }

        [Column("InMeasuringPos")]
        public int? Measurement { get; set; }

        [Column("BlockOk")]
        public int? ReleaseBlock { get; set; }

        [Column("FromDate")]
        public DateTime? ValidFrom { get; set; }

        [Column("ToDate")]
        public DateTime? ValidTo { get; set; }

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

    internal class QcBlockageReasonDomain
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public string? GroupId { get; set; }
        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }
        public bool QcOrder { get; set; }
        public bool Sample { get; set; }
        public bool Measurement { get; set; }
        public bool ReleaseBlock { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// Collects every failing rule before throwing one ValidationException whose message joins
        /// them with spaces. For example, Code "" with Description null yields "Code is required.
        /// Description is required."
        /// </summary>
        public void Validate()
        {
            var errs = new List<string>();
            if (string.IsNullOrWhiteSpace(Code)) errs.Add("Code is required.");
            // A whitespace-only Code such as "   " fails only the required check, while a
            // 21-character Code fails only this length check.
            if (Code != null && Code.Length > 20) errs.Add("Code must not exceed 20 characters.");
            if (string.IsNullOrWhiteSpace(Description)) errs.Add("Description is required.");
            if (Description != null && Description.Length > 200) errs.Add("Description must not exceed 200 characters.");

            // Design: Valid From <= Valid To when both present
            if (ValidFrom.HasValue && ValidTo.HasValue && ValidFrom.Value > ValidTo.Value)
                errs.Add("Valid From must not be later than Valid To.");

            if (errs.Count > 0) throw new ValidationException(string.Join(" ", errs));
        }
    }

    /// <summary>
    /// Mirrors the domain fields and adds the audit columns that the entity carries.
    /// </summary>
    public class QcBlockageReasonDto
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public string? GroupId { get; set; }
        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }
        public bool QcOrder { get; set; }
        public bool Sample { get; set; }
        public bool Measurement { get; set; }
        public bool ReleaseBlock { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
