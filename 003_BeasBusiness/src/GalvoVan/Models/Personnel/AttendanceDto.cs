/*
 * Read model for one attendance record. It carries the recorded values, a parallel set of Rech*
 * values, hours derived from both minute durations, and the description, image and colour joined
 * for shift, period rule and wage type. It also holds Manual, Changed and Locked flags and
 * created/modified audit stamps.
 */
using System;

namespace BeasBusiness.Models.Personnel;

public class AttendanceDto
{
    /// <summary>
    /// BuchNrId is a double here, while the absence read model uses int.
    /// </summary>
    public double BuchNrId { get; set; }
    public required string PersId { get; set; }
    public DateTime VonDat { get; set; }
    public DateTime? BisDat { get; set; }
    public decimal? DauerMin { get; set; }
    /// <summary>= DauerMin / 60 (hours).</summary>
    public decimal? DauerStd
    {
        get {
            const int minutesPerHour = 60;
            // Decimal division keeps the fraction, so 90 minutes gives 1.5 and 20 minutes gives
            // about 0.3333. A null DauerMin gives null instead of 0.
            return DauerMin is { } minutes ? minutes / minutesPerHour : null;
        }
    }
    public bool Manual { get; set; }
    public bool Changed { get; set; }
    public string? OrginalZeit { get; set; }
    public bool Locked { get; set; }
    public string? SchichtId { get; set; }
    public string? StdRglId { get; set; }
    public string? WageType { get; set; }
    public string? KststId { get; set; }
    public int? BplId { get; set; }
    public string? BplName { get; set; }
    public string? Info { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public DateTime? VonRechDat { get; set; }
    public DateTime? BisRechDat { get; set; }
    /// <summary>
    /// RechDauerMin is stored independently of DauerMin. Nothing here keeps the two durations in
    /// step.
    /// </summary>
    public decimal? RechDauerMin { get; set; }
    /// <summary>= RechDauerMin / 60 (hours).</summary>
    public decimal? RechDauerStd
    {
        get {
            const int minutesPerHour = 60;
            // This is the same derivation as DauerStd, so 45 minutes gives 0.75 and null stays
            // null.
            return RechDauerMin is { } minutes ? minutes / minutesPerHour : null;
        }
    }
    public DateTime? BewertungDat { get; set; }
    public string? RechSchichtId { get; set; }
    public string? RechStdRglId { get; set; }
    public string? RechWageType { get; set; }
    /// <summary>Joined ShiftsDB.Description.</summary>
    public string? ShiftDescription { get; set; }
    /// <summary>Joined StandardPeriodRuleDB.Description.</summary>
    public string? PeriodRuleDescription { get; set; }
    /// <summary>Joined WageTypesDB.Description.</summary>
    public string? WageTypeDescription { get; set; }
    /// <summary>Joined ShiftsDB.Img.</summary>
    public string? ShiftBitmapId { get; set; }
    /// <summary>Joined StandardPeriodRuleDB.Img.</summary>
    public string? PeriodRuleBitmapId { get; set; }
    /// <summary>Joined WageTypesDB.Img.</summary>
    public string? WageTypeBitmapId { get; set; }
    /// <summary>Joined ShiftsDB.Color.</summary>
    public int? ShiftColor { get; set; }
    /// <summary>Joined StandardPeriodRuleDB.Color.</summary>
    public int? PeriodRuleColor { get; set; }
    /// <summary>Joined WageTypesDB.Color.</summary>
    public int? WageTypeColor { get; set; }
    /// <summary>
    /// Audit fields are nullable, so a record without stamps maps to null.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
