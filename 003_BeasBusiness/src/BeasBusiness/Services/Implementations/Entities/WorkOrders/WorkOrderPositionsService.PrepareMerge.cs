using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.WorkOrders.Explosion;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

// Written from its callers (MergeStructureAsync, WhyNotNativeAsync): the commit holds no
// PrepareMergeAsync, only an older ExplodePositionAsync (WorkOrderPositionsService.19.cs) built on
// an explosion API the engine no longer has.
public partial class WorkOrderPositionsService
{
    /// <summary>
    /// Loads the structure of a position (tracked), explodes the position again in merge mode and
    /// reconciles the stored rows against the new ones; nothing is saved. NotNative carries the
    /// reason when the explosion cannot be done here; a missing work order or position throws.
    /// </summary>
    private async Task<MergePreparation> PrepareMergeAsync(
        int docEntry, int lineNumber, WorkOrderPositionRefreshCheckDto scope, string currentUser, CancellationToken ct)
    {
        var position = await beasContext.WorkOrdersPositions
            .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct)
            ?? throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);
        var header = await beasContext.WorkOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
            ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);

        var affected = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);
        var positions = await beasContext.WorkOrdersPositions
            .Where(p => p.DocEntry == docEntry && affected.Contains(p.LineNumber)).ToListAsync(ct);
        var materials = await beasContext.WorkOrderMaterials
            .Where(m => m.DocEntry == docEntry && affected.Contains(m.LineNumber)).ToListAsync(ct);
        var operations = await beasContext.WorkOrderRoutings
            .Where(o => o.DocEntry == docEntry && affected.Contains(o.LineNumber)).ToListAsync(ct);
        var tools = await beasContext.WorkOrderRoutingTools
            .Where(t => t.DocEntry == docEntry && affected.Contains(t.LineNumber)).ToListAsync(ct);

        var merge = new StructureRefresh(scope.EffectiveBehaviour, lineNumber, positions, materials, operations, tools)
        {
            RefreshBom = scope.RefreshesBom,
            RefreshRouting = scope.RefreshesRouting,
            DeleteBom = scope.DeletesRemovedBom,
            DeleteRouting = scope.DeletesRemovedRouting
        };
        var now = DateTime.Now;
        var lastLine = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.DocEntry == docEntry).MaxAsync(p => p.LineNumber, ct);

        try
        {
            var structure = await new PositionExploder(beasContext, ExplosionLookups()).ExplodeAsync(
                header, position, currentUser, now,
                (seed, token) => BuildSubAssemblyPositionAsync(header, seed, token),
                lastLine, ct, refresh: true, merge: merge);

            await merge.ReconcileAsync(
                structure.Materials,
                structure.Operations,
                (line, below) => CanDeleteInternalPositionLineAsync(line, below, ct),
                operation => CanDeleteOperationAsync(operation, ct),
                structure.Tools);

            // Closing positions needs no WIP posting, or the merge is refused.
            if (merge.PositionsToClose.Count > 0)
                await WorkOrderCloseWipPosting.EnsureNotRequiredAsync(beasContext, docEntry, ct);

            return new MergePreparation(null, header, position, affected, positions, materials, operations, tools, merge, structure, now);
        }
        catch (Exception ex) when (ex is ExplosionUnsupportedException or BusinessRuleException)
        {
            // The tracker drops what the explosion added or changed, so no later save writes it.
            beasContext.ChangeTracker.Clear();
            return new MergePreparation(ex.Message, header, position, affected, positions, materials, operations, tools, merge, null!, now);
        }
    }
}
