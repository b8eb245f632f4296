/*
 * Turns a material line's consumption into the stock quantity booked in warehouse units and
 * applies the line's rounding rule. TotalWarehouseUnit builds the raw quantity and hands it to
 * Round. Round always fixes six decimals first and then rounds, truncates, ceils or steps up to a
 * multiple according to the round type.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

namespace BeasBusiness.Others.WorkOrders
{
    /// <summary>The warehouse-unit arithmetic of work-order material lines.</summary>
    internal static class WorkOrderMaterialQuantity
    {
        private const int MaxDecimals = 6;

        private const int CommercialRounding = 0;
        private const int RoundUp = 1;
        private const int RoundDown = 2;
        private const int MultipleOf = 3;
        private const int NoRounding = -1;

        /// <summary>The warehouse stock taken from the parent line's warehouse for one component line.</summary>
        public static decimal TotalWarehouseUnit(WorkOrderMaterialDB line, decimal positionQuantity)
        {
            var parentQuantityPer = line.QuantityPer ?? 0;
            var parentConsumptionQuantity = line.ConsumptionQuantity ?? 0;
            // With no QuantityPer the consumption quantity is taken as is; otherwise it is scaled,
            // e.g. position 10, QuantityPer 2 and consumption 3 give 15.
            var perUnit = parentQuantityPer == 0
                ? parentConsumptionQuantity
                : positionQuantity / parentQuantityPer * parentConsumptionQuantity;
            // Scrap is added only when DontBookScrap is null or 0; a missing or zero conversion
            // factor counts as 1, so the division never divides by zero.
            var scrap = line.DontBookScrap.GetValueOrDefault() == 0 ? line.Scrap ?? 0 : 0;
            var unitConversionFactor = line.UnitConversionFactor.GetValueOrDefault() == 0 ? 1 : line.UnitConversionFactor.Value;
            return Round(
                (perUnit + (line.WasteQuantity ?? 0) + scrap) / unitConversionFactor,
                line.RoundType,
                line.RoundDecimals);
        }

        public static decimal Round(decimal value, int? roundType, int? roundDecimals)
        {
            const MidpointRounding matchSap = MidpointRounding.AwayFromZero;
            var onDr = Math.Round(value, MaxDecimals, matchSap);
            var decimals = roundDecimals ?? 0;
            // A null or unrecognised round type returns the six-decimal value unchanged; for
            // RoundUp a negative decimals count means six places.
            return (roundType ?? NoRounding) switch
            {
                CommercialRounding => Math.Round(onDr, ClampDecimals(decimals), matchSap),
                RoundUp => CeilingAt(onDr, decimals < 0 ? MaxDecimals : ClampDecimals(decimals)),
                RoundDown => TruncateAt(onDr, ClampDecimals(decimals)),
                MultipleOf => NextMultipleOf(onDr, decimals),
                _ => onDr,
            };
        }

        private static int ClampDecimals(int decimals)
        {
            return Math.Clamp(decimals, 0, MaxDecimals);
        }

        private static decimal CeilingAt(decimal value, int decimals)
        {
            var factor = Factor(decimals);
            return Math.Ceiling(value * factor) / factor;
        }

        private static decimal TruncateAt(decimal value, int decimals)
        {
            var factor = Factor(decimals);
            return Math.Truncate(value * factor) / factor;
        }

        private static decimal NextMultipleOf(decimal value, int multiple)
        {
            if (multiple <= 0)
            {
                return value;
            }

            var base_ = Math.Ceiling(value);
            var remainder = base_ % multiple;
            // Rounds up to an integer first, e.g. 7.2 with multiple 5 gives ceiling 8 and
            // remainder 3, so the result is 10.
            return remainder == 0 ? base_ : base_ + (multiple - remainder);
        }

        private static decimal Factor(int decimals)
        {
            return (decimal)Math.Pow(10, decimals);
        }
    }
}
