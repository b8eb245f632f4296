/*
 * Merges a refreshed structure into an existing work order position. PrepareMergeAsync supplies
 * the tracked header, position, material, routing and tool rows and a merge plan, or a reason the
 * merge cannot run natively. For each deleted BOM line, the positions hanging below it are removed
 * along with their rows and reservations. New sub-positions, parameters and unnumbered lines are
 * then added, and everything is saved in one SaveChangesAsync inside a serializable transaction
 * when the provider is relational. After the commit come protocol notices, closing positions and
 * capacity planning from the topmost parent.
 */
using System.Data;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        // Merges the refreshed structure into the position. Returns the reason
        // when the merge cannot be applied natively, otherwise null.
        public async Task<string?> MergeStructureAsync(int docEntry, int lineNumber, WorkOrderPositionRefreshCheckDto scope,
                                                               string currentUser, CancellationToken ct)
        {
            // When NotNative is set, the reason is returned before any transaction is opened or
            // anything is saved.
            MergePreparation preparation = await PrepareMergeAsync(docEntry, lineNumber, scope, currentUser, ct);

            if (preparation.NotNative != null) {
                return preparation.NotNative;
            }

            var header = preparation.Header;
            WorkOrderPositionDB position = preparation.Position;
            var positionsAtAndBelow = preparation.Positions;
            List<WorkOrderMaterialDB> materials = preparation.Materials;
            List<WorkOrderRoutingDB> operations = preparation.Operations;
            List<WorkOrderRoutingTUPADB> tools = preparation.Tools;
            var merge = preparation.Merge;
            var structure = preparation.Structure;

            // Lines that are not refreshed are kept as they are.
            if (!merge.RefreshBom) {
                // Marking these Unchanged means SaveChangesAsync writes no update for them, even
                // if their tracked properties were changed before this point.
                foreach (WorkOrderMaterialDB material in materials) {
                    beasContext.Entry(material).State = EntityState.Unchanged;
                }
            }

            // Operations and their tools both follow RefreshRouting, so they are left untouched
            // together.
            if (!merge.RefreshRouting) {
                foreach (WorkOrderRoutingDB operation in operations) {
                    beasContext.Entry(operation).State = EntityState.Unchanged;
                }

                foreach (WorkOrderRoutingTUPADB tool in tools) {
                    beasContext.Entry(tool).State = EntityState.Unchanged;
                }
            }

            // For a non-relational provider, the transaction is null and the steps run without
            // one. An uncommitted transaction is rolled back when await using disposes it, so an
            // exception before the commit undoes the database work.
            await using IDbContextTransaction? transaction = beasContext.Database.IsRelational()
                                                                 ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable, ct)
                                                                 : null;

            // Each deleted material is handled in turn, and each one is removed from the context
            // by the end of its own iteration.
            foreach (WorkOrderMaterialDB deleted in merge.DeletedMaterials) {
                // Collect the positions created for the deleted line and everything below them.
                List<int> below = new List<int>();

                // The walk starts from the positions hanging off the deleted material's line and BOM
                // line id; if none match, below stays empty and only the material and its own
                // reservations are removed.
                Queue<int> pending = new Queue<int>(
                    positionsAtAndBelow
                        .Where(p => p.ParentLineNumber == deleted.LineNumber && p.ParentOperationId == deleted.BomLineId)
                        .Select(p => p.LineNumber));

                // Breadth-first walk over ParentLineNumber. For example, the deleted line is 10
                // with BOM line id 3, position 20 has parent 10 and operation 3, and position 30
                // has parent 20; the walk gives below = [20, 30].
                while (pending.Count > 0) {
                    int current = pending.Dequeue();

                    // A position reached twice through ParentLineNumber is taken only once, so the
                    // walk ends even when the links form a cycle.
                    if (below.Contains(current))
                        continue;

                    below.Add(current);

                    foreach (WorkOrderPositionDB subPosition in positionsAtAndBelow.Where(p => p.ParentLineNumber == current))
                        pending.Enqueue(subPosition.LineNumber);
                }

                // Detaching drops the tracked rows of the collected positions, so SaveChangesAsync
                // does not try to write rows that the calls below delete directly.
                if (below.Count > 0) {
                    foreach (WorkOrderMaterialDB material in materials.Where(m => below.Contains(m.LineNumber))) {
                        beasContext.Entry(material).State = EntityState.Detached;
                    }

                    foreach (WorkOrderRoutingDB operation in operations.Where(o => below.Contains(o.LineNumber))) {
                        beasContext.Entry(operation).State = EntityState.Detached;
                    }

                    foreach (WorkOrderRoutingTUPADB tool in tools.Where(t => below.Contains(t.LineNumber))) {
                        beasContext.Entry(tool).State = EntityState.Detached;
                    }

                    await DeleteStructureRowsAsync(docEntry, below, ct);
                    await DeletePositionExtrasAsync(docEntry, below, ct);

                    // ExecuteDeleteAsync runs straight against the database, bypassing the change
                    // tracker. It removes reservations linked by LinkType and LinkLineNum to any
                    // collected position.
                    await beasContext.Reservations.Where(x => x.LinkType == ReservationWorkOrderBaseType &&
                                                              x.LinkDocEntry == docEntry &&
                                                              x.LinkLineNum != null &&
                                                              below.Contains(x.LinkLineNum!.Value))
                                                  .ExecuteDeleteAsync(ct);

                    // Positions are removed ordered by ParentLineNumber, highest first.
                    beasContext.WorkOrdersPositions.RemoveRange(positionsAtAndBelow.Where(p => below.Contains(p.LineNumber))
                                                                                   .OrderByDescending(p => p.ParentLineNumber));
                }

                // Reservations based on the deleted material are matched by its owner line and BOM
                // line id. They are loaded and removed through the tracker, so they are deleted at
                // SaveChangesAsync.
                int bomLineId = deleted.BomLineId;
                int ownerLine = deleted.LineNumber;

                List<ReservationDB> related = await beasContext.Reservations.Where(x => x.BaseType == ReservationWorkOrderBaseType &&
                                                                                        x.BaseDocEntry == docEntry &&
                                                                                        x.BaseLineNum == ownerLine &&
                                                                                        x.BaseLineNum2 == bomLineId)
                                                                            .ToListAsync(ct);

                beasContext.Reservations.RemoveRange(related);
                beasContext.WorkOrderMaterials.Remove(deleted);
            }

            // Deleted and added tools and deleted operations apply only when routing is refreshed.
            // Added operations are handled further down.
            if (merge.RefreshRouting) {
                beasContext.WorkOrderRoutingTools.RemoveRange(merge.DeletedTools);
                beasContext.WorkOrderRoutings.RemoveRange(merge.DeletedOperations);
                beasContext.WorkOrderRoutingTools.AddRange(merge.AddedTools);
            }

            // Sub-positions and parameters from the structure are added whatever the refresh flags
            // are.
            beasContext.WorkOrdersPositions.AddRange(structure.SubPositions);
            beasContext.WorkOrderPositionParameters.AddRange(structure.Parameters);

            // Only added lines without a number get one and are added here.
            List<WorkOrderMaterialDB> freshBomLines = merge.RefreshBom
                                                          ? merge.AddedMaterials.Where(material => material.Number == null).ToList()
                                                          : new List<WorkOrderMaterialDB>();

            if (freshBomLines.Count > 0) {
                // Numbers are handed out consecutively from the returned value. If it is 500 and
                // three lines need numbers, they get 500, 501 and 502.
                int nextNumber = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);

                foreach (WorkOrderMaterialDB freshBomLine in freshBomLines)
                    freshBomLine.Number = nextNumber++;

                beasContext.WorkOrderMaterials.AddRange(freshBomLines);
            }

            // Same numbering as for BOM lines, using the routing counter.
            List<WorkOrderRoutingDB> freshRoutingLines = merge.RefreshRouting
                                                             ? merge.AddedOperations.Where(operation => operation.Number == null).ToList()
                                                             : new List<WorkOrderRoutingDB>();

            if (freshRoutingLines.Count > 0) {
                int nextNumber = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);

                foreach (WorkOrderRoutingDB freshRoutingLine in freshRoutingLines)
                    freshRoutingLine.Number = nextNumber++;

                beasContext.WorkOrderRoutings.AddRange(freshRoutingLines);
            }

            // The lock is set on the tracked header, so it is written by the same
            // SaveChangesAsync.
            if (structure.LocksWorkOrder) {
                header.Locked = true;
            }

            // This single save writes all tracked changes. The quantity update and the change log
            // entries that follow still run before the commit.
            await beasContext.SaveChangesAsync(ct);

            await UpdateAllocatedAndBookedQuantityOnPositionsAsync(docEntry, lineNumber, ct);

            // Each merge change can expand into several structure rows, which are flattened into
            // one list.
            await changeLog.WriteChangesAsync([.. merge.Changes.SelectMany(change => WorkOrderPositionChangeLog.StructureRows(docEntry, change, currentUser, ChangeLogOrigin))], ct);
            await changeLog.WriteInfoAsync(WorkOrderPositionChangeLog.StructureRefreshed(docEntry, lineNumber, currentUser, ChangeLogOrigin), ct);

            // Everything after this point runs after the commit and is no longer covered by the
            // transaction.
            if (transaction != null) {
                await transaction.CommitAsync(ct);
            }

            // The remaining post-commit calls pass CancellationToken.None, so cancelling ct after
            // the commit does not stop them.
            if (structure.LocksWorkOrder) {
                await WriteProtocolNoticesAsync(docEntry, structure.Notices, currentUser);
            }

            // The existence check skips any position that is no longer in the table by this point,
            // for example one removed by the merge above.
            foreach (int closing in merge.PositionsToClose) {
                if (await beasContext.WorkOrdersPositions.AsNoTracking().AnyAsync(p => p.DocEntry == docEntry && p.LineNumber == closing, CancellationToken.None)) {
                    await WriteCloseAsync(docEntry, closing, currentUser, CancellationToken.None);
                }
            }

            // Capacity is planned from the topmost parent position, at most 50 levels up.
            if (header.TimeCalculate == 1) {
                WorkOrderPositionDB planned = position;
                int depth = 0;

                while (depth < 50 && planned.Stage > 0 && planned.ParentLineNumber is int parentLine) {
                    WorkOrderPositionDB? parent = await beasContext.WorkOrdersPositions.FirstOrDefaultAsync(
                        p => p.DocEntry == docEntry && p.LineNumber == parentLine, CancellationToken.None);

                    if (parent == null) {
                        break;
                    }

                    planned = parent;
                    depth++;
                }

                // A new planner is built for each merge from the same context and logger, and
                // capacity is applied to the position the climb ended on.
                await ApplyCapacityAfterSaveAsync(new PositionCapacityPlanner(beasContext, logger), planned, true);
            }

            // The BOM and operation counts cover only lines numbered here; added lines that
            // already had a number are not counted.
            logger.LogInformation("Structure of work order position {DocEntry}/{LineNumber} merged ({Behaviour}): {AddedPositions} positions, {AddedMaterials} BOM lines and {AddedOperations} operations added; {DeletedMaterials} BOM lines and {DeletedOperations} operations deleted; {Closed} positions closed.",
                                  docEntry, lineNumber, merge.Behaviour, structure.SubPositions.Count, freshBomLines.Count, freshRoutingLines.Count,
                                  merge.DeletedMaterials.Count, merge.DeletedOperations.Count, merge.PositionsToClose.Count);

            // Null tells the caller that the merge was applied.
            return null;
        }
    }
}
