/*
 * Builds the change-log entries written for a work order and its positions. Close and reopen
 * events become single info entries assembled by Build, with line number 0 standing for the
 * header. Structure refreshes have an info entry from StructureRefreshed and change entries from
 * StructureRows. Each of those change rows encodes the position, a row label and the changed row
 * id in Identifier2. Every entry carries the same Type and Type2 codes and writes numbers with the
 * invariant culture.
 */
using System.Globalization;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Others.WorkOrders.Explosion;

namespace BeasBusiness.Others.WorkOrders
{
    /// <summary>
    /// The audit trail rows the work order change log shows.
    /// </summary>
    internal static class WorkOrderPositionChangeLog
    {
        /// <summary>
        /// Stamped on every info and change entry this class builds.
        /// </summary>
        private const string Type = "Workorder";
        private const string Type2 = "WO";

        private const string ClosedNote = "abschliessen";

        private const string ReopenedNote = "öffnen";

        // reason written on every structure-refresh row
        private const string StructureRefreshReason = "Structure refresh";

        public static ChangeLogInfoEntry Closed(
            int docEntry,
            int lineNumber,
            string user,
            string originDetail) =>
            Build(docEntry, lineNumber, ClosedNote, user, originDetail);

        public static ChangeLogInfoEntry Reopened(
            int docEntry,
            int lineNumber,
            string user,
            string originDetail) =>
            Build(docEntry, lineNumber, ReopenedNote, user, originDetail);

        public static ChangeLogInfoEntry HeaderReopened(
            int docEntry,
            string user,
            string originDetail) =>
            Build(docEntry, 0, ReopenedNote, user, originDetail);

        /// <summary>The one row a "open all" batch writes for every position it reopened</summary>
        public static ChangeLogInfoEntry AllPositionsReopened(
            int docEntry,
            string user,
            string originDetail) =>
            Build(docEntry, 0, ReopenedNote, user, originDetail) with { Identifier2 = string.Empty };

        /// <summary>
        /// The copy made by with keeps Build's fields but sets Identifier3 to empty and tags the
        /// row with the structure-refresh reason.
        /// </summary>
        public static ChangeLogInfoEntry StructureRefreshed(
            int docEntry,
            int lineNumber,
            string user,
            string originDetail) =>
            Build(docEntry, lineNumber, "Ok", user, originDetail) with
            {
                Identifier3 = string.Empty,
                Reason = StructureRefreshReason,
            };

        /// <summary>Log rows for one position absorbing a newer BoM revision.</summary>
        public static System.Collections.Generic.IEnumerable<ChangeLogChangeEntry> StructureRows(
            int docEntry,
            StructureRefreshChange change,
            string user,
            string originDetail)
        {
            // Formats before and after values: decimals with six fixed decimals (1.5 gives
            // "1.500000"), booleans as J or N, other formattables in invariant culture, anything
            // else with trailing whitespace trimmed, and null as empty. The decimal case sits
            // ahead of IFormattable so it keeps its fixed format.
            static string Text(object? value) => value switch
            {
                null => string.Empty,
                decimal number => number.ToString("0.000000", CultureInfo.InvariantCulture),
                bool flag => flag ? "J" : "N",
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString()?.TrimEnd() ?? string.Empty,
            };
            // Static, so every value comes in as a parameter; Identifier2 joins line number, label
            // and row id, e.g. "3 BoM 17", and Identifier3 is always ".".
            static ChangeLogChangeEntry Row(
                string changeType,
                string field,
                string before,
                string after,
                string key,
                string row,
                int docEntry,
                StructureRefreshChange change,
                string user,
                string originDetail) => new()
                {
                    Type = Type,
                    Type2 = Type2,
                    Identifier1 = docEntry.ToString(CultureInfo.InvariantCulture),
                    Identifier2 = string.Create(CultureInfo.InvariantCulture, $"{change.LineNumber} {row} {change.RowId}"),
                    Identifier3 = ".",
                    ChangeType = changeType,
                    FieldName = field,
                    OldValue = before,
                    NewValue = after,
                    KeyField1 = key,
                    Reason = StructureRefreshReason,
                    User = user,
                    OriginDetail = originDetail,
                };
            // Rows from the BEAS_FTSTL table and every close are labelled "BoM"; all others
            // carry the type code.
            var boardToo = change.Table == "BEAS_FTSTL" || change.Kind == "close";
            // The method is an iterator: rows are created only when the result is enumerated, and
            // again on each enumeration.
            var row = boardToo ? "BoM" : Type2;
            // Delete, close and new each produce exactly one row; any other kind produces one
            // change row per column, and none when Columns is empty.
            switch (change.Kind)
            {
                case "delete":
                    // Delete and close rows carry fixed text in NewValue and repeat their change
                    // type as the key field.
                    yield return Row("del", string.Empty, string.Empty, "BOM not inside master data anymore", "del", row, docEntry, change, user, originDetail);
                    break;
                case "close":
                    yield return Row("info", string.Empty, string.Empty, "close", "info", row, docEntry, change, user, originDetail);
                    break;
                case "new":
                    yield return Row("new", string.Empty, string.Empty, string.Empty, string.Empty, row, docEntry, change, user, originDetail);
                    break;
                default:
                    foreach (var column in change.Columns)
                    {
                        // The column name serves as both field name and key field.
                        yield return Row("change", column.Column, Text(column.Before), Text(column.After), column.Column, row, docEntry, change, user, originDetail);
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared by every info entry; Identifier2 is the line number, or 0 for header rows, which
        /// AllPositionsReopened then replaces with an empty string.
        /// </summary>
        private static ChangeLogInfoEntry Build(
            int docEntry,
            int lineNumber,
            string note,
            string user,
            string originDetail) => new()
            {
                Type = Type,
                Type2 = Type2,
                Identifier1 = docEntry.ToString(CultureInfo.InvariantCulture),
                Identifier2 = lineNumber.ToString(CultureInfo.InvariantCulture),
                Note = note,
                User = user,
                OriginDetail = originDetail,
            };
    }
}
