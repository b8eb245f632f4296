/*
 * Reads the global names set for up to ten post-calculation results from system setup variables
 * named by a prefix plus a number. One query loads every matching row, then each number from 1 to
 * Count is looked up in memory.
 */
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.OverheadCost
{
    internal static class PostCalculationResultNames
    {
        public const int Count = 10;
        private const string VariablePrefix = "postcalcvalue";

        public static async Task<IReadOnlyDictionary<int, string>> ReadAsync(BeasDbContext beasContext)
        {
            // Only rows whose User is blank after trimming are kept; identifiers are trimmed after
            // loading so padded values still compare equal.
            List<(string VariableId, string Value)> rows = (await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.StartsWith(VariablePrefix) && s.User.Trim() == "")
                .Select(s => new { s.VariableId, s.Value })
                .ToListAsync())
                .Select(s => (s.VariableId!.Trim(), s.Value))
                .ToList();
            Dictionary<int, string> result = new Dictionary<int, string>();

            for (int variableNumber = 1; variableNumber <= Count; variableNumber++)
            {
                // For example, number 3 builds "postcalcvalue3"; the invariant culture keeps the
                // digits plain.
                string variableId = VariablePrefix + variableNumber.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                // If several rows share one identifier, the first in returned order is used.
                string? value = rows
                    .Where(row => row.VariableId == variableId)
                    .Select(row => row.Value)
                    .FirstOrDefault();

                // Missing or blank names get no key, so callers must expect fewer than Count
                // entries.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    result[variableNumber] = value.Trim();
                }
            }

            return result;
        }
    }
}
