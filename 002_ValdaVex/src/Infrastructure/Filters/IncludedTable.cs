using System;
using System.Collections.Generic;

namespace ValdaVex.Infrastructure.Filters
{
    /// <summary>
    /// Names one subtable of the record in a <see cref="OptimisticConcurrencyAttribute"/>,
    /// and which of its columns are read: all of them when no columns are
    /// given, or only the ones written as <c>Subtable(Column1, Column2)</c>.
    /// </summary>
    sealed record IncludedTable(string Table, IReadOnlyList<string>? Columns)
    {
        /// <summary>
        /// Reads one value like <c>Tracking</c> or
        /// <c>Tracking(EmpID, Validation)</c>.
        /// </summary>
        /// <param name="included">The value the subtable is named by.</param>
        public static IncludedTable Parse(string included)
        {
            // Without a parenthesis every column of the subtable is read.
            var open = included.IndexOf('(');
            if (open < 0) return new(included.Trim(), null);

            // A missing closing parenthesis is tolerated; "T(A, ,B" gives columns A and B, and
            // "T()" gives an empty list, not null.
            var columns = included[(open + 1)..].TrimEnd(')')
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return new(included[..open].Trim(), columns);
        }
    }
}
