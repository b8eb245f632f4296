using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Sends a work order position to production and explodes the list of materials
        /// and the routing into the structure of sub-assembly positions. The previous
        /// structure of the position is deleted and the generated positions, parameters,
        /// tools, materials and route operations are written in its place; afterwards the
        /// capacity of the top position of the structure is planned again.
        /// </summary>
        /// <param name="docEntry">The document number of the work order.</param>
        /// <param name="lineNumber">The line number of the position.</param>
        /// <param name="currentUser">The user that sends the position to production.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>Null when the structure was rebuilt, otherwise the reason why the position cannot be exploded.</returns>
        public async Task<string?> RebuildStructureAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct)
        {
            WorkOrderPositionDB position = await beasContext.WorkOrdersPositions.FirstOrDefaultAsync(p =>
                p.DocEntry == docEntry && p.LineNumber == lineNumber, ct)
                ?? throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);

            WorkOrderDB header = await beasContext.WorkOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
                ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);

            // Profile the send.
            Stopwatch timing = Stopwatch.StartNew();

            List<int> lines = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);
            // Only lines numbered above the exploded position count as its sub-assemblies; the
            // position itself is kept and only its structure rows are replaced.
            List<int> subAssemblies = lines.Where(l => l > lineNumber).ToList();
            DateTime today = DateTime.Now;

            // The highest line number in use on the work order is where the new sub-assembly
            // numbering begins; the position read above makes sure there is one.
            int seed = (await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(p => p.DocEntry == docEntry).Select(p => p.LineNumber)
                .ToListAsync(ct)).Max();

            ExplosionResult result;
            try
            {
                // The explosion only builds the new rows in memory and writes nothing to the
                // tables, so an unsupported expansion can still return its reason before any data
                // is touched.
                result = await new PositionExploder(beasContext, ExplosionLookups()).ExplodeAsync(
                    header, position, currentUser, today,
                    (subSeed, t) => BuildSubAssemblyPositionAsync(header, subSeed, t),
                    seed, ct);
            }
            catch (ExplosionUnsupportedException e)
            {
                // The reason is handed back to the caller as the result instead of being thrown
                // on, and nothing has been deleted at this point.
                return e.Message;
            }

            long exploded = timing.ElapsedMilliseconds;

            // From here every statement writes; a relational store runs them in one
            // serializable transaction.
            IDbContextTransaction? transaction = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable, ct)
                : null;

            try
            {
                // The old materials, routing and other structure rows go first, before the
                // sub-assembly positions they hang on are removed.
                await DeleteStructureRowsAsync(docEntry, lines, ct);

                if (subAssemblies.Count > 0)
                {
                    await DeletePositionExtrasAsync(docEntry, subAssemblies, ct);

                    // Reservations that point at the removed sub-assembly lines are deleted
                    // directly in the store, so none of them is left linked to a line that no
                    // longer exists.
                    await beasContext.Reservations
                        .Where(x => x.LinkType == ReservationWorkOrderBaseType && x.LinkDocEntry == docEntry
                            && x.LinkLineNum != null && subAssemblies.Contains(x.LinkLineNum.Value))
                        .ExecuteDeleteAsync(ct);

                    List<WorkOrderPositionDB> obsolete = await beasContext.WorkOrdersPositions
                        .Where(p => p.DocEntry == docEntry && subAssemblies.Contains(p.LineNumber)).ToListAsync(ct);
                    // Children are removed before their parents by taking the highest line numbers
                    // first, since sub-assembly lines are numbered above the line that produces
                    // them.
                    beasContext.WorkOrdersPositions.RemoveRange(obsolete.OrderByDescending(p => p.LineNumber));
                    await beasContext.SaveChangesAsync(ct);
                }

                long deleted = timing.ElapsedMilliseconds;

                beasContext.WorkOrdersPositions.AddRange(result.SubPositions);
                beasContext.WorkOrderPositionParameters.AddRange(result.Parameters);
                beasContext.WorkOrderRoutingTools.AddRange(result.Tools);
                if (result.Materials.Count > 0)
                {
                    // Numbers continue from the next free material number and go up by one per
                    // row, in the order the explosion produced them. For example, with next at 120
                    // and three materials, they get 120, 121 and 122.
                    int next = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);
                    foreach (var material in result.Materials)
                        material.Number = next++;
                    beasContext.WorkOrderMaterials.AddRange(result.Materials);
                }
                if (result.Operations.Count > 0)
                {
                    int next = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);
                    foreach (var operation in result.Operations)
                        operation.Number = next++;
                    beasContext.WorkOrderRoutings.AddRange(result.Operations);
                }
                if (result.LocksWorkOrder)
                    header.Locked = true;
                await beasContext.SaveChangesAsync(ct);

                // The booked quantities are summed again only after the new rows are saved, so the
                // totals come from the rebuilt structure.
                await UpdateAllocatedAndBookedQuantityOnPositionsAsync(docEntry, lineNumber, ct);
                await changeLog.WriteInfoAsync(WorkOrderPositionChangeLog.StructureRefreshed(docEntry, lineNumber,
                    currentUser, ChangeLogOrigin), ct);

                // The commit comes before the protocol notices and the capacity planning, so those
                // steps run outside the transaction.
                if (transaction != null)
                    await transaction.CommitAsync(ct);

                if (result.LocksWorkOrder)
                    await WriteProtocolNoticesAsync(docEntry, result.Notices, currentUser);

                long saved = timing.ElapsedMilliseconds;

                // Walk up to the top position of the structure, at most 50 levels.
                WorkOrderPositionDB? produced = position;
                // The walk also stops at stage 0, at a position with no parent line, or when a
                // parent line is missing. The limit of 50 keeps a cyclic parent chain from looping
                // forever.
                for (int passes = 0; passes < 50 && produced.Stage > 0 && produced.ParentLineNumber is int parentLine; passes++)
                {
                    // CancellationToken.None is used because the data is already committed, and
                    // cancelling here would skip the capacity planning.
                    WorkOrderPositionDB? parent = await beasContext.WorkOrdersPositions.FirstOrDefaultAsync(p =>
                        p.DocEntry == docEntry && p.LineNumber == parentLine, CancellationToken.None);
                    if (parent is null)
                        break;
                    produced = parent;
                }

                // Capacity is planned again only when the header's TimeCalculate flag is 1, and
                // always from the top position the walk reached.
                if (header.TimeCalculate == 1)
                    await ApplyCapacityAfterSaveAsync(new PositionCapacityPlanner(beasContext, logger), produced, replan: true);

                logger.LogInformation(
                    "Structure of work order position {DocEntry}/{LineNumber} rebuilt: {Positions} sub-assembly positions, {Materials} BOM lines, {Operations} operations (explosion {ExplodeMs} ms of which prices and units {LookupMs} ms in {LookupCalls} lookups, {LookupHits} more from memory; delete {DeleteMs} ms, save {SaveMs} ms, capacity {CapacityMs} ms).",
                    docEntry, lineNumber, result.SubPositions.Count, result.Materials.Count, result.Operations.Count,
                    exploded, (explosionLookups as CachedExplosionLookups)?.ElapsedMilliseconds ?? 0,
                    (explosionLookups as CachedExplosionLookups)?.Calls ?? 0, (explosionLookups as CachedExplosionLookups)?.Hits ?? 0,
                    deleted - exploded, saved - deleted, timing.ElapsedMilliseconds - saved);

                return null;
            }
            finally
            {
                if (transaction != null)
                    await transaction.DisposeAsync();
            }
        }
    }
}
