using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcTemplates;

// Shared input type marks, Y/N flags and reference checks for the QC template create/update flows.
internal static class QcTemplateFieldRules
{
    public const string TypeMeasurement = "";
    public const string TypeMeasurementForm = "M";
    public const string TypeAttribute = "L";
    public const string TypeText = "T";

    // Normalizes a toolkit type mark and rejects anything that is not an exact user form token.
    public static string NormalizeType(string? type)
    {
        // Null and whitespace both collapse to the blank measurement mark.
        var normalized = (type ?? "").Trim();
        return normalized switch
        {
            TypeMeasurementForm => TypeMeasurement,
            TypeMeasurement or TypeAttribute or TypeText => normalized,
            _ => throw new ValidationException(
                $"Type of input '{normalized}' is invalid — allowed: blank or '{TypeMeasurementForm}' (measurement), '{TypeAttribute}' (attribute) or '{TypeText}' (text).")
        };
    }

    // Desktop stores multi-line text with \r\n line breaks — match that.
    public static string? DesktopLineBreaks(string? text) => text?.ReplaceLineEndings("\r\n");

    // Normalizes a Y/N flag. Blank/null become null — "set only if given" on a partial update.
    public static string? NormalizeFlag(string? value, string fieldName)
    {
        var normalized = (value ?? "").Trim();
        // Only uppercase J and N pass; lowercase or Y is rejected.
        if (normalized is not ("" or "J" or "N"))
            throw new ValidationException(fieldName + " must be 'J' or 'N'.");
        // Whitespace-only input returns an empty string, not null; only a null value stays null.
        return value is null ? null : normalized;
    }

    // The Unit of Measure must exist — skipped when blank.
    public static async Task EnsureUnitExistsAsync(BeasDbContext beasContext, string? meId)
    {
        if (string.IsNullOrWhiteSpace(meId)) return;

        var trimmed = meId.Trim();
        if (!await beasContext.UnitsOfMeasure.AnyAsync(u => u.UomCode == trimmed))
            throw new ValidationException("Unit of Measure '" + trimmed + "' does not exist.");
    }

    // The Tool must exist and be active (Active <> 0) — skipped when blank.
    public static async Task EnsureToolExistsAsync(BeasDbContext beasContext, string? toolId)
    {
        if (string.IsNullOrWhiteSpace(toolId)) return;

        var trimmed = toolId.Trim();
        var active = await beasContext.Tools
            .AsNoTracking()
            .Where(t => t.Code == trimmed)
            .Select(t => (int?)(t.Active ?? 1))
            .FirstOrDefaultAsync();

        if (active is null)
            throw new ValidationException("Tool '" + trimmed + "' does not exist.");
        if (active == 0)
            throw new ValidationException("Tool '" + trimmed + "' is inactive.");
    }

    // The Business Partner must exist in OCRD — skipped when blank.
    public static async Task EnsureBusinessPartnerExistsAsync(BeasDbContext beasContext, string? cardCode)
    {
        if (string.IsNullOrWhiteSpace(cardCode)) return;

        var trimmed = cardCode.Trim();
        if (!await beasContext.BusinessPartners.AnyAsync(b => b.CardCode == trimmed))
            throw new ValidationException("Business Partner '" + trimmed + "' does not exist.");
    }

    // The Item Rule must appear on at least one item QC link — skipped when blank.
    public static void EnsureRuleInUse(string? ruleId, IReadOnlyCollection<string> ruleValues)
    {
        if (string.IsNullOrWhiteSpace(ruleId)) return;

        var trimmed = ruleId.Trim();
        // Ordinal match is case-sensitive, while the rule list is sorted case-insensitively.
        if (!ruleValues.Contains(trimmed, StringComparer.Ordinal))
            throw new ValidationException("Item Rule '" + trimmed + "' is not used on any item QC link.");
    }

    /// <summary>
    /// Null, blank and whitespace all compare equal, so clearing a code is not treated as a change.
    /// </summary>
    public static bool CodeChanged(string? stored, string? incoming)
        => (stored ?? "").Trim() != (incoming ?? "").Trim();

    // Type '' needs a unit of measure to enter a target. Type 'T' (text) has no limits at all;
    // target-only limits otherwise pass through to the save.
    public static void EnsureLimitsFitType(string? type, decimal? minValue, decimal? targetValue,
        decimal? maxValue, string? unitOfMeasure)
    {
        // Type must already be normalized, since the comparison is exact and a raw M would not
        // match blank.
        if (type == TypeText && (targetValue.HasValue || minValue.HasValue || maxValue.HasValue))
            throw QcInspectionPlanRefusals.TextPositionHasLimits();
        // A min or max alone without a unit is allowed; only a target requires the unit.
        if (type == TypeMeasurement && targetValue.HasValue && string.IsNullOrWhiteSpace(unitOfMeasure))
            throw FieldValidationException.Required(nameof(QcInspectionPlanPositionDto.UnitOfMeasure));
    }

    // Desktop checks the target against the limits — mirrors the plan-position check.
    public static void EnsureTargetWithinLimits(decimal? minValue, decimal? targetValue, decimal? maxValue)
    {
        // When both limits are zero or min is null with max zero, the range is treated as unset
        // and nothing is checked.
        if (minValue.GetValueOrDefault() == 0 && maxValue == 0) return;

        // Without a target, max is checked against min instead; e.g. min 5, max 3, no target gives
        // a MaxValue range error with Min 5.
        var targetOrMin = targetValue ?? minValue;
        var errors = new List<FieldError>();
        if (targetValue.HasValue && minValue > targetValue)
            errors.Add(new FieldError(nameof(QcInspectionPlanPositionDto.MinValue), FieldRule.Range)
                { Max = targetValue });
        // Both errors can be reported together; a null max or null target-and-min skips this
        // check.
        if (targetOrMin.HasValue && maxValue < targetOrMin)
            errors.Add(new FieldError(nameof(QcInspectionPlanPositionDto.MaxValue), FieldRule.Range)
                { Min = targetOrMin });
        if (errors.Count > 0)
            throw new FieldValidationException(errors);
    }
}
