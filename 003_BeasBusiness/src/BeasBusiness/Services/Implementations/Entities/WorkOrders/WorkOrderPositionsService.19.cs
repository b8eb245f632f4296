/*
 * Rebuilds one work order position's structure from its item data and merges it with what is
 * already stored. It loads the position, its header and the existing rows of the position and its
 * subassemblies, then wraps those rows in a StructureRefresh set up from the merge scope.
 * PositionExploder generates the sub-positions, which are added to the context through a callback.
 * The generated materials and operations are then reconciled with the loaded rows. The caller gets
 * a MergePreparation holding either the explosion result or an error message, together with the
 * merge state.
 */
using System.Linq;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;


namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;


public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    private async Task<MergePreparation> ExplodePositionAsync(
        int docEntry,
        int lineNumber,
        int currentUser,
        TreeMergeScope scope,
        CancellationToken ct = default)
    {
        var position = await beasContext.WorkOrdersPositions.FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct)
                       ?? throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);

        var header = await beasContext.WorkOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
                      ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);

        // The position's own line number and those of its subassemblies; the four queries below
        // filter on this list so the merge sees existing rows from the whole subtree.
        List<int> affected = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);

        var positions = await beasContext.WorkOrdersPositions.Where(p => p.DocEntry == docEntry && affected.Contains(p.LineNumber)).ToListAsync(ct);
        var materials = await beasContext.WorkOrderMaterials.Where(m => m.DocEntry == docEntry && affected.Contains(m.LineNumber)).ToListAsync(ct);
        var operations = await beasContext.WorkOrderRoutings.Where(o => o.DocEntry == docEntry && affected.Contains(o.LineNumber)).ToListAsync(ct);
        var tools = await beasContext.WorkOrderRoutingTools.Where(t => t.DocEntry == docEntry && affected.Contains(t.LineNumber)).ToListAsync(ct);

        var merge = new StructureRefresh(scope.EffectiveBehaviour, lineNumber, positions, materials, operations, tools)
        {
            RefreshBom = scope.RefreshesBom,
            RefreshRouting = scope.RefreshesRouting,
            DeleteBom = scope.DeletesRemovedBom,
            DeleteRouting = scope.DeletesRemovedRouting
        };

        // One timestamp, captured once, is passed to the exploder and stamped on every new row's
        // CreationDate.
        var now = DateTime.Now;

        // The highest line number across the whole order, not only the affected subtree, is handed
        // to the exploder. The position loaded above guarantees at least one row, so MaxAsync has
        // a value to return.
        var maxNum = await beasContext.WorkOrdersPositions.AsNoTracking().Where(p => p.DocEntry == docEntry).MaxAsync(p => p.LineNumber, ct);

        var exploder = new PositionExploder(beasContext, ExplosionLookups());

        try
        {
            var result = await exploder.ExplodeAsync(
                header,
                position,
                currentUser,
                now,
                async (sub, token) =>
                {
                    // Maps each sub-position produced by the exploder onto a database row and
                    // leaves ItemWorkOrderStatus unset. The row is then registered with the
                    // context and returned to the exploder.
                    var row = new WorkOrderPositionDB
                    {
                        DocEntry = sub.DocEntry,
                        LineNumber = sub.LineNumber,
                            ItemCode = sub.ItemCode,
                            ItemName = sub.ItemName,
                            ParentLineNumber = sub.ParentLineNumber,
                            BomCode = sub.BomCode,
                            Level = sub.Level,
                            PlannedQty = sub.PlannedQty,
                            UoM = sub.UoM,
                            WhsCode = sub.WhsCode,
                            BaseEntry = sub.BaseEntry,
                            BaseLine = sub.BaseLine,
                            BaseType = sub.BaseType,
                            ItemWorkOrderStatus = null,
                            IsPhantom = sub.IsPhantom,
                            IsFromSubproject = sub.IsFromSubproject,
                            WipAcctCode = sub.WipAcctCode,
                            VisOrder = sub.VisOrder,
                            CreationDate = now
                        };

                        beasContext.WorkOrdersPositions.Add(row);

                        // The callback does no asynchronous work and awaits a completed task only
                        // to fit the async delegate signature.
                        await Task.CompletedTask;

                        return row;
                }, maxNum, ct, materialsAlreadyTracked: true, structure: merge);

            await merge.ReconcileAsync(
                result.Materials,
                result.Operations,
                async (mat, _) =>
                {
                    // Subcontracting service materials carry their own routing. When the first
                    // route step has no parent line key, it takes the material's position line.
                    if (mat.SpecialMaterial == MaterialType.SubcontractingService && mat.Route is { Count: > 0 })
                    {
                        mat.Route[0].ParentLineKey ??= mat.PosLineNumber;

                        // The route step is added only if the context is not already tracking it,
                        // so an existing step is not registered twice.
                        if (beasContext.Entry(mat.Route[0]).State == EntityState.Detached)
                        {
                            beasContext.WorkOrderRoutings.Add(mat.Route[0]);
                        }
                    }

                    await Task.CompletedTask;

                    return true;
                },
                async op =>
                {
                    await Task.CompletedTask;

                    return true;
                },
                result.Tools);

            // The WIP posting check runs only when the merge marks positions to close.
            if (merge.PositionsToClose.Count > 0)
            {
                await WorkOrderCloseWipPosting.EnsureNotRequiredAsync(beasContext, docEntry, ct);
            }

            return Prepare(null, result);
        }
        catch (ExplosionUnsupportedException ex)
        {
            // Clearing the tracker discards the rows added by the callbacks above, so a later save
            // cannot persist a partial explosion. The error message is returned with no result.
            beasContext.ChangeTracker.Clear();
            return Prepare(ex.Message, null);
        }
        catch (BusinessRuleException ex)
        {
            // The same discard applies to business rule failures, and the message is passed to the
            // caller instead of being rethrown.
            beasContext.ChangeTracker.Clear();
            return Prepare(ex.Message, null);
        }

        // This local function captures the merge, so every return path carries the same
        // StructureRefresh alongside the error or the result.
        MergePreparation Prepare(string? error, ExplosionResult? explosion) => new(error, explosion, merge);
    }
}
