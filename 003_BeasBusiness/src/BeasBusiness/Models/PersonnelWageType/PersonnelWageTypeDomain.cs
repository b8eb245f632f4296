/*
 * Input model for one wage type entry. Validate gathers every failed rule into a list and throws a
 * single ValidationException whose message joins them with spaces, so all problems surface
 * together. The year and month rules live in AddMonthErrors, which Validate shares with the static
 * ValidateMonth for callers that only have a period. ApplyNewRowDefaults fills Locked and Hours
 * only when they are null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PersonnelWageType;

internal class PersonnelWageTypeDomain
{
    public required string PersId { get; set; }
    public int Jahr { get; set; }
    public int Monat { get; set; }
    public string? WageType { get; set; }
    public string? AbsenceTypeId { get; set; }
    public string? CostCenterId { get; set; }
    public string? CostCarrierId { get; set; }
    public decimal? Hours { get; set; }
    public decimal? Days { get; set; }
    public decimal? AdditionalValue { get; set; }
    public string? Information { get; set; }
    public int? Locked { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Personnel is required.");

        // The month and year checks run even when PersId has already failed, so both kinds of
        // error can appear in one message.
        AddMonthErrors(errors, Jahr, Monat);

        // Length is measured after trimming. A 22-character value with one space at each end trims
        // to 20 characters and passes.
        if (string.IsNullOrWhiteSpace(WageType))
            errors.Add("Wage type is required.");
        else if (WageType.Trim().Length > 20)
            errors.Add("Wage type must not exceed 20 characters.");

        // Optional fields are skipped when null. A whitespace-only value trims to length 0 and
        // passes.
        if (AbsenceTypeId != null && AbsenceTypeId.Trim().Length > 20)
            errors.Add("Absence type must not exceed 20 characters.");
        if (CostCenterId != null && CostCenterId.Trim().Length > 20)
            errors.Add("Cost center must not exceed 20 characters.");
        if (CostCarrierId != null && CostCarrierId.Trim().Length > 20)
            errors.Add("Cost unit must not exceed 20 characters.");
        if (Information != null && Information.Trim().Length > 255)
            errors.Add("Information must not exceed 255 characters.");
        if (UDF1 != null && UDF1.Trim().Length > 50)
            errors.Add("UDF 1 must not exceed 50 characters.");
        if (UDF2 != null && UDF2.Trim().Length > 50)
            errors.Add("UDF 2 must not exceed 50 characters.");
        if (UDF3 != null && UDF3.Trim().Length > 50)
            errors.Add("UDF 3 must not exceed 50 characters.");
        if (UDF4 != null && UDF4.Trim().Length > 50)
            errors.Add("UDF 4 must not exceed 50 characters.");

        // For example, a blank PersId with Monat 13 throws the message "Personnel is required.
        // Month must be between 1 and 12.", with "Wage type is required." added if WageType is
        // also blank.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }

    public static void ValidateMonth(int jahr, int monat)
    {
        var errors = new List<string>();
        AddMonthErrors(errors, jahr, monat);
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }

    private static void AddMonthErrors(List<string> errors, int jahr, int monat)
    {
        // Both ranges are inclusive: month 12 and year 2100 pass, while month 0, month 13 and year
        // 1899 fail. With monat 0 and jahr 1899, both messages are added.
        if (monat is < 1 or > 12)
            errors.Add("Month must be between 1 and 12.");
        if (jahr is < 1900 or > 2100)
            errors.Add("Year must be between 1900 and 2100.");
    }

    public void ApplyNewRowDefaults()
    {
        // ??= keeps any value the caller already set, including 0. Only a null Locked becomes 1,
        // and only a null Hours becomes 0.
        Locked ??= 1;
        Hours ??= 0;
    }
}
