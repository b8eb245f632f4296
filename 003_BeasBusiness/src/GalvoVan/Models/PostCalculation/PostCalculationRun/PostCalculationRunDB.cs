/*
 * Maps rows of BEAS_POSTCALC_LINE through EF Core, with one row per recorded run of a
 * post-calculation header. The header is reachable through the PostCalculation navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PostCalculation.PostCalculationRun
{
    /// <summary>
    /// The composite key makes CalcNrId unique only within one CalcHeaderId, so run numbers repeat
    /// across headers.
    /// </summary>
    [Table("BEAS_POSTCALC_LINE")]
    [PrimaryKey(nameof(CalcHeaderId), nameof(CalcNrId))]
    [NotAuditable("Run record of the post-calculation engine (desktop of_batch_galsalor or the web batch run), not maintained by hand")]
    [NoPermissionResource("Covered by 'post-calculations'")]
    internal class PostCalculationRunDB
    {
        [Column("CALC_HEADER_ID")]
        public int CalcHeaderId { get; set; }

        [Column("CALCNR_ID")]
        public int CalcNrId { get; set; }

        /// <summary>
        /// This is a navigation to the owning header, matched on CalcHeaderId.
        /// </summary>
        public virtual PostCalculationDB PostCalculation { get; set; }

        [Column("CALCDATE")]
        public DateTime? CalcDate { get; set; }

        [Column("INFO")]
        [StringLength(100)]
        public string? Info { get; set; }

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
}
