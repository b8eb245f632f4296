using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

namespace BeasBusiness.Others.WorkOrders.Explosion;

/// <summary>
/// <para>
/// Reconciles the stored structure of a work order with a new explosion.
/// </para>
/// <para>
/// A position that is already <c>Closed</c>, has a <see cref="WorkOrderPositionDB.QuantityMade"/>
/// other than 0, or whose <c>CanModifyWo</c> is set to anything but 1 is not rewritten, and neither
/// is any sub‑assembly below it. On every other position a stored row that the new explosion
/// produces again is overwritten with the new values; a row it no longer produces is deleted where
/// deletion is enabled and allowed, and closed otherwise, together with the sub‑assemblies below it.
/// </para>
/// <para>
/// A new row replaces an old one only where the line, the original position, the part and the
/// phantom match; where they do not, the old row is stale and the new one is written.
/// </para>
/// <para>
/// <b>Refresh only</b>: nothing is reconciled unless the behaviour is <c>Refresh</c>.
/// </para>
/// </summary>
internal sealed class StructureRefresh
{
    private readonly Dictionary<int, WorkOrderPositionDB> positions;
    private readonly Dictionary<int, char> changeAllowed = [];
    private readonly HashSet<int> stillThere;
    private readonly HashSet<int> original;
    /// <summary>
    /// Identity sets. A row counts as added only if it is the very instance that was added,
    /// whatever its Equals says.
    /// </summary>
    private readonly HashSet<WorkOrderMaterialDB> addedMaterials = new (ReferenceEqualityComparer.Instance);
    private readonly HashSet<WorkOrderRoutingDB> addedOperations = new (ReferenceEqualityComparer.Instance);
    private readonly HashSet<WorkOrderRoutingTUPADB> addedTools = new (ReferenceEqualityComparer.Instance);

    /// <summary>
    /// Takes the stored positions, materials, operations and tools of a work order.
    /// </summary>
    /// <param name="behaviour">The refresh behaviour; only <c>Refresh</c> reconciles anything.</param>
    public StructureRefresh(string behaviour, int rootLineNumber, IEnumerable<WorkOrderPositionDB> positions, IEnumerable<WorkOrderMaterialDB> materials, IEnumerable<WorkOrderRoutingDB> operations, IEnumerable<WorkOrderRoutingTUPADB>? tools = null)
    {
        // Tools are sorted once here. Rows added later are appended at the end, not re-sorted.
        Tools = (tools ?? Array.Empty<WorkOrderRoutingTUPADB>()).OrderBy(t => t.LineNumber).ThenBy(t => t.PosId).ThenBy(t => t.ToolPositionId).ToList();
        Behaviour = behaviour;
        this.positions = positions.ToDictionary(p => p.LineNumber);

        original = [];

        // A snapshot of the positions that were stored before the walk. Reached adds to positions
        // later but not to this set.
        foreach (var line in this.positions.Keys) original.Add(line);

        Materials = [.. materials.OrderBy(m => m.LineNumber).ThenBy(m => m.BomLineId)];
        Operations = [.. operations.OrderBy(o => o.LineNumber).ThenBy(o => o.PosId)];
        // The root is counted as reached from the start, so it is never marked for closing.
        stillThere = [rootLineNumber];
    }

    public string Behaviour { get; }
    public bool DeleteBom { get; set; }
    public bool DeleteRouting { get; set; }
    public bool RefreshBom { get; init; } = true;
    public bool RefreshRouting { get; init; } = true;

    /// <summary>
    /// The material rows of the work order: the stored ones and those the walk adds, which are told
    /// apart by <see cref="IsAdded(WorkOrderMaterialDB)"/>.
    /// </summary>
    public List<WorkOrderMaterialDB> Materials { get; }

    /// <summary>The routing operations of the work order, stored and added.</summary>
    public List<WorkOrderRoutingDB> Operations { get; }

    /// <summary>Tool rows that are no longer part of the structure and are to be deleted.</summary>
    public List<WorkOrderRoutingTUPADB> DeletedTools { get; } = [];
    public List<WorkOrderMaterialDB> DeletedMaterials { get; } = [];

