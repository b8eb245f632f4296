/*
 * Maps the BEAS_ABWGRUND table of absence reasons, keyed by the string AbsenceReasonId in column
 * ABWGRND_ID, the column AbsenceTimeDB uses to point at a reason. Every property is nullable at
 * this level, the key included, so required-field and length rules are checked by
 * AbsenceTypeDomain.Validate. The class is registered as the "absence-types" permission resource
 * in the Master Data module and as auditable "AbsenceType", both under the Attendance category.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.AbsenceType;

[Table("BEAS_ABWGRUND")]
[PermissionResource("absence-types", Category = "Attendance", Module = "Master Data")]
[Auditable("AbsenceType", Category = "Attendance")]
internal class AbsenceTypeDB
{
    /// <summary>
    /// The 20-character length matches the limit that AbsenceTypeDomain.Validate enforces on the
    /// id.
    /// </summary>
    [Key, Column("ABWGRND_ID"), StringLength(20)]
    public string? AbsenceReasonId { get; set; }

    /// <summary>
    /// The 30-character length matches the Description check in AbsenceTypeDomain.Validate.
    /// </summary>
    [Column("BEZ"), StringLength(30)]
    public string? Description { get; set; }

    /// <summary>
    /// The four percentage columns are stored as short, and AbsenceTypeDto bounds each of them to 0
    /// to 100.
    /// </summary>
    [Column("BEZ_PROZENT")]
    public short? PaidPercent { get; set; }

    [Column("KRANK_PROZENT")]
    public short? SickPercent { get; set; }

    [Column("URLAUB_PROZENT")]
    public short? VacationPercent { get; set; }

    [Column("SCHULUNG_PROZENT")]
    public short? TrainingPercent { get; set; }

    [Column("TAG_STD_ART")]
    public short? HoursType { get; set; }

    /// <summary>
    /// AbsenceTypeDto limits Hours to 0 to 24, while this column sets no precision.
    /// </summary>
    [Column("ABWSTD")]
    public decimal? Hours { get; set; }

    [Column("ADDSOLLSTD"), StringLength(1)]
    public string? AddSollStd { get; set; }

    [Column("ZEITBEACHTUNG"), StringLength(1)]
    public string? ZeitBeachtung { get; set; }

    [Column("ANWBEACHTUNG")]
    public short? AnwBeachtung { get; set; }

    [Column("FREE_OF_WORK")]
    public short? FreeOfWork { get; set; }

    /// <summary>
    /// Locked and IfAvailable are int columns here, whereas AbsenceTypeDomain and AbsenceTypeDto
    /// expose Locked and Available as bool.
    /// </summary>
    [Column("Locked")]
    public int? Locked { get; set; }

    [Column("IfAvailable")]
    public int? IfAvailable { get; set; }

    [Column("WAGETYPE1"), StringLength(20)]
    public string? WageType1 { get; set; }

    /// <summary>
    /// Precision(18, 0) keeps no decimal places, so a percentage such as 12.5 would not keep its
    /// fraction in the column.
    /// </summary>
    [Column("WAGETYPE1PC"), Precision(18, 0)]
    public decimal? WageType1Pc { get; set; }

    [Column("WAGETYPE2"), StringLength(20)]
    public string? WageType2 { get; set; }

    [Column("WAGETYPE2PC"), Precision(18, 0)]
    public decimal? WageType2Pc { get; set; }

    [Column("Color")]
    public int? Color { get; set; }

    [Column("BITMAP_ID"), StringLength(50)]
    public string? BitmapId { get; set; }

    [Column("UDF1"), StringLength(50)]
    public string? UDF1 { get; set; }

    [Column("UDF2"), StringLength(50)]
    public string? UDF2 { get; set; }

    [Column("UDF3"), StringLength(50)]
    public string? UDF3 { get; set; }

    [Column("UDF4"), StringLength(50)]
    public string? UDF4 { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER"), StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER"), StringLength(25)]
    public string? ModifiedUser { get; set; }
}
