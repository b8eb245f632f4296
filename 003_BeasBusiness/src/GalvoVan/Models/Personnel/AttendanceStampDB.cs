/*
 * Maps one attendance punch row: a double key, the person, the punch date and time, and the shift,
 * presence-type and wage-type codes stored with it. It also carries navigations to the person and
 * presence-type rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Persistence row for attendance stamps (BEAS_ANWSTMP) - the punches a
/// time-recording terminal (FDC) and the attendance-log editor write.
/// </summary>
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_ANWSTMP")] // cSpell:disable-line
[NotAuditable("Append-only attendance stamp log")]
internal class AttendanceStampDB
{
    /// <summary>
    /// The booking number is the sole key and is a double, so lookups by key compare the exact
    /// stored value.
    /// </summary>
    [Key]
    [Column("BUCHNR_ID")]
    public double BuchNrId { get; set; }

    /// <summary>
    /// Up to 20 characters and nullable, so a stamp row may name no person.
    /// </summary>
    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersId { get; set; }

    /// <summary>
    /// Date and time of the punch are held together in one nullable value.
    /// </summary>
    [Column("STMPDATZT")]
    public DateTime? StampDateTime { get; set; }

    [Column("SCHICHT_ID")]
    [StringLength(20)]
    public string? SchichtId { get; set; }

    [Column("PRESENCETYPE")]
    [StringLength(20)]
    public string? PresenceTypeCode { get; set; }

    [Column("WAGETYPE")]
    [StringLength(20)]
    public string? WageType { get; set; }

    // Navigation properties
    public virtual PersonnelDB? Personnel { get; set; }

    public virtual PresenceTypeDB? PresenceTypeNav { get; set; }
}