    /// <summary>Tool rows of the operations, stored and added. They are updated with their
    /// operation and deleted with it.</summary>
    public List<WorkOrderRoutingTUPADB> Tools { get; }

    public IReadOnlyCollection<WorkOrderRoutingTUPADB> AddedTools => addedTools;

    public List<WorkOrderRoutingDB> DeletedOperations { get; } = [];

    /// <summary>Positions that are no longer referenced and may be closed this run.</summary>
    public List<int> PositionsToClose { get; } = [];

    public List<StructureRefreshChange> Changes { get; } = [];

    public IReadOnlyCollection<WorkOrderMaterialDB> AddedMaterials => addedMaterials;
    public IReadOnlyCollection<WorkOrderRoutingDB> AddedOperations => addedOperations;

    public bool IsAdded(WorkOrderMaterialDB line) => addedMaterials.Contains(line);
    public bool IsAdded(WorkOrderRoutingDB operation) => addedOperations.Contains(operation);

    /// <summary>
    /// Whether <paramref name="lineNumber"/> may be rewritten and deleted: not already
    /// <c>Closed</c>, no <c>QuantityMade</c> other than 0, and <c>CanModifyWo</c> unset or 1.
    /// A refusal is passed down to every sub‑assembly below it.
    /// </summary>
    public bool ChangeAllowed(int lineNumber)
    {
        // only positions that existed before this run can refuse
        if (!original.Contains(lineNumber) || !positions.TryGetValue(lineNumber, out var position))
            return true;

        if (changeAllowed.TryGetValue(lineNumber, out var known))
            return known == 'Y';

        // Example: Closed false, QuantityMade null (counted as 0) and CanModifyWo null (counted as
        // 1) gives allowed. QuantityMade 2 or CanModifyWo 0 gives refused.
        var allowed = !(position.Closed || (position.QuantityMade ?? 0) != 0 || (position.CanModifyWo ?? 1) != 1);

        // The answer is cached, so each position is judged once. A later change to Closed or
        // QuantityMade in this run does not alter it.
        changeAllowed[lineNumber] = allowed ? 'Y' : 'N';

        // A refusal is written onto every sub-assembly below. A child that would pass on its own
        // is still refused once its parent has been checked. If the child was checked first, its
        // cached 'Y' is overwritten here.
        if (!allowed)
            foreach (var line in SubAssembliesBelow(lineNumber, 0))
                changeAllowed[line] = 'N';

        return allowed;
    }

    /// <summary>
    /// Positions whose own BOM hangs off <paramref name="lineNumber"/>, optionally off one row of
    /// it, and every position below those.
    /// </summary>
    public List<int> SubAssembliesBelow(int lineNumber, int bomLineId)
    {
        var lines = new List<int>();
        // With bomLineId 0, every child of the line is taken. Otherwise only children hanging off
        // that one BOM row are taken. Their own children are then followed regardless of BOM row.
        var queue = new Queue<int>(positions.Values
            .Where(p => p.ParentLineNumber == lineNumber && (bomLineId == 0 || p.ParentOperationId == bomLineId))
            .Select(p => p.LineNumber));

        // The start line is pre-marked and every dequeued line is checked against visited, so a
        // parent chain that loops back ends instead of running forever.
        var visited = new HashSet<int> { lineNumber };

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();

            if (!visited.Add(current))
                continue;

            lines.Add(current);

            foreach (var child in positions.Values.Where(p => p.ParentLineNumber == current))
                queue.Enqueue(child.LineNumber);
        }

