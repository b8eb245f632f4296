/*
 * Holds an attendance write request and checks it before use. Validate collects every failed rule
 * and throws one ValidationException with the messages joined by spaces. Only VonDat is required;
 * BisDat is optional. DauerMin is a duration in minutes, capped at one day. A Manual entry must
 * carry a positive duration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Attendance recording write request.
/// </summary>
internal class AttendanceDomain
{
    /// <summary>
    /// 1440 is 24 × 60 minutes. The constant is internal so other code in the assembly can reuse
    /// it, and the error message interpolates it.
    /// </summary>
    internal const int MaxDurationMinutes = 1440;

    /// <summary>Personnel id.</summary>
    public required string PersId { get; set; }
    public DateTime VonDat { get; set; }
    public DateTime? BisDat { get; set; }
    /// <summary>Duration in minutes.</summary>
    public decimal? DauerMin { get; set; }
    /// <summary>Manual (no time recording): when true, DauerMin > 0 is mandatory.</summary>
    public bool Manual { get; set; }
    public string? SchichtId { get; set; }
    public string? StdRglId { get; set; }
    /// <summary>Wage type posting code.</summary>
    public string? WageType { get; set; }
    public string? KststId { get; set; }
    public int? BplId { get; set; }
    public string? BplName { get; set; }
    public string? Info { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    /// <summary>
    /// Throws <see cref="ValidationException"/> with all collected messages.
    /// </summary>
    public void Validate()
    {
        const int maxDurationMinutes = MaxDurationMinutes;
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Personnel is required.");
        if (PersId != null && PersId.Length > 20)
            errors.Add("Personnel ID must not exceed 20 characters.");

        if (VonDat == default) errors.Add("From date/time is required.");
        // The order check runs only when BisDat has a value. An open-ended record (BisDat null)
        // passes.
        if (BisDat.HasValue && BisDat.Value < VonDat)
            errors.Add("To must not be earlier than From.");

        if (Manual)
        {
            // With Manual set, DauerMin 0 adds this message. DauerMin -5 adds both this one and
            // the negative-duration message below.
            if (DauerMin is null or <= 0)
                errors.Add("A manual entry requires a duration greater than zero.");
        }
        // Lifted comparisons with a null DauerMin are false, so a non-manual entry without a
        // duration passes both range checks.
        if (DauerMin < 0)
            errors.Add("Duration must not be negative.");
        // For example, 1440 passes and 1440.5 fails.
        if (DauerMin > maxDurationMinutes)
            errors.Add($"Duration must not exceed {MaxDurationMinutes} minutes (one day).");

        // These ids are measured after Trim, so surrounding spaces do not count towards the
        // 20-character limit.
        if (SchichtId != null && SchichtId.Trim().Length > 20)
            errors.Add("Shift ID must not exceed 20 characters.");
        if (StdRglId != null && StdRglId.Trim().Length > 20)
            errors.Add("Period rule ID must not exceed 20 characters.");
        if (WageType != null && WageType.Trim().Length > 20)
            errors.Add("Wage type must not exceed 20 characters.");
        if (KststId != null && KststId.Trim().Length > 20)
            errors.Add("Cost center must not exceed 20 characters.");
        // BplId has no check; only the optional BplName length is limited.
        if (BplName != null && BplName.Trim().Length > 100)
            errors.Add("Branch must not exceed 100 characters.");
        if (Info != null && Info.Trim().Length > 50)
            errors.Add("Info must not exceed 50 characters.");
        if (UDF1 != null && UDF1.Trim().Length > 50)
            errors.Add("UDF 1 must not exceed 50 characters.");
        if (UDF2 != null && UDF2.Trim().Length > 50)
            errors.Add("UDF 2 must not exceed 50 characters.");
        if (UDF3 != null && UDF3.Trim().Length > 50)
            errors.Add("UDF 3 must not exceed 50 characters.");
        if (UDF4 != null && UDF4.Trim().Length > 50)
            errors.Add("UDF 4 must not exceed 50 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
