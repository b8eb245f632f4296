/*
 * Maps one row of BEAS_PERS_RGLARBZEIT through Entity Framework Core, keyed by personnel ID plus
 * valid-from date, so one person can hold several rows that differ only in their start date. The
 * columns mirror the properties of PersonnelShiftModelDomain, which validates them, and of
 * PersonnelShiftModelDto. That DTO also carries the four audit columns. The Auditable attribute
 * records changes under the name PersonnelShiftModel in the Attendance category, and
 * NoPermissionResource gives it no permission resource of its own.
 */
namespace BeasBusiness.Models.Personnel
{
    using System;
    using BeasBusiness.Models.Audit;
    using BeasBusiness.Models.Permission;
    using Microsoft.EntityFrameworkCore;
    using global::System.ComponentModel.DataAnnotations;
    using global::System.ComponentModel.DataAnnotations.Schema;

    [Table("BEAS_PERS_RGLARBZEIT")]
    [PrimaryKey(nameof(PersId), nameof(VonDatum))]
    [NoPermissionResource("Covered by 'personnel'")]
    [Auditable("PersonnelShiftModel", Category = "Attendance")]
    internal class PersonnelRuleWorkingTimeDB
    {
        /// <summary>
        /// A parameterless constructor leaves every property at its default, so EF Core can create
        /// instances while loading rows.
        /// </summary>
        public PersonnelRuleWorkingTimeDB() { }

        /// <summary>
        /// First half of the composite key. The 20-character limit matches the one Validate
        /// enforces on the domain side, and null! only silences nullability warnings, so a value
        /// must be set before saving.
        /// </summary>
        [Column("PERS_ID")]
        [StringLength(20)]
        public string PersId { get; set; } = null!;

        /// <summary>
        /// Second key part. It is non-nullable, so an unset date is stored as DateTime's default
        /// value, which domain validation rejects.
        /// </summary>
        [Column("VON_DATUM")]
        public DateTime VonDatum { get; set; }

        /// <summary>
        /// Null means the rule has no end. When it is set, domain validation requires it to be on
        /// or after VonDatum.
        /// </summary>
        [Column("BIS_DATUM")]
        public DateTime? BisDatum { get; set; }

        [Column("STDRGL_ID")]
        [StringLength(20)]
        public string? StdRglId { get; set; }

        [Column("ReportName")]
        [StringLength(20)]
        public string? ReportName { get; set; }

        /// <summary>
        /// First of seven per-weekday code columns, Monday through Sunday, in the same order in
        /// which ShiftCodes labels them Monday to Sunday.
        /// </summary>
        [Column("RGL_MO")]
        [StringLength(20)]
        public string? RglMo { get; set; }

        [Column("RGL_DI")]
        [StringLength(20)]
        public string? RglDi { get; set; }

        [Column("RGL_MI")]
        [StringLength(20)]
        public string? RglMi { get; set; }

        [Column("RGL_DO")]
        [StringLength(20)]
        public string? RglDo { get; set; }

        [Column("RGL_FR")]
        [StringLength(20)]
        public string? RglFr { get; set; }

        [Column("RGL_SA")]
        [StringLength(20)]
        public string? RglSa { get; set; }

        [Column("RGL_SO")]
        [StringLength(20)]
        public string? RglSo { get; set; }

        /// <summary>
        /// Seven per-weekday absence type codes, ordered Monday to Sunday like AbsenceCodes on the
        /// domain model.
        /// </summary>
        [Column("ABW_MO")]
        [StringLength(20)]
        public string? AbwMo { get; set; }

        [Column("ABW_DI")]
        [StringLength(20)]
        public string? AbwDi { get; set; }

        [Column("ABW_MI")]
        [StringLength(20)]
        public string? AbwMi { get; set; }

        [Column("ABW_DO")]
        [StringLength(20)]
        public string? AbwDo { get; set; }

        [Column("ABW_FR")]
        [StringLength(20)]
        public string? AbwFr { get; set; }

        [Column("ABW_SA")]
        [StringLength(20)]
        public string? AbwSa { get; set; }

        [Column("ABW_SO")]
        [StringLength(20)]
        public string? AbwSo { get; set; }

