/*
 * Copies a work order with its positions, materials, routings, routing tools and position
 * parameters into a new work order, and checks whether a work order may be closed. CopyAsync reads
 * every source row untracked, gets a new number from AllocateWorkOrderNumberAsync, renumbers
 * positions in the parent-before-child order from OrderPositionsForCopy, and re-adds the same
 * objects under the new key. All inserts and the counter update are written by one
 * SaveChangesAsync inside a serializable transaction where the provider is relational. Only after
 * the commit is the creation published and, if the header asks for it, scheduled.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.WorkOrders;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrdersService
{
    /// <summary>Kopiert einen Arbeitsauftrag samt Kinder in einen neuen Auftrag.</summary>
    public async Task<int> CopyAsync(int sourceDocEntry, string currentUser, CancellationToken ct = default)
    {
        // The header is read with AsNoTracking, so the context is not tracking it and the later
        // Add inserts it as a new row instead of updating the source.
        var source = await beasContext.WorkOrders.AsNoTracking().FirstOrDefaultAsync(x => x.DocEntry == sourceDocEntry, ct)
            ?? throw new EntityNotFoundException("WORK_ORDER", sourceDocEntry);

        var stepConfig = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.VariableId.Trim() == "auftr_pos_schritt" && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);
        // A missing, non-numeric, zero or negative setting falls back to a step of 10; a setting
        // of " 5 " gives 5.
        var step = int.TryParse(stepConfig?.Trim(), out var configuredStep) && configuredStep > 0 ? configuredStep : 10;

        // Sorting by LineNumber fixes the order of siblings and of the orphan pass in
        // OrderPositionsForCopy, and so the new numbering.
        var positions = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == sourceDocEntry)
            .OrderBy(x => x.LineNumber)
            .ToListAsync(ct);
        // Child rows are read before the transaction starts; only rows whose LineNumber matches a
        // copied position are carried over later.
        var materials = await beasContext.WorkOrderMaterials.AsNoTracking().Where(x => x.DocEntry == sourceDocEntry).ToListAsync(ct);
        var routings = await beasContext.WorkOrderRoutings.AsNoTracking().Where(x => x.DocEntry == sourceDocEntry).ToListAsync(ct);
        var tools = await beasContext.WorkOrderRoutingTools.AsNoTracking().Where(x => x.DocEntry == sourceDocEntry).ToListAsync(ct);
        var parameters = await beasContext.WorkOrderPositionParameters.AsNoTracking().Where(x => x.DocEntry == sourceDocEntry).ToListAsync(ct);

        // Non-relational providers such as the in-memory one get no transaction, so every later
        // step guards on tx being null.
        await using var tx = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable, ct)
            : null;
        try
        {
            // Runs inside the transaction, so the MAX read and the counter change it makes are
            // part of the same unit of work.
            var (newDocEntry, salesOrder) = await AllocateWorkOrderNumberAsync(ct);
            var now = DateTime.Now;
            var today = DateTime.Today;

            // The source object is reused rather than cloned; every field not reset below keeps
            // the source's value.
            var header = source;
            header.DocEntry = newDocEntry;
            header.SalesOrder = salesOrder;
            header.Closed = false;
            header.ClosedDate = null;
            header.OrderDate = today;
            header.StartDate = today;
            header.EndDate = today;
            header.PrintFlag = "N";
            header.ApsStatus = 0;
            header.ReceiptCount = 0;
            header.Worktime = 0m;
            header.CreateDate = now;
            header.CreatedUser = currentUser;
            header.ModifiedTimestamp = now;
            header.ModifiedUser = currentUser;
            beasContext.WorkOrders.Add(header);

            var orderedPositions = OrderPositionsForCopy(positions);
            var lineMap = new Dictionary<int, int>();
            var nextLine = 0;
            foreach (var source2 in orderedPositions)
            {
                nextLine += step;
                lineMap[source2.LineNumber] = nextLine;
            }

            foreach (var source2 in orderedPositions)
            {
                // Every position is in lineMap because the map was built from the same list.
                var newLine = lineMap[source2.LineNumber];

                var position = source2;
                position.DocEntry = newDocEntry;
                position.LineNumber = newLine;
                // A parent that is not among the copied positions keeps its old number; a null or
                // non-positive parent is left unchanged.
                if (position.ParentLineNumber is > 0 && lineMap.TryGetValue(position.ParentLineNumber.Value, out var mappedParent))
                {
                    position.ParentLineNumber = mappedParent;
                }

                position.Closed = false;
                position.ClosedDate = null;
                position.ClosedUser = null;
                position.QuantityMade = 0m;
                position.ManualFinishedQty = 0m;
                position.Complete = 0m;
                position.PrecalculationId = 0;
                position.PrintFlag = "N";
                position.PrintDate = null;
                position.DeliveryDate = today;
                // Dates that were null stay null; any date that was set is moved to today.
                position.StartDate = position.StartDate is null ? null : today;
                position.EndDate = position.EndDate is null ? null : today;
                position.StartStructureDate = position.StartStructureDate is null ? null : today;
                position.StartDatePlanned = position.StartDatePlanned is null ? null : today;
                // The barcode uses the new key and the new line, so it must be set after both are
                // assigned.
                position.Barcode = WorkOrderBarcode.For(newDocEntry, newLine);
                position.CreatedTimestamp = now;
                position.CreatedUser = currentUser;
                position.ModifiedTimestamp = now;
                position.ModifiedUser = currentUser;
                beasContext.WorkOrdersPositions.Add(position);
            }

            // Copied materials get consecutive numbers starting at the returned value, in the
            // order the rows were read.
            var materialBarcode = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);
            foreach (var source2 in materials)
            {
                // Rows pointing at a line with no position are dropped from the copy.
                if (!lineMap.TryGetValue(source2.LineNumber, out var newLine))
                {
                    continue;
                }

                var material = source2;
                material.DocEntry = newDocEntry;
                material.LineNumber = newLine;
                material.Closed = false;
                material.Number = materialBarcode++;
                material.Provided = "N";
                material.BookedQuantity = 0m;
                material.CreatedTimestamp = now;
                material.CreatedUser = currentUser;
                material.ModifiedTimestamp = now;
                material.ModifiedUser = currentUser;
                beasContext.WorkOrderMaterials.Add(material);
            }

            // Routings are numbered the same way as materials, from their own start value.
            var routingBarcode = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);
            foreach (var source2 in routings)
            {
                if (!lineMap.TryGetValue(source2.LineNumber, out var newLine))
                {
                    continue;
                }

                var routing = source2;
                routing.DocEntry = newDocEntry;
                routing.LineNumber = newLine;
                routing.Closed = false;
                routing.Number = routingBarcode++;
                routing.ReceiptCount = 0;
                routing.CreatedTimestamp = now;
                routing.CreatedUser = currentUser;
                routing.ModifiedTimestamp = now;
                routing.ModifiedUser = currentUser;
                beasContext.WorkOrderRoutings.Add(routing);
            }

            // Tools only get the new key and line; their audit fields and other values stay as in
            // the source.
            foreach (var source2 in tools)
            {
                if (!lineMap.TryGetValue(source2.LineNumber, out var newLine))
                {
                    continue;
                }

                var tool = source2;
                tool.DocEntry = newDocEntry;
                tool.LineNumber = newLine;
                beasContext.WorkOrderRoutingTools.Add(tool);
            }

            foreach (var source2 in parameters)
            {
                if (!lineMap.TryGetValue(source2.LineNumber, out var newLine))
                {
                    continue;
                }

                var parameter = source2;
                parameter.DocEntry = newDocEntry;
                parameter.LineNumber = newLine;
                parameter.CreatedTimestamp = now;
                parameter.CreatedUser = currentUser;
                parameter.ModifiedTimestamp = now;
                parameter.ModifiedUser = currentUser;
                beasContext.WorkOrderPositionParameters.Add(parameter);
            }

            // One save writes the header, all children and the counter change made during number
            // allocation.
            await beasContext.SaveChangesAsync(ct);
            if (tx is not null)
            {
                await tx.CommitAsync(ct);
            }

            // Publishing and scheduling happen after the commit, so an exception in either one
            // leaves the copy in place.
            await PublishCreatedAsync(newDocEntry);

            // TimeCalculate was copied from the source header.
            if (header.TimeCalculate == 1)
            {
                var dispatchResult = await DispatchAsync(newDocEntry, currentUser, ct);
                if (!dispatchResult.Scheduled)
                {
                    logger.LogInformation(
                        "Work order {DocEntry} copied from {SourceDocEntry} but not scheduled ({ReasonKey})",
                        newDocEntry,
                        sourceDocEntry,
                        dispatchResult.ReasonKey);
                }
            }

            return newDocEntry;
        }
        finally
        {
            // Disposing a transaction that was not committed rolls it back, which undoes the copy
            // when an exception is thrown before the commit.
            if (tx is not null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    /// <summary>Sortiert Positionen parent-vor-Kind; Zyklenschutz über Besuchsliste.</summary>
    private static List<WorkOrderPositionDB> OrderPositionsForCopy(List<WorkOrderPositionDB> positions)
    {
        // Positions are grouped under their parent line. A missing parent and a position naming
        // itself as parent both count as roots under key 0.
        var childrenOf = new Dictionary<int, List<WorkOrderPositionDB>>();
        foreach (var position in positions)
        {
            var parent = position.ParentLineNumber ?? 0;
            if (parent == position.LineNumber)
            {
                parent = 0;
            }

            if (!childrenOf.TryGetValue(parent, out var siblings))
            {
                childrenOf[parent] = siblings = new List<WorkOrderPositionDB>();
            }

            siblings.Add(position);
        }

        var ordered = new List<WorkOrderPositionDB>();
        var visited = new HashSet<int>();

        // Depth-first walk that adds a position before its children. The visited set stops both
        // duplicates and endless loops in cyclic parent chains.
        void Walk(WorkOrderPositionDB position)
        {
            if (!visited.Add(position.LineNumber))
            {
                return;
            }

            ordered.Add(position);
            if (childrenOf.TryGetValue(position.LineNumber, out var kids))
            {
                foreach (var kid in kids)
                {
                    Walk(kid);
                }
            }
        }

        // Roots are walked first, each with its subtree, in the order given.
        foreach (var root in childrenOf.TryGetValue(0, out var roots) ? roots : new List<WorkOrderPositionDB>())
        {
            Walk(root);
        }

        // This second pass picks up positions that no root reaches, such as orphans and cycles.
        // With 10 as a root and 20 and 30 as each other's parents, the first pass yields 10, then
        // 20 is added with 30 as its child, giving 10, 20, 30.
        foreach (var position in positions)
        {
            Walk(position);
        }

        return ordered;
    }

    /// <summary>Ermittelt die nächste Belegnummer (MAX+1, mindestens der konfigurierte Startwert) und zählt den 'auftr_stand'-Zähler hoch.</summary>
    private async Task<(int DocEntry, string SalesOrder)> AllocateWorkOrderNumberAsync(CancellationToken ct)
    {
        var setupConfig = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.VariableId.Trim() == WorkOrderNumberSetupKey && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);
        // A missing or unparseable setting gives a floor of 0; a negative value is kept as it is.
        var woNumberFloor = int.TryParse(setupConfig?.Trim(), out var configuredNumber) ? configuredNumber : 0;

        // Only numbers at or above the floor count, and with none the maximum is 0.
        var maxDocEntry = (await beasContext.WorkOrders.AsNoTracking()
            .Where(w => w.DocEntry >= woNumberFloor)
            .MaxAsync(w => (int?)w.DocEntry, ct)) ?? 0;

        // With a floor of 5000 and no numbers at or above it, the result is Math.Max(1, 5000) =
        // 5000. If 5012 exists, it is 5013. With floor 0 and no orders, it is 1.
        var docEntry = Math.Max(maxDocEntry + 1, woNumberFloor);

        // Der 'auftr_stand'-Zählerwert wird hochgezählt und als SalesOrder verwendet;
        // die Belegnummer selbst ergibt sich aus MAX+1.
        var standSetting = await beasContext.BeasSysSetup
            .FirstOrDefaultAsync(s => s.VariableId.Trim() == "auftr_stand" && s.User.Trim() == "", ct);
        // Without the counter row, the sales order is the document number as text and no setting
        // changes.
        if (standSetting is null)
        {
            return (docEntry, docEntry.ToString());
        }

        // The setting row is tracked, so the new value is written only when the caller saves. An
        // unparseable value restarts the counter: "abc" gives "1".
        var currentStand = long.TryParse(standSetting.Value?.Trim(), out var parsedStand) ? parsedStand : 0L;
        var nextStand = currentStand + 1;
        standSetting.Value = nextStand.ToString();

        return (docEntry, nextStand.ToString());
    }

    /// <summary>Prüft, ob ein Arbeitsauftrag geschlossen werden darf (offene Positionen, Transportanfragen).</summary>
    public async Task<WorkOrderCloseCheckDto> CanCloseAsync(int docEntry, CancellationToken ct = default)
    {
        // Projecting to bool? separates a missing order (null) from an open one (false).
        var closedFlag = await beasContext.WorkOrders.AsNoTracking()
            .Where(x => x.DocEntry == docEntry)
            .Select(x => (bool?)x.Closed)
            .FirstOrDefaultAsync(ct);

        if (closedFlag is null)
        {
            throw new EntityNotFoundException("WORK_ORDER", docEntry);
        }

        // Open line numbers are filled before any early return, so they are reported even for an
        // order that is already closed.
        var closed = closedFlag.Value;
        var result = new WorkOrderCloseCheckDto
        {
            OpenLineNumbers = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(x => x.DocEntry == docEntry && !x.Closed)
                .OrderBy(x => x.LineNumber)
                .Select(x => x.LineNumber)
                .ToListAsync(ct),
        };

        if (closed)
        {
            result.CanClose = false;
            result.Blocker = WorkOrderCloseBlocker.AlreadyClosed;
            result.ReasonKey = "WORK_ORDERS.CLOSE_BLOCKED_ALREADY_CLOSED";
            return result;
        }

        var hasTransportRequests = await beasContext.TransferRequestLines
            .AsNoTracking()
            .AnyAsync(x => x.WoId == docEntry, ct);

        // Transfer requests do not block closing; they only make the caller ask for confirmation.
        if (hasTransportRequests)
        {
            result.CanClose = true;
            result.RequiresConfirmation = true;
            result.Blocker = WorkOrderCloseBlocker.HasTransferRequests;
            result.ReasonKey = "WORK_ORDERS.CLOSE_CONFIRM_TRANSFER_REQUESTS";
            return result;
        }

        // No ReasonKey is set when nothing blocks the close.
        result.CanClose = true;
        result.Blocker = WorkOrderCloseBlocker.None;
        return result;
    }
}
