/*
 * Holds an absence type in business form, with the table's numeric and one-letter flag columns
 * surfaced as bools. Validate checks its id and description against required, length and
 * identifier rules.
 */
using BeasBusiness.Models.Validation;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.AbsenceType;

internal class AbsenceTypeDomain
{
    public required string AbsenceReasonId { get; set; }
    public required string Description { get; set; }
    public short? PaidPercent { get; set; }
    public short? SickPercent { get; set; }
    public short? VacationPercent { get; set; }
    public short? TrainingPercent { get; set; }
    public short? HoursType { get; set; }
    public decimal? Hours { get; set; }
    public bool PlanToActual { get; set; }
    public bool ConsiderAttendance { get; set; }
    public bool DayOff { get; set; }
    public bool Available { get; set; }
    public bool Locked { get; set; }
    public string? WageType1 { get; set; }
    public decimal? WageType1Pc { get; set; }
    public string? WageType2 { get; set; }
    public decimal? WageType2Pc { get; set; }
    public int? Color { get; set; }
    public string? BitmapId { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    /// <summary>
    /// Runs every check rather than stopping at the first failure, then throws one
    /// ValidationException whose message joins all failures with spaces; with no failures it
    /// returns normally.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(AbsenceReasonId))
            errors.Add("Absence type is required.");
        // The ?. makes this comparison false for a null id, so a null id only reports the required
        // message from the check above.
        if (AbsenceReasonId?.Length > 20)
            errors.Add("Absence type must not exceed 20 characters.");
        // The wording comes from BeasIdentifier.ErrorMessageFor, with a period appended to match
        // the other messages.
        if (!BeasIdentifier.IsValid(AbsenceReasonId))
            errors.Add(BeasIdentifier.ErrorMessageFor("Absence type") + ".");

        if (string.IsNullOrWhiteSpace(Description))
            errors.Add("Description is required.");
        if (Description?.Length > 30)
            errors.Add("Description must not exceed 30 characters.");

        // For example, a 25-character id with an empty Description produces the 20-character
        // message, any identifier message, then "Description is required.", all in one exception.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