        /// <summary>
        /// Nullable in the table, but domain validation accepts only a value from EditorModes.
        /// </summary>
        [Column("RGL_ART")]
        public short? RglArt { get; set; }

        /// <summary>
        /// Four rotation codes, which the domain model labels 1. Week to 4. Week. RglRotierDatum
        /// below is the only date column in this group.
        /// </summary>
        [Column("RGL_ROTIER1")]
        [StringLength(20)]
        public string? RglRotier1 { get; set; }

        [Column("RGL_ROTIER2")]
        [StringLength(20)]
        public string? RglRotier2 { get; set; }

        [Column("RGL_ROTIER3")]
        [StringLength(20)]
        public string? RglRotier3 { get; set; }

        [Column("RGL_ROTIER4")]
        [StringLength(20)]
        public string? RglRotier4 { get; set; }

        [Column("RGL_ROTIER_DATUM")]
        public DateTime? RglRotierDatum { get; set; }

        /// <summary>
        /// Six selection codes, labelled Selection 1 to Selection 6 by the domain model, each up to
        /// 20 characters.
        /// </summary>
        [Column("RGL_AUSW1")]
        [StringLength(20)]
        public string? RglAusw1 { get; set; }

        [Column("RGL_AUSW2")]
        [StringLength(20)]
        public string? RglAusw2 { get; set; }

        [Column("RGL_AUSW3")]
        [StringLength(20)]
        public string? RglAusw3 { get; set; }

        [Column("RGL_AUSW4")]
        [StringLength(20)]
        public string? RglAusw4 { get; set; }

        [Column("RGL_AUSW5")]
        [StringLength(20)]
        public string? RglAusw5 { get; set; }

        [Column("RGL_AUSW6")]
        [StringLength(20)]
        public string? RglAusw6 { get; set; }

        /// <summary>
        /// The only string column among the overtime fields. The decimal pairs below use
        /// Precision(19, 6), which allows 13 digits before the point and 6 after.
        /// </summary>
        [Column("UEBER1_ZEIT")]
        [StringLength(20)]
        public string? Ueber1Zeit { get; set; }

        [Column("UEBER1_BIS_STD")]
        [Precision(19, 6)]
        public decimal? Ueber1BisStd { get; set; }

        [Column("UEBER1_BIS_PROZENT")]
        [Precision(19, 6)]
        public decimal? Ueber1BisProzent { get; set; }

        [Column("UEBER2_BIS_STD")]
        [Precision(19, 6)]
        public decimal? Ueber2BisStd { get; set; }

        [Column("UEBER2_BIS_PROZENT")]
        [Precision(19, 6)]
        public decimal? Ueber2BisProzent { get; set; }

        [Column("UEBER3_BIS_STD")]
        [Precision(19, 6)]
        public decimal? Ueber3BisStd { get; set; }

        [Column("UEBER3_BIS_PROZENT")]
        [Precision(19, 6)]
        public decimal? Ueber3BisProzent { get; set; }

        [Column("UEBER4_BIS_STD")]
        [Precision(19, 6)]
        public decimal? Ueber4BisStd { get; set; }

        [Column("UEBER4_BIS_PROZENT")]
        [Precision(19, 6)]
        public decimal? Ueber4BisProzent { get; set; }

        /// <summary>
        /// Hour-type values with the same 19,6 precision. Validate applies no range checks to them,
        /// so negative or zero values are accepted.
        /// </summary>
        [Column("SOLLSTUNDEN")]
        [Precision(19, 6)]
        public decimal? Sollstunden { get; set; }

        [Column("MAXKONTO")]
        [Precision(19, 6)]
        public decimal? Maxkonto { get; set; }

        [Column("SOLLTGSTUNDEN1")]
        [Precision(19, 6)]
        public decimal? Solltgstunden1 { get; set; }

        [Column("SOLLTGSTUNDEN2")]
        [Precision(19, 6)]
        public decimal? Solltgstunden2 { get; set; }

        [Column("SOLLTGSTUNDEN3")]
        [Precision(19, 6)]
        public decimal? Solltgstunden3 { get; set; }

        /// <summary>
        /// Audit columns, wider than the 20-character code columns at 25 characters. The domain
        /// model has no counterparts, so Validate never checks them.
        /// </summary>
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
