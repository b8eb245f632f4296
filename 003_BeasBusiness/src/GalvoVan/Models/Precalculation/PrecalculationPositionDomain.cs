/*
 * Checks one material position before it is saved. Validate runs every rule and collects the
 * failures in a list instead of stopping at the first one. If any rule failed, it throws a single
 * ValidationException whose message joins all the messages with spaces. Otherwise it returns
 * without touching the DTO. MaxLength is the shared helper that appends the length messages.
 */
namespace BeasBusiness.Models.Precalculation;

using System;
using global::System.Collections.Generic;
using global::System.Linq;

/// <summary>
/// Domain frame of one component line behind the precalculation UI, with the checks
/// a material position has to pass before it is saved.
/// </summary>
internal static class PrecalculationPositionDomain
{
    /// <summary>
    /// These two constants bound the accepted RoundType range to -1 through 3 inclusive.
    /// </summary>
    private const int RoundingNone = -1;

    private const int RoundingMultiple = 3;

    public static void Validate(PrecalculationPositionDto dto)
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(dto.PositionText))
            errors.Add("Position is required.");

        // The length is counted after trimming, so "  A  " counts as 1 character. A null
        // PositionText skips this check; the required check above already reports it.
        if (dto.PositionText?.Trim().Length > 20)
            errors.Add("Position must not exceed 20 characters.");

        MaxLength(errors, dto.Version, 20, "Version");
        MaxLength(errors, dto.DrawingNumber, 50, "Drawing number");
        MaxLength(errors, dto.InputUnit, 20, "Unit");
        MaxLength(errors, dto.WarehouseCode, 20, "Warehouse");
        MaxLength(errors, dto.BinCode, 228, "Bin location");
        MaxLength(errors, dto.SupplierCode, 30, "Supplier");
        MaxLength(errors, dto.BreakdownVariant, 1, "Breakdown variant");
        MaxLength(errors, dto.Image, 50, "Image");
        MaxLength(errors, dto.Info, 255, "Info");
        MaxLength(errors, dto.RoutingPosition, 20, "Routing position");

        foreach (var (value, index) in new (string? Value, int Index)[]
                 { (dto.Udf1, 1), (dto.Udf2, 2), (dto.Udf3, 3), (dto.Udf4, 4) })
        {
            // The label is built from the index, so an overlong Udf3 reports "UDF 3 must not
            // exceed 100 characters."
            MaxLength(errors, value, 100, $"UDF {index}");
        }

        foreach (var (value, label) in new (decimal? Value, string Label)[]
                 {
                     (dto.QuantityPer, "Per"), (dto.InputFactor, "Factor"),
                     (dto.FixedQuantitySurcharge, "Fixed quantity surcharge"),
                     (dto.Length, "Length"), (dto.Width, "Width / OD"), (dto.Height, "Height / ID"),
                     (dto.PurchasePrice, "Purchase price"),
                     (dto.ScaleQuantity1, "Scale quantity 1"), (dto.ScaleQuantity2, "Scale quantity 2"),
                     (dto.ScaleQuantity3, "Scale quantity 3"), (dto.ScaleQuantity4, "Scale quantity 4"),
                     (dto.ScaleQuantity5, "Scale quantity 5"), (dto.ScaleQuantity6, "Scale quantity 6"),
                     (dto.ScaleQuantity7, "Scale quantity 7"), (dto.ScaleQuantity8, "Scale quantity 8"),
                     (dto.ScalePrice1, "Price 1"), (dto.ScalePrice2, "Price 2"),
                     (dto.ScalePrice3, "Price 3"), (dto.ScalePrice4, "Price 4"),
                     (dto.ScalePrice5, "Price 5"), (dto.ScalePrice6, "Price 6"),
                     (dto.ScalePrice7, "Price 7"), (dto.ScalePrice8, "Price 8")
                 })
        {
            // A null value compares false with < 0, so empty fields pass and only negative numbers
            // are reported.
            if (value < 0)
                errors.Add($"{label} must not be negative.");
        }

        // Null counts as zero here. A negative quantity is accepted, because InputQuantity is not
        // in the negative-value list above.
        if (dto.InputQuantity is null || dto.InputQuantity == 0)
            errors.Add("Quantity must not be zero.");

        // A null factor passes, because null == 0 is false for a nullable decimal.
        if (dto.InputFactor == 0)
            errors.Add("Factor must not be zero.");

        // Null passes, 99.99 passes and 100 fails.
        if (dto.ScrapPercent is < 0 or >= 100)
            errors.Add("Scrap must be at least 0 and below 100 percent.");

        if (dto.RoundType is < RoundingNone or > RoundingMultiple)
            errors.Add("Unknown rounding type.");

        if (dto.RoundDecimals < 0)
            errors.Add("Rounding decimals must not be negative.");

        // Equal dates pass, and the order is checked only when both dates are set.
        if (dto.ValidFrom is not null && dto.ValidTo is not null && dto.ValidTo < dto.ValidFrom)
            errors.Add("Valid to must not be before valid from.");

        // For example, "JNJ" passes, while "JNX" or a 27-character string fails. A null or empty
        // definition skips the check.
        if (!string.IsNullOrEmpty(dto.VariantDefinition) &&
            (dto.VariantDefinition.Length > 26 ||
             dto.VariantDefinition.Any(c => c is not 'J' and not 'N')))
        {
            errors.Add("The variant definition holds one J or N per variant A to Z.");
        }

        if (errors.Count > 0)
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
    }

    private static void MaxLength(List<string> errors, string? value, int max, string label)
    {
        // A null value passes, because null?.Length > max evaluates to false.
        if (value?.Length > max)
            errors.Add($"{label} must not exceed {max} characters.");
    }
}
