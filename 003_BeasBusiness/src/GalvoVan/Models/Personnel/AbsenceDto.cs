/*
 * Read model for one recorded absence. It carries the fields of the absence write request plus an
 * int BuchNrId, the description, image and colour joined from the absence reason and from both
 * wage types, the reason's InDuration flag as ConsiderTime, and created/modified audit stamps. The
 * joined values are nullable, so a reason or wage type without a match leaves them null.
 */
using System;

namespace BeasBusiness.Models.Personnel;

public class AbsenceDto
{
    public int BuchNrId { get; set; }
    public required string PersId { get; set; }
    /// <summary>References AbsenceReasonDB.Id</summary>
    public string? AbsenceReasonId { get; set; }
    /// <summary>Joined AbsenceReasonDB.Description.</summary>
    public string? ReasonDescription { get; set; }
    /// <summary>Joined AbsenceReasonDB.Img.</summary>
    public string? AbsenceReasonBitmapId { get; set; }
    /// <summary>Joined AbsenceReasonDB.Color.</summary>
    public int? AbsenceReasonColor { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// The order of Von and Bis is checked in AbsenceDomain.Validate, not on this read model, which
    /// only carries the stored values.
    /// </summary>
    public DateTime Von { get; set; }
    public DateTime Bis { get; set; }
    /// <summary>
    /// Hours is nullable here as on the write request, where Validate limits it to 0 through 24.
    /// </summary>
    public decimal? Hours { get; set; }
    public string? WageType1 { get; set; }
    /// <summary>
    /// Validate checks no range for WageType1Pc or WageType2Pc.
    /// </summary>
    public decimal? WageType1Pc { get; set; }
    public string? WageType2 { get; set; }
    public decimal? WageType2Pc { get; set; }
    /// <summary>Joined WageTypesDB.Description for WageType1.</summary>
    public string? WageType1Description { get; set; }
    /// <summary>Joined WageTypesDB.Description for WageType2.</summary>
    public string? WageType2Description { get; set; }
    /// <summary>Joined WageTypesDB.Img for WageType1.</summary>
    public string? WageType1BitmapId { get; set; }
    /// <summary>Joined WageTypesDB.Img for WageType2.</summary>
    public string? WageType2BitmapId { get; set; }
    /// <summary>Joined WageTypesDB.Color for WageType1.</summary>
    public int? WageType1Color { get; set; }
    /// <summary>Joined WageTypesDB.Color for WageType2.</summary>
    public int? WageType2Color { get; set; }
    public bool PlanToActual { get; set; }
    public bool ConsiderAttendance { get; set; }
    public bool DayOff { get; set; }
    public bool Available { get; set; }
    /// <summary>Joined AbsenceReasonDB.InDuration.</summary>
    public bool ConsiderTime { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    /// <summary>
    /// Audit fields are nullable, so a record without stamps maps to null rather than a default
    /// date.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
