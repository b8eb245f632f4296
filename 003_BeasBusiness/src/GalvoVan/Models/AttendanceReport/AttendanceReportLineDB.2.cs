/*
 * Maps one row of the BEAS_PERS_ANWREPORT_LINE table, keyed by report name plus line number. Each
 * row holds a line type, a colour id and nine numbered pairs of cell type and cell text. Because
 * the key is composite, a LineNumber is unique only within its ReportName. TypId is nullable here,
 * but it is a plain int in AttendanceReportLineDomain and AttendanceReportLineDto, so a stored
 * null has no direct value there.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.AttendanceReport
{
    /// <summary>
    /// A single line of an attendance report layout.
    /// </summary>
    [Table("BEAS_PERS_ANWREPORT_LINE")]
    [PrimaryKey(nameof(ReportName), nameof(LineNumber))]
    [NotAuditable("Bulk-replaced layout detail; no audit columns on the table")]
    [NoPermissionResource("Covered by 'attendance-reports'")]
    internal class AttendanceReportLineDB
    {
        /// <summary>
        /// First part of the composite key, limited to 20 characters.
        /// </summary>
        [Column("ReportName"), StringLength(20)]
        public string ReportName { get; set; }

        /// <summary>
        /// Second key part; the same number can repeat under different report names.
        /// </summary>
        [Column("LineNumber")]
        public int LineNumber { get; set; }

        [Column("TYP_ID")]
        public int? TypId { get; set; }

        /// <summary>
        /// ColorId has no counterpart in AttendanceReportLineDto.
        /// </summary>
        [Column("COLOR_ID")]
        public int? ColorId { get; set; }

        [Column("TAB1_TYP")]
        public int? Tab1Typ { get; set; }

        /// <summary>
        /// Each cell text column allows 200 characters, the same limit
        /// AttendanceReportLineDomain.Validate enforces.
        /// </summary>
        [Column("TAB1_TEXT"), StringLength(200)]
        public string Tab1Text { get; set; }

        [Column("TAB2_TYP")]
        public int? Tab2Typ { get; set; }

        [Column("TAB2_TEXT"), StringLength(200)]
        public string Tab2Text { get; set; }

        [Column("TAB3_TYP")]
        public int? Tab3Typ { get; set; }

        [Column("TAB3_TEXT"), StringLength(200)]
        public string Tab3Text { get; set; }

        [Column("TAB4_TYP")]
        public int? Tab4Typ { get; set; }

        [Column("TAB4_TEXT"), StringLength(200)]
        public string Tab4Text { get; set; }

        [Column("TAB5_TYP")]
        public int? Tab5Typ { get; set; }

        [Column("TAB5_TEXT"), StringLength(200)]
        public string Tab5Text { get; set; }

        [Column("TAB6_TYP")]
        public int? Tab6Typ { get; set; }

        [Column("TAB6_TEXT"), StringLength(200)]
        public string Tab6Text { get; set; }

        [Column("TAB7_TYP")]
        public int? Tab7Typ { get; set; }

        [Column("TAB7_TEXT"), StringLength(200)]
        public string Tab7Text { get; set; }

        [Column("TAB8_TYP")]
        public int? Tab8Typ { get; set; }

        [Column("TAB8_TEXT"), StringLength(200)]
        public string Tab8Text { get; set; }

        [Column("TAB9_TYP")]
        public int? Tab9Typ { get; set; }

        /// <summary>
        /// The ninth pair is the last; the DTO mirrors all nine pairs.
        /// </summary>
        [Column("TAB9_TEXT"), StringLength(200)]
        public string Tab9Text { get; set; }
    }
}
