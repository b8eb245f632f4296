/*
 * Computes a material line's total quantity in warehouse units for a work order position, then
 * rounds it by the line's round type. Demand, waste and scrap are summed, divided by the unit
 * conversion factor, and passed to Round, which consolidates to six decimals before applying one
 * of four modes.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

namespace BeasBusiness.Others.WorkOrders;

internal static class WorkOrderMaterialQuantity
{
    private const int MaxDecimals = 6;

    private const int CommercialRounding = 0;
    private const int RoundUp = 1;
    private const int RoundDown = 2;
    private const int MultipleOf = 3;
    private const int NoRounding = -1;

    public static decimal TotalWarehouseUnit(WorkOrderMaterialDB line, decimal positionQuantity)
    {
        decimal quantityPer = line.QuantityPer ?? 0;
        decimal consumption = line.ConsumptionQuantity ?? 0;

        // The consumption scaled to the position quantity; without a quantity per, the consumption stands as it is.
        decimal demand = quantityPer == 0 ? consumption : positionQuantity / quantityPer * consumption;
        // Scrap counts only when DontBookScrap is null or 0; any other value drops it.
        decimal scrap = (line.DontBookScrap ?? 0) == 0 ? line.Scrap ?? 0 : 0;

        // A null or zero conversion factor falls back to 1, so the division never has a zero
        // divisor.
        decimal unitConversion = line.UnitConversionFactor is { } factor and not 0 ? factor : 1;
        // Position 10, per 2 and consumption 3 give demand 15; with waste 1, scrap 0.5 and factor
        // 2 this is 16.5 / 2 = 8.25.
        decimal inWarehouseUnit = (demand + (line.WasteQuantity ?? 0) + scrap)
                                / unitConversion;

        return Round(inWarehouseUnit, line.RoundType, line.RoundDecimals);
    }

    // The value is first consolidated to six decimals; an unset or unknown rounding type leaves it there.
    public static decimal Round(decimal value, int? roundType, int? roundDecimals)
    {
        decimal consolidated = Math.Round(value, MaxDecimals, MidpointRounding.AwayFromZero);
        int decimals = roundDecimals ?? 0;

        // RoundUp with negative decimals ceils at six places, the other modes clamp decimals to
        // 0–6, and MultipleOf takes roundDecimals as the multiple.
        return (roundType ?? NoRounding) switch
        {
            CommercialRounding => Math.Round(consolidated, ClampDecimals(decimals), MidpointRounding.AwayFromZero),
            RoundUp => CeilingAt(consolidated, decimals < 0 ? MaxDecimals : ClampDecimals(decimals)),
            RoundDown => TruncateAt(consolidated, ClampDecimals(decimals)),
            MultipleOf => NextMultipleOf(consolidated, decimals),
            _ => consolidated
        };
    }

    private static int ClampDecimals(int decimals) => Math.Clamp(decimals, 0, MaxDecimals);

    private static decimal CeilingAt(decimal value, int decimals)
    {
        decimal factor = Factor(decimals);
        return Math.Ceiling(value * factor) / factor;
    }

    private static decimal TruncateAt(decimal value, int decimals)
    {
        decimal factor = Factor(decimals);
        return Math.Truncate(value * factor) / factor;
    }

    private static decimal NextMultipleOf(decimal value, int multiple)
    {
        if (multiple <= 0) return value;

        decimal ceiling = Math.Ceiling(value);
        // 7.2 with multiple 5 ceils to 8, overshoot 3, giving 10.
        decimal overshoot = ceiling % multiple;
        return overshoot == 0 ? ceiling : ceiling + (multiple - overshoot);
    }

    private static decimal Factor(int decimals) => (decimal)Math.Pow(10, decimals);
}
