/*
 * Maps rows of the BEAS_ABWZEIT table to an entity keyed by BuchNrId, with one nullable property
 * per column and string lengths matching the column sizes. Each row ties a PersId to an
 * AbsenceReasonId, a Von/Bis pair, hours, two wage types with percentages, four UDF text fields
 * and created/modified stamps. It is marked auditable as "Absence" in the Attendance category and
 * is declared to have no permission resource of its own.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.AbsenceTime;

[Table("BEAS_ABWZEIT")]
[Auditable("Absence", Category = "Attendance")]
// Administered from the personnel screen, which carries its own permission checks.
[NoPermissionResource("Covered by 'personnel'")]
internal class AbsenceTimeDB
{
    /// <summary>
    /// Single-column integer key; it is the only non-nullable property, so every other column may
    /// be absent.
    /// </summary>
    [Key, Column("BUCHNR_ID")]
    public int BuchNrId { get; set; }

    [Column("PERS_ID"), StringLength(20)]
    public string? PersId { get; set; }

    /// <summary>
    /// Uses the same column name, ABWGRND_ID, as the key of AbsenceTypeDB, which is how a row
    /// refers to its absence reason.
    /// </summary>
    [Column("ABWGRND_ID"), StringLength(20)]
    public string? AbsenceReasonId { get; set; }

    [Column("BEZ"), StringLength(30)]
    public string? Description { get; set; }

    /// <summary>
    /// Von and Bis are both nullable, and nothing in this class requires either one or checks their
    /// order.
    /// </summary>
    [Column("VON")]
    public DateTime? Von { get; set; }

    [Column("BIS")]
    public DateTime? Bis { get; set; }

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
    /// This is the only property here that carries ZeroOneFlag, with the argument 0; the other
    /// flag-like columns have no such marker.
    /// </summary>
    [ZeroOneFlag(0), Column("IfAvailable")]
    public int? IfAvailable { get; set; }

    [Column("WAGETYPE1"), StringLength(20)]
    public string? WageType1 { get; set; }

    /// <summary>
    /// None of the decimal columns here sets a precision, unlike the wage percentages in
    /// AbsenceTypeDB, which are fixed at (18, 0).
    /// </summary>
    [Column("WAGETYPE1PC")]
    public decimal? WageType1Pc { get; set; }

    [Column("WAGETYPE2"), StringLength(20)]
    public string? WageType2 { get; set; }

    [Column("WAGETYPE2PC")]
    public decimal? WageType2Pc { get; set; }

    [Column("UDF1"), StringLength(50)]
    public string? UDF1 { get; set; }

    [Column("UDF2"), StringLength(50)]
    public string? UDF2 { get; set; }

    [Column("UDF3"), StringLength(50)]
    public string? UDF3 { get; set; }

    [Column("UDF4"), StringLength(50)]
    public string? UDF4 { get; set; }

    /// <summary>
    /// The created and modified stamps are plain nullable columns, and nothing in this class fills
    /// them in.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER"), StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER"), StringLength(25)]
    public string? ModifiedUser { get; set; }
}
