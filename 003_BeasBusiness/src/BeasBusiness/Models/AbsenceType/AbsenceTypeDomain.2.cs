/*
 * Domain form of an absence type. It carries the entity's business fields, with its flag columns
 * represented as bools and no audit columns. Validate checks only the id and the description,
 * collecting every failure before throwing a single ValidationException whose message joins them
 * with spaces.
 */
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
    /// Example: a 25-character id and a blank description produce "Absence type must not exceed 20
    /// characters. Description is required."
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(this.AbsenceReasonId))
        {
            errors.Add("Absence type is required.");
        }

        // The null check guards the Length call, so a null id is reported only as required. The
        // limits of 20 and 30 match the entity's StringLength values.
        if (this.AbsenceReasonId != null && this.AbsenceReasonId.Length > 20)
        {
            errors.Add("Absence type must not exceed 20 characters.");
        }

        if (string.IsNullOrWhiteSpace(this.Description))
        {
            errors.Add("Description is required.");
        }

        if (this.Description != null && this.Description.Length > 30)
        {
            errors.Add("Description must not exceed 30 characters.");
        }

        // Throws only when something failed, so a valid object returns silently.
        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }
}
