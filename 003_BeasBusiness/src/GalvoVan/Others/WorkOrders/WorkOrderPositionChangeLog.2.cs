/*
 * Builds change log entries recording that a workorder position, named by document entry and line
 * number, was closed or reopened. Both public methods share one builder that fixes the type fields
 * and differs only in the note text.
 */
using System.Globalization;
using BeasBusiness.Models.ChangeLog;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Change log entries for a workorder position being closed or reopened.
/// </summary>
internal static class WorkOrderPositionChangeLog
{
    private const string Type = "Workorder";
    private const string Type2 = "WO";
    private const string ClosedNote = "abschliessen";
    private const string ReopenedNote = "öffnen";

    public static ChangeLogInfoEntry Closed(int docEntry, int lineNumber, string user, string originDetail) =>
        Build(docEntry, lineNumber, ClosedNote, user, originDetail);

    public static ChangeLogInfoEntry Reopened(int docEntry, int lineNumber, string user, string originDetail) =>
        Build(docEntry, lineNumber, ReopenedNote, user, originDetail);

    /// <summary>
    /// Identifiers use the invariant culture, so the numbers are written the same way whatever the
    /// current thread culture is.
    /// </summary>
    private static ChangeLogInfoEntry Build(int docEntry, int lineNumber, string note, string user,
                                            string originDetail) => new()
    {
        Type = Type,
        Type2 = Type2,
        Identifier1 = docEntry.ToString(CultureInfo.InvariantCulture),
        Identifier2 = lineNumber.ToString(CultureInfo.InvariantCulture),
        Note = note,
        User = user,
        OriginDetail = originDetail
    };
}
