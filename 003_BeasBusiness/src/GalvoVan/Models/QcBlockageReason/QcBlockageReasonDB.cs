using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.QcBlockageReason
{
    /// <summary>
    /// Database entity for <c>BEAS_QSSPERRGRUND</c>: blockage reasons used by the inspection
    /// (decision) process when an order gets blocked or released. A reason controls which of
    /// the order decisions ("set inspection", "inspect sample", "measure position", "release
    /// block") are available and carries presentation hints (colour id, bitmap).
    /// <para>
    /// Every column maps onto the English domain name via explicit <c>Column</c> attributes.
    /// </para>
    /// </summary>
    [Table("BEAS_QSSPERRGRUND")]
    [PrimaryKey(nameof(Code))]
    [Auditable("QcBlockageReason", Category = "QualityControl")]
    [PermissionResource("qc-blockage-reasons", Category = "Quality Control",
        Module = "Master Data")]
    internal class QcBlockageReasonDB
    {
        /// <summary>
        /// Blockage code (<c>SPERRGRUNDID</c>). The code is user-assigned.
        /// </summary>
        [Column("SPERRGRUNDID")]
        [StringLength(20)]
        public required string Code { get; set; }

        /// <summary>
        /// Description (<c>SPERRGRUND</c>). Nullable on the wire; the UI requires it.
        /// </summary>
        [Column("SPERRGRUND")]
        public string? Description { get; set; }

        /// <summary>
        /// Group id (<c>GROUP_ID</c>). No foreign key is enforced.
        /// </summary>
        [Column("GROUP_ID")]
        [StringLength(20)]
        public string? GroupId { get; set; }

        /// <summary>Icon bitmap identifier (<c>BITMAP</c>), for example BM00000015.</summary>
        [Column("BITMAP")]
        [StringLength(50)]
        public string? Bitmap { get; set; }

        /// <summary>
        /// Colour id (<c>COLORID</c>).
        /// </summary>
        [Column("COLORID")]
        public int? ColorId { get; set; }

        /// <summary>
        /// Inspect order flag (<c>InOrder</c>).
        /// </summary>
        [Column("InOrder")]
        public int? QcOrder { get; set; }

        /// <summary>
        /// Inspect sample flag (<c>InMeasuring</c>).
        /// </summary>
        [Column("InMeasuring")]
        public int? Sample { get; set; }

        /// <summary>
        /// Inspect measurement flag (<c>InMeasuringPos</c>).
        /// </summary>
        [Column("InMeasuringPos")]
        public int? Measurement { get; set; }

        /// <summary>
        /// Release block flag (<c>BlockOk</c>).
        /// </summary>
        [Column("BlockOk")]
        public int? ReleaseBlock { get; set; }

        /// <summary>Valid from (<c>FromDate</c>).</summary>
        [Column("FromDate")]
        public DateTime? ValidFrom { get; set; }

        /// <summary>Valid to (<c>ToDate</c>).</summary>
        [Column("ToDate")]
        public DateTime? ValidTo { get; set; }

        /// <summary>Creation timestamp (<c>ERFTSTAMP</c>).</summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        /// <summary>Creation user (<c>ERFUSER</c>).</summary>
        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        /// <summary>Modification timestamp (<c>ANDTSTAMP</c>).</summary>
        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        /// <summary>Modification user (<c>ANDUSER</c>).</summary>
        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