        return lines;
    }

    /// <summary>
    /// The sub‑assembly a part may be exploded into: an existing position hanging off the same line
    /// and BOM row, with the same lot size. Of several, the lowest line number is taken.
    /// </summary>
    public WorkOrderPositionDB? FindSubPosition(WorkOrderMaterialDB existingLine, int lotSizeId) => positions.Values
        .Where(p => p.ParentLineNumber == existingLine.LineNumber
            && p.ParentOperationId == existingLine.BomLineId
            && (p.LotSizeId ?? 0) == lotSizeId)
        .OrderBy(p => p.LineNumber)
        .FirstOrDefault();

    /// <summary>Records a position the walk reaches, whether it existed or was just created, so one
    /// that is no longer referenced can be closed.</summary>
    public void Reached(WorkOrderPositionDB position)
    {
        stillThere.Add(position.LineNumber);
        // TryAdd keeps an existing entry, so the stored position object stays the one tracked for
        // a line number.
        positions.TryAdd(position.LineNumber, position);
    }

    /// <summary>
    /// The existing row this one would be: same line, same original position, same part and same
    /// phantom.
    /// </summary>
    public WorkOrderMaterialDB? Find(WorkOrderMaterialDB line) => FindAmong(Materials, line);

    public WorkOrderRoutingDB? Find(WorkOrderRoutingDB operation) => FindAmong(Operations, operation);

    private static WorkOrderMaterialDB? FindAmong(IEnumerable<WorkOrderMaterialDB> candidates, WorkOrderMaterialDB line)
    {
        // without an original position there is nothing to match on
        var original = line.OriginalPositionId.GetValueOrDefault();

        // An original position id of null or 0 never matches, so such a request is always treated
        // as a new row.
        if (original is 0)
            return null;

        // The part is compared trimmed and case-insensitively. A null part matches an empty or
        // blank one.
        var item = (line.ItemCode ?? string.Empty).Trim();

        // same identity, same part — anything else is a different row and written as one
        return candidates.FirstOrDefault(c => c.LineNumber == line.LineNumber
            && c.OriginalPositionId == original
            && string.Equals((c.ItemCode ?? string.Empty).Trim(), item, StringComparison.OrdinalIgnoreCase)
            && SamePhantom(c.PhantomAssemblyGroup, c.PhantomAssemblyGroupPosition, line.PhantomAssemblyGroup, line.PhantomAssemblyGroupPosition));
    }

    private static WorkOrderRoutingDB? FindAmong(IEnumerable<WorkOrderRoutingDB> candidates, WorkOrderRoutingDB operation)
    {
        // same identity, same operation — anything else is a different row and written as one
        var original = operation.OriginalPositionId.GetValueOrDefault();

        if (original is 0)
            return null;

        var code = operation.OperationCode?.Trim();

        return candidates.FirstOrDefault(c => c.LineNumber == operation.LineNumber
            && c.OriginalPositionId == original
            && (code is null ? c.OperationCode is null : c.OperationCode?.Trim() == code)
            && SamePhantom(c.PhantomAssemblyGroup, c.PhantomAssemblyGroupPosition, operation.PhantomAssemblyGroup, operation.PhantomAssemblyGroupPosition));
    }

    /// <summary>
    /// Trailing-space-insensitive; a missing group only matches a missing one.
    /// </summary>
    private static bool SamePhantom(string? group, int? position, string? otherGroup, int? otherPosition)
        => (group is null ? otherGroup is null : otherGroup is not null && group.TrimEnd() == otherGroup.TrimEnd())
            && position == otherPosition;

    /// <summary>
    /// Returns the existing row that matches the request — the request then takes over its sort id,
    /// BOM line id and text — or adds the request, numbered after the last BOM line of its position.
    /// Returns <c>null</c> when nothing matches and the position may not be changed.
    /// </summary>
    public WorkOrderMaterialDB? AdoptOrAdd(WorkOrderMaterialDB line, int step)
    {
        var existing = Find(line);

        if (existing is not null)
        {
            // When the request is the stored row itself, nothing is copied onto it.
            if (!ReferenceEquals(existing, line))
            {
                // the request takes over the matched row's keys and text
                line.SortId = existing.SortId;
                line.BomLineId = existing.BomLineId;
                line.PositionText = existing.PositionText;
            }

            return existing;
        }

        // When nothing matches on a refused position, no row is added and the caller gets null.
        if (!ChangeAllowed(line.LineNumber))
            return null;

        var last = Materials.LastOrDefault(m => m.LineNumber == line.LineNumber);

        // Example: the last row on the line has BomLineId 30 and step is 10, so the new row gets
        // 40. On a line with no rows it gets the step itself.
        line.BomLineId = (last?.BomLineId ?? 0) + step;

        Materials.Add(line);
        addedMaterials.Add(line);

        return line;
    }

    /// <summary>
    /// Returns the adopted row, or <c>null</c> when nothing matches and the position may not be
    /// changed. An added operation is numbered after the last PosId of its position.
    /// </summary>
    public WorkOrderRoutingDB? AdoptOrAdd(WorkOrderRoutingDB operation, int step, bool renumbered)
    {
        var existing = Find(operation);

        if (existing is not null)
        {
            // Only the PosId and text are taken over, and only when the numbers differ. Sort id
            // and other columns are left to the reconcile step.
            if (!ReferenceEquals(existing, operation) && operation.PosId != existing.PosId)
            {
                operation.PosId = existing.PosId;

                // when the number came from a renumbering of its own its text is already right
                if (!renumbered)
                    operation.PositionText = existing.PositionText;
            }

            return existing;
        }

        if (!ChangeAllowed(operation.LineNumber))
            return null;

        var last = Operations.LastOrDefault(o => o.LineNumber == operation.LineNumber);

        // Operations were sorted by PosId at construction and additions are appended, so the last
        // row for the line carries the highest PosId, provided step is positive.
        operation.PosId = (last?.PosId ?? 0) + step;

        Operations.Add(operation);
        addedOperations.Add(operation);

        return operation;
    }

    /// <summary>
    /// Puts the explosion's tools on the adopted operation's PosId and adds those that are not
    /// already there.
    /// </summary>
    public void AdoptOrAddTools(WorkOrderRoutingDB operation, IEnumerable<WorkOrderRoutingTUPADB> built)
    {
        foreach (var tool in built)
        {
            // The PosId is assigned before the duplicate check, so existence is judged against the
            // adopted operation's number.
            tool.PosId = operation.PosId;

            if (Tools.Any(t => t.LineNumber == tool.LineNumber && t.PosId == tool.PosId && t.ToolPositionId == tool.ToolPositionId))
                continue;

            Tools.Add(tool);
            addedTools.Add(tool);
        }
    }

    /// <summary>
    /// Keeps every row of one phantom on a position at one group position. The rows of the phantom
    /// on <paramref name="lineNumber"/> that carry the stored group position, materials and
    /// operations alike, are moved onto <paramref name="originalPositionId"/>.
    /// </summary>
    /// <returns>
    /// <c>false</c> when the phantom's rows on the position already point at different group
    /// positions; <c>true</c> otherwise.
    /// </returns>
    public bool CheckPhantom(string phantomItem, int lineNumber, int originalPositionId)
    {
        // With no target group position there is nothing to align rows onto.
        if (originalPositionId <= 0)
            return true;

        var own = Materials
            .Where(m => m.LineNumber == lineNumber && m.PhantomAssemblyGroup is not null && m.PhantomAssemblyGroup.TrimEnd() == phantomItem)
            .ToList();

        // Nothing is moved if no row of the phantom is on the line, or if one already sits on the
        // target.
        if (own.Count is 0 || own.Any(m => m.PhantomAssemblyGroupPosition == originalPositionId))
            return true;

        // The first row's group position is taken as the stored one. Only rows carrying it are
        // moved.
        var stored = own[0].PhantomAssemblyGroupPosition;

        // the phantom is already split over more than one group position
        if (own.Any(m => m.PhantomAssemblyGroupPosition is not null && stored is not null && m.PhantomAssemblyGroupPosition != stored))
            return false;

        foreach (var m in own.Where(m => m.PhantomAssemblyGroupPosition == stored))
            m.PhantomAssemblyGroupPosition = originalPositionId;

        // Operations are moved only if they carry the same stored group position as the materials,
        // so rows of another group position keep theirs.
        foreach (var o in Operations.Where(o => o.LineNumber == lineNumber && o.PhantomAssemblyGroup is not null && o.PhantomAssemblyGroup.TrimEnd() == phantomItem && o.PhantomAssemblyGroupPosition == stored))
            o.PhantomAssemblyGroupPosition = originalPositionId;

        return true;
    }

    /// <summary>
    /// Overwrites, deletes or closes the stored rows against this run's materials, operations and
    /// tools, and marks the positions to close. Nothing is written to the database here; the caller
    /// persists the outcome.
    /// </summary>
    public async Task ReconcileAsync(IReadOnlyList<WorkOrderMaterialDB> newMaterials, IReadOnlyList<WorkOrderRoutingDB> newOperations, Func<WorkOrderMaterialDB, IReadOnlyList<int>, Task<bool>> canDeleteBomLine, Func<WorkOrderRoutingDB, Task<bool>> canDeleteOperation, IReadOnlyList<WorkOrderRoutingTUPADB>? newTools = null)
    {
        // what the walk produced this run — what the stored tools are compared against
        builtTools = newTools ?? Array.Empty<WorkOrderRoutingTUPADB>();

        if (!string.Equals(Behaviour, "Refresh", StringComparison.OrdinalIgnoreCase))
            return;

        // Materials are handled before positions are closed, so positions already marked by a
        // closed BOM row are not added a second time.
        if (RefreshBom)
        {
            await ReconcileMaterialsAsync(newMaterials, canDeleteBomLine);
            ClosePositionsNoLongerReached();
        }

        if (RefreshRouting)
            await ReconcileOperationsAsync(newOperations, canDeleteOperation);
    }

    /// <summary>
    /// Tools of an operation that was matched. One that was added along the way is left as it is;
    /// one this run produces again is overwritten with it; the rest is stale and goes.
    ///
    /// <para>
    /// Matched on LineNumber as well as PosId: PosId is a per‑position number.
    /// </para>
    /// </summary>
    private void ReconcileTools(WorkOrderRoutingDB row)
    {
        // The ToList copy lets Tools be changed inside the loop.
        foreach (var tool in Tools.Where(t => t.LineNumber == row.LineNumber && t.PosId == row.PosId).ToList())
        {
            // A tool added this run has nothing stored to compare against.
            if (addedTools.Contains(tool))
                continue;

            var built = builtTools.FirstOrDefault(t => t.LineNumber == tool.LineNumber && t.PosId == tool.PosId && t.ToolPositionId == tool.ToolPositionId);

            if (built is null)
            {
                Tools.Remove(tool);
                DeletedTools.Add(tool);
            }
            else
                ColumnCopier.CopyChanged(built, tool, ToolUpdateColumns);
        }
    }

    private IReadOnlyList<WorkOrderRoutingTUPADB> builtTools = Array.Empty<WorkOrderRoutingTUPADB>();

    /// <summary>
    /// Every material row that may be changed is matched against this run's rows: rows the walk
    /// produced again overwrite the stored row, rows it did not are stale.
    /// </summary>
    private async Task ReconcileMaterialsAsync(IReadOnlyList<WorkOrderMaterialDB> newMaterials, Func<WorkOrderMaterialDB, IReadOnlyList<int>, Task<bool>> canDelete)
    {
        // A copy, because rows and whole sub-assemblies are removed from Materials inside the
        // loop.
        foreach (var row in Materials.ToList())
        {
            // rows that belong to another position are not part of this subtree
            if (!positions.ContainsKey(row.LineNumber) && !IsAdded(row))
                continue;

            if (!ChangeAllowed(row.LineNumber))
                continue;

            if (IsAdded(row))
            {
                Changes.Add(new StructureRefreshChange(row.LineNumber, "BEAS_FTSTL", row.BomLineId, "new", Array.Empty<ColumnChange>()));
                continue;
            }

            var matched = FindAmong(newMaterials, row);

            if (matched is not null)
            {
                // a closed row is not overwritten
                if (!row.Closed)
                {
                    var rowChanges = ColumnCopier.CopyChanged(matched, row, BomUpdateColumns);

                    if (rowChanges.Count > 0)
                        Changes.Add(new StructureRefreshChange(row.LineNumber, "BEAS_FTSTL", row.BomLineId, "change", rowChanges));
                }
            }
            else
            {
                // Only the sub-assemblies hanging off this BOM row are taken, not every child of
                // the line.
                var removed = SubAssembliesBelow(row.LineNumber, row.BomLineId);

                // deleted only when deletion is enabled, the row is open and the caller agrees
                var deleted = DeleteBom && !row.Closed && await canDelete(row, removed);

                if (deleted)
                {
                    DeletedMaterials.Add(row);
                    Materials.Remove(row);

                    foreach (var line in removed)
                    {
                        // Removing these lines from positions also keeps them out of the closing
                        // pass that follows.
                        positions.Remove(line);

                        // the sub-assemblies below go with it
                        Materials.RemoveAll(m => m.LineNumber == line);
                        Operations.RemoveAll(o => o.LineNumber == line);
                        Tools.RemoveAll(t => t.LineNumber == line);
                    }

                    Changes.Add(new StructureRefreshChange(row.LineNumber, "BEAS_FTSTL", row.BomLineId, "delete", Array.Empty<ColumnChange>()));
                }
                else
                {
                    // A row that is already closed ends up here as well. It is closed again, its
                    // quantities are zeroed and a close is recorded.
                    row.Closed = true;

                    // close ALL positions found in the subassembly, not only those with a BOM of their own
                    foreach (var line in removed)
                        if (!PositionsToClose.Contains(line))
                            PositionsToClose.Add(line);

                    // a closed row keeps no quantities
                    row.WasteQuantityWarehouse = 0;
                    row.WasteQuantity = 0;
                    row.Scrap = 0;
                    row.StockQuantity = 0;
                    row.ConsumptionQuantity = 0;
                    row.TotalQuantityWarehouseUnit = 0;

                    Changes.Add(new StructureRefreshChange(row.LineNumber, "BEAS_FTSTL", row.BomLineId, "close", Array.Empty<ColumnChange>()));
                }
            }
        }
    }

    /// <summary>Marks the positions the walk did not reach and that may be changed for closing.</summary>
    private void ClosePositionsNoLongerReached()
    {
        foreach (var position in positions.Values.OrderBy(p => p.LineNumber).ToList())
        {
            // Positions reached by the walk, including the root, are kept.
            if (stillThere.Contains(position.LineNumber))
                continue;

            if (!ChangeAllowed(position.LineNumber))
                continue;

            // the position may already be marked from a closed material row
            if (!PositionsToClose.Contains(position.LineNumber))
                PositionsToClose.Add(position.LineNumber);
        }
    }

    /// <summary>
    /// Open operations that this run produces again are overwritten with the run's values. An
    /// operation this run no longer produces is deleted where deletion is enabled and allowed, and
    /// closed otherwise. Sort numbers are then made ascending where operations were removed or
    /// closed.
    /// </summary>
    private async Task ReconcileOperationsAsync(IReadOnlyList<WorkOrderRoutingDB> newOperations, Func<WorkOrderRoutingDB, Task<bool>> canDelete)
    {
        var renumberSort = false;

        // the number each operation carried before this run adopted anything: the sorting change is
        // reported per row, and the reported change is the persisted one
        var sortBefore = Operations.ToDictionary(o => o, o => o.SortId, ReferenceEqualityComparer.Instance);

        var matched = new List<(WorkOrderRoutingDB Row, List<ColumnChange> Changes)>();

        foreach (var row in SortedOperations())
        {
            if (!ChangeAllowed(row.LineNumber))
                continue;

            if (IsAdded(row))
            {
                Changes.Add(new StructureRefreshChange(row.LineNumber, "BEAS_FTAPL", row.PosId, "new", Array.Empty<ColumnChange>()));
                continue;
            }

            var matchedRow = FindAmong(newOperations, row);

            if (matchedRow is not null)
            {
                // a closed operation is not overwritten
                if (row.Closed)
                {
                    // A closed row without an original position still forces renumbering, because
                    // its sort number may now sit out of order among the others.
                    if (row.OriginalPositionId is null)
                        renumberSort = true;

                    continue;
                }

                // a changed active flag: reactivated when the new row is active, closed when work
                // was received, deactivated otherwise
                if (row.Active is not null && matchedRow.Active is not null && row.Active != matchedRow.Active)
                {
                    // "J" marks the row active and "N" inactive. A row that has already received
                    // work is closed rather than deactivated, on both the stored row and the new
                    // row.
                    if (matchedRow.Active == "J")
                        row.Active = "J";
                    else if (row.ReceiptCount > 0)
                        row.Closed = matchedRow.Closed = true;
                    else
                        row.Active = "N";
                }

                var rowChanges = new List<ColumnChange>();

                // the sort number follows the new row when both carry one; the change is reported
                // below
                if (row.SortId is not null && matchedRow.SortId is not null && row.SortId != matchedRow.SortId)
                    row.SortId = matchedRow.SortId;

                // a differing text is taken over when both carry one
                if (row.PositionText is not null && matchedRow.PositionText is not null && row.PositionText != matchedRow.PositionText)
                {
                    rowChanges.Add(new ColumnChange("POS_TEXT", row.PositionText, matchedRow.PositionText));
                    row.PositionText = matchedRow.PositionText;
                }

                ReconcileTools(row);

                rowChanges.AddRange(ColumnCopier.CopyChanged(matchedRow, row, OperationUpdateColumns));

                matched.Add((row, rowChanges));
            }
            else
            {
                // Any unmatched operation, whether deleted or closed, can leave a gap or a clash
                // in the sort order.
                renumberSort = true;

                // The delete callback runs only for open rows when DeleteRouting is set.
                if (DeleteRouting && !row.Closed && await canDelete(row))
                {
                    // the operation's tools go with it
                    foreach (var tool in Tools.Where(t => t.LineNumber == row.LineNumber && t.PosId == row.PosId).ToList())
                    {
                        Tools.Remove(tool);

                        // a tool inserted this run never reached the database — removing it is all
                        // that is needed, and reporting it as a deletion would be false
                        if (!addedTools.Remove(tool))
                            DeletedTools.Add(tool);
                    }

                    DeletedOperations.Add(row);
                    Operations.Remove(row);
                }
                else
                {
                    // an open operation that is closed keeps no planned times
                    if (!row.Closed)
                    {
                        row.PlannedSetupTime = 0;
                        row.PlannedRunTime = 0;
                        row.TeardownTime = 0;
                        row.HandlingTime = 0;
                    }

                    row.Closed = true;

                    Changes.Add(new StructureRefreshChange(row.LineNumber, "BEAS_FTAPL", row.PosId, "close", Array.Empty<ColumnChange>()));
                }
            }
        }

        if (renumberSort)
        {
            // a sort number that does not rise above the one before is moved up; closed operations
            // keep theirs
            var sorted = SortedOperations();

            // The first operation of each position in the sorted order is never renumbered. It
            // only sets the starting point for that position.
            if (sorted.Count > 0)
            {
                // Example: sort numbers 10, 10, 5, 30 become 10, 11, 12, 30. Each one that does
                // not rise above the one before is set one past it. A closed operation keeps its
                // own number, but the counter still steps past it, so the next open one goes above
                // it.
                var last = sorted[0].SortId ?? 0;
                var lastLineNumber = sorted[0].LineNumber;

                foreach (var o in sorted.Skip(1))
                {
                    if (o.LineNumber != lastLineNumber)
                    {
                        lastLineNumber = o.LineNumber;
                        last = o.SortId ?? 0;
                    }
                    else if ((o.SortId ?? 0) <= last)
                    {
                        last++;

                        if (!o.Closed)
                            o.SortId = last;
                    }
                    else
                        last = o.SortId ?? 0;
                }
            }
        }

        // Sort changes are reported only here, after renumbering, so a row whose number was
        // adopted and then moved again shows a single change from its stored value.
        foreach (var (row, operationChanges) in matched)
        {
            // Rows added this run were already in Operations when the snapshot was taken, but they
            // never reach this loop because added rows are skipped above.
            if (sortBefore.TryGetValue(row, out var before) && before != row.SortId)
                operationChanges.Insert(0, new ColumnChange(nameof(WorkOrderRoutingDB.SortId), before, row.SortId));

            if (operationChanges.Count > 0)
                Changes.Add(new StructureRefreshChange(row.LineNumber, "BEAS_FTAPL", row.PosId, "change", operationChanges));
        }
    }

    /// <summary>Operations by line, then sort number, then original position; a missing number
    /// counts as 0.</summary>
    private List<WorkOrderRoutingDB> SortedOperations() => Operations
        .OrderBy(o => o.LineNumber)
        .ThenBy(o => o.SortId ?? 0)
        .ThenBy(o => o.OriginalPositionId ?? 0)
        .ToList();

    /// <summary>
    /// The BOM columns a stored material row takes over from the row this run produces for it.
    /// </summary>
    private static readonly string[] BomUpdateColumns =
    [
        "MENGE_LAGER", "MENGE_VERBRAUCH", "INPUT_QTY", "INPUT_UNIT", "INPUT_FACTOR", "APLANPOS_ID",
        "ABM1", "ABM2", "ABM3",
        "UDF1", "UDF2", "UDF3", "UDF4", "UDF5", "UDF6", "UDF7", "UDF8",
        "UDF9", "UDF10", "UDF11", "UDF12", "UDF13", "UDF14", "UDF15", "UserText",
        "WST_ID", "ItemName", "U_znr", "U_beas_ver", "DIN", "Match",
        "GRUPPE", "DICHTE", "WhsCode", "ROUND_TYPE", "ROUND_DEC", "DontBookScrap", "SHORTVARIANT",
        "BITMAPNAME", "TOTALQUANTITY_WHUNIT", "AUSSCHUSS",
        "ME_VERBRAUCH", "ME_LAGER", "menge_verschnitt_la", "menge_verschnitt_ve", "ScrapPercent", "info", "menge_je", "BBD_OPTION",
    ];

    /// <summary>
    /// The columns a stored operation takes over from the operation this run produces for it.
    /// </summary>
    private static readonly string[] OperationUpdateColumns =
    [
        "APLATZ_ID", "TRAPLATZ", "TR2APLATZ", "THAPLATZ", "TNAPLATZ", "TEAPLATZ", "TL", "BEZ", "BDE", "ANZAHL",
        "UDF1", "UDF2", "UDF3", "UDF4", "UDF5", "UDF6", "UDF7", "UDF8",
        "UDF9", "UDF10", "UDF11", "UDF12", "UDF13", "UDF14", "UDF15", "ABGKZ",
        "AUSSCHUSSFAKTOR", "MENGENAUSSCHUSS", "FAG",
        "FAG_PRICE", "FAG_PRICEJE", "FAG_TRANSPORTPRICE", "FAG_TRANSPORTPRICEA", "FAG_MINPRICE",
        "FREIGABE", "TRGK", "TRVK", "TRTIMETYPE_ID", "TRTIMETYPE_GK_PZ", "TRTIMETYPE_VK_PZ",
        "GRENZKOSTEN_MINUTE", "VOLLKOSTEN_MINUTE",
        "TIMETYPE_ID", "TIMETYPE_GK_PZ", "TIMETYPE_VK_PZ", "TNGK", "TNVK", "TNTIMETYPE_ID", "TNTIMETYPE_GK_PZ", "TNTIMETYPE_VK_PZ",
        "THGK", "THVK", "THTIMETYPE_ID", "THTIMETYPE_GK_PZ", "THTIMETYPE_VK_PZ", "PCOSTGK", "PCOSTVK",
        "PCOTIMETYPE_ID", "PIMETYPE_GK_PZ", "PTIMETYPE_VK_PZ", "MENGE_JE", "MENGE_ZEITJE", "MEHRMASCHINENBELEGUNG", "MEHRMASCHINENBELEGUNG_ANZ",
        "NUTZEN", "UEBLGRZ", "QS_ID", "ANZLS", "WORKORDER_LOCK", "RM_ME_ID",
        "WORKORDER_MINQTYLOCK", "POSTCALC_UNVISIBLE", "MASTER_POS_ID", "BITMAPNAME", "COLORID",
    ];

    /// <summary>Tool rows take every column except the parent and position keys.</summary>
    private static readonly string[] ToolUpdateColumns = ColumnCopier
        .ColumnNames(typeof(WorkOrderRoutingTUPADB))
        .Where(column => column is not ("BELNR_ID" or "BELPOS_ID" or "POS_ID" or "WKZPOS_ID"))
        .ToArray();
}
