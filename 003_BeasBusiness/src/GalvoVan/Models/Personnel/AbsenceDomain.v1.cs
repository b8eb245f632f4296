/*
 * Holds one absence entry for a person and checks it before use. The entry has a From/To date
 * range, optional hours, a reason, a description, up to two wage types with percentages, and four
 * flags. Nothing is checked on assignment; Validate must be called explicitly. It gathers every
 * broken rule and then throws a single ValidationException whose message joins all texts with
 * spaces.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

internal class AbsenceDomain
{
    public required string PersId { get; set; }
    public string? AbsenceReasonId { get; set; }
    public string? Description { get; set; }
    public DateTime Von { get; set; }
    public DateTime Bis { get; set; }
    public decimal? Hours { get; set; }
    public string? WageType1 { get; set; }
    public decimal? WageType1Pc { get; set; }
    public string? WageType2 { get; set; }
    public decimal? WageType2Pc { get; set; }
    public bool PlanToActual { get; set; }
    public bool ConsiderAttendance { get; set; }
    public bool DayOff { get; set; }
    public bool Available { get; set; }

    /// <summary>
    /// All checks run before throwing so the caller sees every problem at once. For example, a
    /// blank PersId together with Bis before Von gives "Personnel is required. To must not be
    /// earlier than From."
    /// </summary>
    public void Validate()
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(PersId))
                errors.Add("Personnel is required.");
            // A whitespace-only ID fails the required check above but is still measured here. The
            // null test keeps Length from being read when null was assigned despite the required
            // modifier.
            if (PersId != null && PersId.Length > 20)
                errors.Add("Personnel ID must not exceed 20 characters.");

            if (string.IsNullOrWhiteSpace(AbsenceReasonId))
                errors.Add("Absence reason is required.");
            if (AbsenceReasonId != null && AbsenceReasonId.Length > 20)
                errors.Add("Absence reason must not exceed 20 characters.");

            // DateTime's default value counts as "not entered".
            if (Von == default)
                errors.Add("From date is required.");
            if (Bis == default)
                errors.Add("To date is required.");
            // The order is compared only when both dates are set, so a missing date reports just
            // one error instead of also reporting a wrong order.
            if (Von != default && Bis != default && Bis < Von)
                errors.Add("To must not be earlier than From.");

            if (Description != null && Description.Length > 30)
                errors.Add("Description must not exceed 30 characters.");

            // Null Hours matches neither bound and passes, and the limits 0 and 24 themselves are
            // accepted.
            if (Hours is < 0 or > 24)
                errors.Add("Hours must be between 0 and 24.");

            if (WageType1 != null && WageType1.Length > 20)
                errors.Add("Wage type 1 must not exceed 20 characters.");
            if (WageType2 != null && WageType2.Length > 20)
                errors.Add("Wage type 2 must not exceed 20 characters.");

            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }
}
