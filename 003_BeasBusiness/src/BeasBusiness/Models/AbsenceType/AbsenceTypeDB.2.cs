/*
 * Entity mapped to the absence reason table, keyed by a string reason id of up to 20 characters.
 * Unlike absence times, it is its own permission resource, "absence-types", under Master Data in
 * the Attendance module, and it is audited as AbsenceType. Rows hold paid, sick, vacation and
 * training percentages, default hours, flag columns, two wage types with percentages, display
 * settings and four user-defined fields.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace BeasBusiness.Models.AbsenceType;

[PermissionResource("absence-types", Category = "Master Data", Module = "Attendance")]
[Table("BEAS_ABWGRUND")]
[Auditable("AbsenceType", Category = "Attendance")]
internal class AbsenceTypeDB
{
    /// <summary>
    /// The key is declared as a nullable string; the domain model requires it and rejects blank
    /// values.
    /// </summary>
    [Key]
    [Column("ABWGRND_ID")]
    [StringLength(20)]
    public string? AbsenceReasonId { get; set; }

    [Column("BEZ")]
    [StringLength(30)]
    public string? Description { get; set; }

    /// <summary>
    /// Percentages are stored as shorts with no limit here; the DTO restricts them to 0–100 through
    /// Range.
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

    [Column("ABWSTD")]
    public decimal? Hours { get; set; }

    /// <summary>
    /// These flags are one-character text columns, while Locked and IfAvailable below are int
    /// columns.
    /// </summary>
    [Column("ADDSOLLSTD")]
    [StringLength(1)]
    public string? AddSollStd { get; set; }

    [Column("ZEITBEACHTUNG")]
    [StringLength(1)]
    public string? ZeitBeachtung { get; set; }

    [Column("ANWBEACHTUNG")]
    public short? AnwBeachtung { get; set; }

    [Column("FREE_OF_WORK")]
    public short? FreeOfWork { get; set; }

    /// <summary>
    /// Stored as an int, although the domain and DTO both expose a bool Locked.
    /// </summary>
    [Column("Locked")]
    public int? Locked { get; set; }

    [Column("IfAvailable")]
    public int? IfAvailable { get; set; }

    [Column("WAGETYPE1")]
    [StringLength(20)]
    public string? WageType1 { get; set; }

    [Column("WAGETYPE1PC")]
    public decimal? WageType1Pc { get; set; }

    [Column("WAGETYPE2")]
    [StringLength(20)]
    public string? WageType2 { get; set; }

    [Column("WAGETYPE2PC")]
    public decimal? WageType2Pc { get; set; }

    /// <summary>
    /// Color is a plain int, and the bitmap reference is text of up to 50 characters.
    /// </summary>
    [Column("Color")]
    public int? Color { get; set; }

    [Column("BITMAP_ID")]
    [StringLength(50)]
    public string? BitmapId { get; set; }

    [Column("UDF1")]
    [StringLength(50)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(50)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(50)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(50)]
    public string? UDF4 { get; set; }

    /// <summary>
    /// Audit columns; the domain model has no counterparts for them.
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
