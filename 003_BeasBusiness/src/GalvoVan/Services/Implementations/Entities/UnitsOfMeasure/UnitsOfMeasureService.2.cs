/*
 * Converts a quantity from one unit of measure to another and returns the factor used along with
 * the converted quantity. QtyConversionAsync trims the two codes, then tries the SAP UoM group
 * master data when a group entry is supplied. If that finds nothing, it falls back to stored
 * formula rows, which EvaluateFormula evaluates against the request. If neither source gives a
 * factor, the quantity comes back unchanged with factor one. Group results are rounded to seven
 * decimals and formula results to six.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.UnitsOfMeasure
{
    public partial class UnitsOfMeasureService : IUnitsOfMeasureRepository
    {
        /// <summary>
        /// Rounding precision for quantities derived from group data; FormulaQuantityDecimals is
        /// the counterpart for formula-derived quantities.
        /// </summary>
        private const int GroupQuantityDecimals = 7;
        private const int FormulaQuantityDecimals = 6;
        private readonly BeasDbContext beasContext;

        public UnitsOfMeasureService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns the first row of Get() whose code equals uomCode, or null when none matches; the
        /// comparison runs in the query, not in memory.
        /// </summary>
        public Task<UnitOfMeasureDto?> GetByKeyAsync(string uomCode)
        {
            return Get().FirstOrDefaultAsync(x => x.UomCode == uomCode);
        }

        public async Task<QtyConversionResult> QtyConversionAsync(QtyConversionRequest request)
        {
            // Null codes become empty strings and surrounding whitespace is removed, so padded
            // input compares equal to the trimmed stored codes below.
            var fromUom = (request.FromUom ?? string.Empty).Trim();
            var toUom = (request.ToUom ?? string.Empty).Trim();

            // A missing code or the same unit on both sides (ignoring case) returns the quantity
            // unchanged with factor one, without touching the database.
            if (fromUom.Length == 0 || toUom.Length == 0 || string.Equals(fromUom, toUom, StringComparison.OrdinalIgnoreCase))
            {
                return Unconverted(request.Quantity);
            }

            // UgpEntry is nullable, and a lifted comparison with null is false, so a null, zero or
            // negative entry skips the group lookup.
            if (request.UgpEntry > 0)
            {
                var groupFactor = await UomGroupFactorAsync(fromUom, toUom, request.UgpEntry.Value);
                if (groupFactor is not null)
                {
                    return Converted(groupFactor.Value, request.Quantity, GroupQuantityDecimals);
                }
            }

            // Reached both when no group was given and when the group lookup found no usable
            // factor.
            var formulaFactor = await BeasFormulaFactorAsync(fromUom, toUom, request);
            if (formulaFactor is not null)
            {
                return Converted(formulaFactor.Value, request.Quantity, FormulaQuantityDecimals);
            }

            return Unconverted(request.Quantity);
        }

        private static QtyConversionResult Unconverted(decimal quantity)
        {
            return new QtyConversionResult
            {
                Factor = decimal.One,
                Quantity = quantity
            };
        }

        /// <summary>
        /// Example: factor 0.25 and quantity 3 give 0.75; decimal Math.Round without a mode rounds
        /// midpoints to even.
        /// </summary>
        private static QtyConversionResult Converted(decimal factor, decimal quantity, int decimals)
        {
            return new QtyConversionResult
            {
                Factor = factor,
                Quantity = Math.Round(factor * quantity, decimals)
            };
        }

        /// <summary>
        /// Resolves a conversion factor from SAP's UoM group master data. <see cref="UomGroupDB.BaseUomEntry"/> is
        /// the group's base unit; every <see cref="UomGroupLineDB"/> row relates an alternative unit to that
        /// base unit. Only conversions where one side is the base unit are resolved.
        /// </summary>
        private async Task<decimal?> UomGroupFactorAsync(string fromUom, string toUom, int ugpEntry)
        {
            // Joins the group's BaseUomEntry to the units table to get the base unit code; null
            // when the group or its base unit row is missing.
            var baseUom = await beasContext.UomGroups.AsNoTracking()
                .Where(group => group.UgpEntry == ugpEntry)
                .Join(beasContext.UnitsOfMeasure.AsNoTracking(), group => group.BaseUomEntry, uom => uom.UomEntry, (group, uom) => uom.UomCode)
                .FirstOrDefaultAsync();

            if (baseUom is null)
            {
                return null;
            }

            // Only the stored code needs trimming here, because the caller already trimmed fromUom
            // and toUom.
            var fromIsBase = string.Equals(baseUom.Trim(), fromUom, StringComparison.OrdinalIgnoreCase);
            var toIsBase = string.Equals(baseUom.Trim(), toUom, StringComparison.OrdinalIgnoreCase);

            if (!fromIsBase && !toIsBase)
            {
                return null;
            }

            var alternativeUnit = fromIsBase ? toUom : fromUom;

            // This code comparison is translated to the database, so its case sensitivity follows
            // the column collation, and stored codes are not trimmed, unlike the comparisons
            // above.
            var altRow = await beasContext.UomGroupLines.AsNoTracking()
                .Where(groupLine => groupLine.UgpEntry == ugpEntry)
                .Join(beasContext.UnitsOfMeasure.AsNoTracking(), groupLine => groupLine.UomEntry, uom => uom.UomEntry,
                    (groupLine, uom) => new UomGroupRow
                    {
                        Code = uom.UomCode,
                        BaseQuantity = groupLine.BaseQuantity,
                        UnitQuantity = groupLine.UnitQuantity
                    })
                .FirstOrDefaultAsync(row => row.Code == alternativeUnit);

            if (altRow is null)
            {
                return null;
            }

            // Missing quantities count as zero, and a zero divisor is replaced by one below, so
            // the result is never a division by zero but can be zero.
            var baseQuantity = altRow.BaseQuantity ?? decimal.Zero;
            var unitQuantity = altRow.UnitQuantity ?? decimal.Zero;

            // Example: a line with BaseQuantity 12 and UnitQuantity 1 gives 1/12 from the base
            // unit to the alternative unit, and 12/1 = 12 in the other direction.
            return fromIsBase
                ? unitQuantity / (baseQuantity == decimal.Zero ? decimal.One : baseQuantity)
                : baseQuantity / (unitQuantity == decimal.Zero ? decimal.One : unitQuantity);
        }

        /// <summary>
        /// Resolves a conversion factor by evaluating a user-maintained arithmetic expression stored in
        /// <see cref="UomConversionDB.Formula"/> for a UoM pair; a formula defined for the reverse pair is
        /// applied inverted.
        /// </summary>
        private async Task<decimal?> BeasFormulaFactorAsync(string fromUom, string toUom, QtyConversionRequest request)
        {
            // Loads every row with a non-empty formula, and the pair matching happens in memory so
            // that trimming and case-insensitive comparison apply.
            var rows = await beasContext.UomConversions.AsNoTracking()
                .Where(row => row.Formula != null && row.Formula != "")
                .Select(row => new UomFormulaRow
                {
                    FromUom = row.FromUomCode,
                    ToUom = row.ToUomCode,
                    Formula = row.Formula
                })
                .ToListAsync();

            // A direct row wins over a reverse one. The query has no ordering, so if several rows
            // match, which one is used is not fixed.
            var direct = rows.FirstOrDefault(row => row.Matches(fromUom, toUom));
            var reverse = direct is null ? rows.FirstOrDefault(row => row.Matches(toUom, fromUom)) : null;

            if (direct is null && reverse is null)
            {
                return null;
            }

            var right = EvaluateFormula((direct ?? reverse!).Formula, request);
            if (right is null)
            {
                return null;
            }

            // A zero result falls back to factor one. A reverse row is inverted: if the formula
            // for kg to m yields 4, then m to kg uses 0.25.
            var factor = right.Value == decimal.Zero ? decimal.One : right.Value;
            return direct is not null ? factor : decimal.One / factor;
        }

        /// <summary>
        /// Missing dimensions default to zero, and several names map to the same value: "dichte" to
        /// density, "od", "ad" and "h" to height, "id" and "b" to width, "l" to length.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, decimal>> FormulaVariables(QtyConversionRequest request)
        {
            var length = request.Length ?? decimal.Zero;
            var width = request.Width ?? decimal.Zero;
            var height = request.Height ?? decimal.Zero;
            var density = request.Density ?? decimal.Zero;

            yield return new KeyValuePair<string, decimal>("length", length);
            yield return new KeyValuePair<string, decimal>("width", width);
            yield return new KeyValuePair<string, decimal>("height", height);
            yield return new KeyValuePair<string, decimal>("density", density);
            yield return new KeyValuePair<string, decimal>("dichte", density);
            yield return new KeyValuePair<string, decimal>("od", height);
            yield return new KeyValuePair<string, decimal>("ad", height);
            yield return new KeyValuePair<string, decimal>("id", width);
            yield return new KeyValuePair<string, decimal>("l", length);
            yield return new KeyValuePair<string, decimal>("b", width);
            yield return new KeyValuePair<string, decimal>("h", height);
        }

        /// <summary>
        /// Group line quantities paired with the unit code they belong to.
        /// </summary>
        private sealed class UomGroupRow
        {
            public required string Code { get; set; }
            public decimal? BaseQuantity { get; set; }
            public decimal? UnitQuantity { get; set; }
        }

        private sealed class UomFormulaRow
        {
            public required string FromUom { get; set; }
            public required string ToUom { get; set; }
            public required string Formula { get; set; }

            /// <summary>
            /// Stored codes are trimmed and compared ignoring case with the already trimmed request
            /// codes.
            /// </summary>
            public bool Matches(string fromUom, string toUom)
            {
                return string.Equals(FromUom.Trim(), fromUom, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(ToUom.Trim(), toUom, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
