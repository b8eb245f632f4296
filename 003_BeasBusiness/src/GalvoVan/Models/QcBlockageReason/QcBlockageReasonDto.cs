using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcBlockageReason
{
    /// <summary>
    /// Data transfer object for blockage reasons. <see cref="GroupExists"/> tells the
    /// client whether the assigned group still exists.
    /// </summary>
    public class QcBlockageReasonDto
    {
        /// <summary>
        /// The blockage code. User-assigned.
        /// </summary>
        public required string Code { get; set; }

        /// <summary>
        /// Same 200-character limit as the domain Validate; the annotation lets null through, so a
        /// blank description is rejected only by the domain check.
        /// </summary>
        [StringLength(200)]
        public string? Description { get; set; }

        /// <summary>
        /// Optional group id (<c>GROUP_ID</c>).
        /// </summary>
        public string? GroupId { get; set; }

        /// <summary>The assigned group's bitmap (for example BM00000032), null when unassigned or stale.</summary>
        public string? GroupBitmap { get; set; }

        /// <summary>The assigned group's colour id, null when unassigned or stale.</summary>
        public int? GroupColorId { get; set; }

        /// <summary>
        /// Whether the assigned group id resolves to a group; false for a stale assignment.
        /// </summary>
        public bool? GroupExists { get; set; }

        /// <summary>Icon bitmap identifier (for example BM00000015).</summary>
        public string? Bitmap { get; set; }

        /// <summary>Colour id.</summary>
        public int? ColorId { get; set; }

        /// <summary>
        /// Inspect order flag.
        /// </summary>
        public bool QcOrder { get; set; }

        /// <summary>
        /// Inspect sample flag.
        /// </summary>
        public bool Sample { get; set; }

        /// <summary>
        /// Inspect measurement flag.
        /// </summary>
        public bool Measurement { get; set; }

        /// <summary>
        /// Release block flag.
        /// </summary>
        public bool ReleaseBlock { get; set; }

        /// <summary>
        /// Validity range; either end may be null for an open range, and the domain Validate
        /// rejects a From later than To.
        /// </summary>
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// Audit values mirror the entity's ERFTSTAMP, ERFUSER, ANDTSTAMP and ANDUSER columns. The
        /// entity caps both user names at 25 characters.
        /// </summary>
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
