/*
 * Holds static lookup data and a lenient decimal parser for the precalculation positions service.
 * ParseFirstDecimal reads a string dictionary in key-priority order and returns the first value
 * that parses as a number. The OperationRates table links each cost or surcharge-percent value of
 * an operation DTO to its column on a stored structure row through read and write delegates, each
 * with a readable label. Every member here is static and readonly, so the data is shared by all
 * instances with no per-instance state.
 */
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.Precalculation;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
    {
        private static readonly string[] SchemaValueKeys = ["gpz", "vpz", "gw", "vw", "gs", "vs"];
        private static readonly int[] InsertTypes = [NewAssembly, NewMaterial, OperationLine, MaterialLine, InsertCalculationObject];
        private static readonly int[] SurchargeReferences = [0, 1, 3, 4, 6, 50, 51, 60, 61, 99];
        private static readonly int[] SalesPriceReferences = [0, 1, 2, 3, 4, 5, 6, 7, 8];

        /// <summary>
        /// Tries the keys in the order given and returns at the first hit, so earlier keys take
        /// priority. Keys that are missing, map to an empty string or fail to parse are skipped,
        /// and null means none matched.
        /// </summary>
        private static decimal? ParseFirstDecimal(string[] keys, IReadOnlyDictionary<string, string> values)
        {
            // Commas become dots before parsing with the invariant culture, so "12,5" and "12.5"
            // both give 12.5. A comma is therefore always read as the decimal point: "1,000"
            // becomes "1.000", which is 1.
            foreach (var key in keys)
                if (values.TryGetValue(key, out var value) && value != "" && decimal.TryParse(value.Replace(',', '.'), global::System.Globalization.NumberStyles.Number,
                        global::System.Globalization.CultureInfo.InvariantCulture, out var number)) return number;
            return null;
        }

        /// <summary>The first of the keys whose value parses as a decimal (see ParseFirstDecimal).</summary>
        private static decimal? Num(IReadOnlyDictionary<string, string> values, params string[] keys) => ParseFirstDecimal(keys, values);

        /// <summary>
        /// Sent reads the value from the incoming operation DTO. Stored reads the matching value
        /// from the structure row, and Store writes a value to that row. Label names the pair in
        /// readable text.
        /// </summary>
        private sealed record OperationRate(string Label, Func<PrecalculationOperationPositionDto, decimal?> Sent, Func<PrecalculationStructureDB, decimal?> Stored, Action<PrecalculationStructureDB, decimal?> Store);
        /// <summary>
        /// Twenty rows, four per time kind (setup, unit, second time, third time, personnel):
        /// marginal cost, full cost, marginal surcharge % and full surcharge %. Within a row,
        /// Stored and Store always touch the same entity property. "Second time" rows pair
        /// Auxiliary DTO fields with Tn/IdleTimeType columns, and "Third time" rows pair Main DTO
        /// fields with Th/AuxiliaryTimeType columns.
        /// </summary>
        private static readonly OperationRate[] OperationRates =
        [
            new("Setup marginal cost", d => d.SetupCostMarginal, l => l.TrGk, (l, v) => l.TrGk = v),
            new("Setup full cost", d => d.SetupCostFull, l => l.TrVk, (l, v) => l.TrVk = v),
            new("Setup marginal surcharge %", d => d.SetupSurchargeMarginalPercent, l => l.SetupTimeTypeMarginalPercent, (l, v) => l.SetupTimeTypeMarginalPercent = v),
            new("Setup full surcharge %", d => d.SetupSurchargeFullPercent, l => l.SetupTimeTypeFullPercent, (l, v) => l.SetupTimeTypeFullPercent = v),
            new("Marginal cost", d => d.UnitCostMarginal, l => l.OperationMarginalCost, (l, v) => l.OperationMarginalCost = v),
            new("Full cost", d => d.UnitCostFull, l => l.OperationFullCost, (l, v) => l.OperationFullCost = v),
            new("Marginal surcharge %", d => d.UnitSurchargeMarginalPercent, l => l.TimeTypeMarginalPercent, (l, v) => l.TimeTypeMarginalPercent = v),
            new("Full surcharge %", d => d.UnitSurchargeFullPercent, l => l.TimeTypeFullPercent, (l, v) => l.TimeTypeFullPercent = v),
            new("Second time marginal cost", d => d.AuxiliaryCostMarginal, l => l.TnGk, (l, v) => l.TnGk = v),
            new("Second time full cost", d => d.AuxiliaryCostFull, l => l.TnVk, (l, v) => l.TnVk = v),
            new("Second time marginal surcharge %", d => d.AuxiliarySurchargeMarginalPercent, l => l.IdleTimeTypeMarginalPercent, (l, v) => l.IdleTimeTypeMarginalPercent = v),
            new("Second time full surcharge %", d => d.AuxiliarySurchargeFullPercent, l => l.IdleTimeTypeFullPercent, (l, v) => l.IdleTimeTypeFullPercent = v),
            new("Third time marginal cost", d => d.MainCostMarginal, l => l.ThGk, (l, v) => l.ThGk = v),
            new("Third time full cost", d => d.MainCostFull, l => l.ThVk, (l, v) => l.ThVk = v),
            new("Third time marginal surcharge %", d => d.MainSurchargeMarginalPercent, l => l.AuxiliaryTimeTypeMarginalPercent, (l, v) => l.AuxiliaryTimeTypeMarginalPercent = v),
            new("Third time full surcharge %", d => d.MainSurchargeFullPercent, l => l.AuxiliaryTimeTypeFullPercent, (l, v) => l.AuxiliaryTimeTypeFullPercent = v),
            new("Personnel marginal cost", d => d.PersonnelCostMarginal, l => l.PGk, (l, v) => l.PGk = v),
            new("Personnel full cost", d => d.PersonnelCostFull, l => l.PVk, (l, v) => l.PVk = v),
            new("Personnel marginal surcharge %", d => d.PersonnelSurchargeMarginalPercent, l => l.PersonnelTimeTypeMarginalPercent, (l, v) => l.PersonnelTimeTypeMarginalPercent = v),
            new("Personnel full surcharge %", d => d.PersonnelSurchargeFullPercent, l => l.PersonnelTimeTypeFullPercent, (l, v) => l.PersonnelTimeTypeFullPercent = v)
        ];
    }
}
