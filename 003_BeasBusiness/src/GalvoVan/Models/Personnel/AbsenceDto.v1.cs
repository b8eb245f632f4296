/*
 * Carries an absence record outward. Besides the fields of AbsenceDomain it adds BuchNrId,
 * readable descriptions for the reason and both wage types, a ConsiderTime flag, and
 * created/modified timestamps and users. It has no validation of its own, and the audit fields are
 * nullable, so readers must handle them being unset.
 */
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Personnel;

public class AbsenceDto
{
    public int BuchNrId { get; set; }
    public required string PersId { get; set; }
    public string? AbsenceReasonId { get; set; }
    public string? ReasonDescription { get; set; }
    public string? Description { get; set; }
    public DateTime Von { get; set; }
    public DateTime Bis { get; set; }
    public decimal? Hours { get; set; }
    public string? WageType1 { get; set; }
    public decimal? WageType1Pc { get; set; }
    public string? WageType2 { get; set; }
    public decimal? WageType2Pc { get; set; }
    public string? WageType1Description { get; set; }
    public string? WageType2Description { get; set; }
    public bool PlanToActual { get; set; }
    public bool ConsiderAttendance { get; set; }
    public bool DayOff { get; set; }
    public bool Available { get; set; }
    public bool ConsiderTime { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
