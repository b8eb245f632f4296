/*
 * Checks a unit conversion before it is used: both codes, their lengths, that the units differ,
 * and whether the formula parses. Like UnitOfMeasureDomain, it gathers every message and throws
 * one ValidationException.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Others.UnitsOfMeasure;

namespace BeasBusiness.Models.UnitOfMeasure.UomConversion;

internal class UomConversionDomain
{
    public required string FromUomCode { get; set; }
    public required string ToUomCode { get; set; }
    public required string Formula { get; set; }

    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(FromUomCode))
            errors.Add("The source unit of measure is required.");

        if (string.IsNullOrWhiteSpace(ToUomCode))
            errors.Add("The target unit of measure is required.");

        // The limit of 20 matches the FromUomCode and ToUomCode columns in UomConversionDB.
        if (FromUomCode.Length > 20 || ToUomCode.Length > 20)
            errors.Add("A unit of measure code must not exceed 20 characters.");

        // The guard keeps two blank codes from also adding a self-conversion message. The
        // comparison ignores case, so "kg" to "KG" is rejected.
        if (!string.IsNullOrWhiteSpace(FromUomCode)
            && string.Equals(FromUomCode, ToUomCode, StringComparison.OrdinalIgnoreCase))
        {
            errors.Add("A unit of measure cannot be converted into itself.");
        }

        // Because this is an else-if, a formula that is too long is not parsed, and only the
        // length message is reported.
        if (Formula.Length > UomConversionFormulaCheck.MaxLength)
        {
            errors.Add($"The formula must not exceed {UomConversionFormulaCheck.MaxLength} characters.");
        }
        else if (!ConversionFormula.TryParse(Formula, out _, out var parseError))
        {
            // The parser position is shown one-based, so a position of 4 appears as "position 5".
            errors.Add($"Formula: {parseError!.Message} (position {parseError.Position + 1})");
        }

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
