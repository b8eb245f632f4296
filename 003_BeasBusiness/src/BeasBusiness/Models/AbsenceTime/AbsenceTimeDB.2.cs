/*
 * Entity mapped to the absence-time table, with one row per booked absence keyed by an integer
 * booking number. Its attributes register it for auditing under the Attendance category and exempt
 * it from having its own permission resource, pointing to personnel instead. StringLength values
 * bound the text columns, and every column except the key is nullable.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace BeasBusiness.Models.AbsenceTime;

[Table("BEAS_ABWZEIT")]
[Auditable("Absence", Category = "Attendance")]
[NoPermissionResource("Covered by 'personnel'")]
internal class AbsenceTimeDB
{
    [Key]
    [Column("BUCHNR_ID")]
    public int BuchNrId { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersId { get; set; }

    [Column("ABWGRND_ID")]
    [StringLength(20)]
    public string? AbsenceReasonId { get; set; }

    [Column("BEZ")]
    [StringLength(30)]
    public string? Description { get; set; }

    /// <summary>
    /// Start and end of the absence, both nullable; no ordering between them is checked in this
    /// class.
    /// </summary>
    [Column("VON")]
    public DateTime? Von { get; set; }

    [Column("BIS")]
    public DateTime? Bis { get; set; }

    [Column("ABWSTD")]
    public decimal? Hours { get; set; }

    /// <summary>
    /// One-character flag columns stored as text, unlike the short-typed flag columns that follow.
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

    [Column("IfAvailable")]
    public int? IfAvailable { get; set; }

    /// <summary>
    /// Two wage types, each paired with its own percentage column.
    /// </summary>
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
    /// Audit columns for creation and last change; the user names are capped at 25 characters.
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
