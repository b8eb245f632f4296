/*
 * Holds an absence write request and checks it before use. Validate runs every rule and adds each
 * failure to one list. It then throws a single ValidationException whose message joins the texts
 * with spaces, so the caller sees all problems at once rather than only the first. The rules cover
 * the required ids, both dates and their order, length limits, and Hours between 0 and 24.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Absence recording write request.
/// </summary>
internal class AbsenceDomain
{
    /// <summary>Personnel id.</summary>
    public required string PersId { get; set; }
    /// <summary>References AbsenceReasonDB.Id</summary>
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
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    /// <summary>
    /// Throws <see cref="ValidationException"/> with all collected messages.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Personnel is required.");
        // PersId is declared required but can still be null at run time, so it is null-guarded. A
        // whitespace-only id longer than 20 characters fails both checks and reports both
        // messages.
        if (PersId != null && PersId.Length > 20)
            errors.Add("Personnel ID must not exceed 20 characters.");

        if (string.IsNullOrWhiteSpace(AbsenceReasonId))
            errors.Add("Absence reason is required.");
        if (AbsenceReasonId != null && AbsenceReasonId.Length > 20)
            errors.Add("Absence reason must not exceed 20 characters.");

        // An unset DateTime is DateTime.MinValue (0001-01-01 00:00), so the default value is
        // treated as a missing date.
        if (Von == default) errors.Add("From date is required.");
        if (Bis == default) errors.Add("To date is required.");
        // The order check runs only when both dates are set, so a missing date does not also
        // produce an ordering message.
        if (Von != default && Bis != default && Bis < Von)
            errors.Add("To must not be earlier than From.");

        if (Description != null && Description.Length > 30)
            errors.Add("Description must not exceed 30 characters.");

        // The pattern does not match null, so a missing Hours passes. For example, 24 passes and
        // 24.5 fails.
        if (Hours is < 0 or > 24)
            errors.Add("Hours must be between 0 and 24.");

        if (WageType1 != null && WageType1.Length > 20)
            errors.Add("Wage type 1 must not exceed 20 characters.");
        if (WageType2 != null && WageType2.Length > 20)
            errors.Add("Wage type 2 must not exceed 20 characters.");

        // UDF values are measured after Trim, so 50 characters plus trailing spaces still pass.
        // Description is measured untrimmed.
        if (UDF1 != null && UDF1.Trim().Length > 50)
            errors.Add("UDF 1 must not exceed 50 characters.");
        if (UDF2 != null && UDF2.Trim().Length > 50)
            errors.Add("UDF 2 must not exceed 50 characters.");
        if (UDF3 != null && UDF3.Trim().Length > 50)
            errors.Add("UDF 3 must not exceed 50 characters.");
        if (UDF4 != null && UDF4.Trim().Length > 50)
            errors.Add("UDF 4 must not exceed 50 characters.");

        // Nothing is thrown when the list is empty, so a valid request returns normally.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
