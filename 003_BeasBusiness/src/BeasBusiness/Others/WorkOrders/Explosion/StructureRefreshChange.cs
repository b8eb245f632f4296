/*
 * Describes one change to a table row: its line, kind and changed columns.
 */
using System.Collections.Generic;

namespace BeasBusiness.Others.WorkOrders.Explosion;

internal sealed record StructureRefreshChange(
    int LineNumber,
    string Table,
    int RowId,
    string Kind,
    IReadOnlyList<ColumnChange> Columns);
