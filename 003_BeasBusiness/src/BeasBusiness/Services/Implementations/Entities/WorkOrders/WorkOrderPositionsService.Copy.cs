/*
 * Duplicates a work-order position and its subassembly lines inside the same work order by loading
 * their rows untracked, renumbering them and inserting them as new rows. CopyAsync checks the
 * source exists, gathers the set of line numbers, and loads positions, materials, routings,
 * routing tools and parameters for that set. On relational providers it then opens a serializable
 * transaction before picking free line numbers. One old-to-new line mapping is shared by every
 * child table, so references between the copied rows stay consistent. The header is synced after
 * the first save, and a second save runs before commit.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        public async Task<WorkOrderPositionDto> CopyAsync(
            int docEntry, int lineNumber, string currentUser, CancellationToken ct = default)
        {
            // Runs before any data is read, so a missing source stops the copy before a
            // transaction is opened.
            await EnsureExistsAsync(docEntry, lineNumber);

            // The order of this collection decides the new line numbers, because the mapping loop
            // hands out free numbers in this order.
            var sourceLines = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);

            // Pozícia plus všetky jej podzostavy
            var positions = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber))
                .ToListAsync(ct);

            // These rows are read untracked, so the later Add calls insert them as new rows with
            // the rewritten line numbers instead of changing the originals.
            var materials = await beasContext.WorkOrderMaterials
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber))
                .ToListAsync(ct);

            var operations = await beasContext.WorkOrderRoutings
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber))
                .ToListAsync(ct);

            var operationTools = await beasContext.WorkOrderRoutingTools
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber))
                .ToListAsync(ct);

            var parameters = await beasContext.WorkOrderPositionParameters
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber))
                .ToListAsync(ct);

            // Flat copy → wrap in a transaction for atomicity (InMemory skips it).
            await using var tx = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable, ct)
                : null;

            // Read after the transaction begins, so on relational providers the serializable
            // isolation covers this read of the line numbers already used in the work order.
            var taken = (await beasContext.WorkOrdersPositions
                    .Where(x => x.DocEntry == docEntry)
                    .Select(x => x.LineNumber)
                    .ToListAsync(ct))
                .ToHashSet();
            var nextLine = lineNumber + 1;

            // Walks upward from the line after the source and never reuses a number, because
            // nextLine only grows; e.g. source 10, taken {10,11,12,20}, sourceLines [10,15] gives
            // 10→13 and 15→14.
            int NextFreeLine()
            {
                while (taken.Contains(nextLine)) nextLine++;
                return nextLine++;
            }

            // Give every copied line a free line number; keep mapping for children
            var mapping = new Dictionary<int, int>();
            foreach (var old in sourceLines) mapping[old] = NextFreeLine();

            // One timestamp for the whole copy, so all inserted rows share the same created and
            // modified time.
            var now = DateTime.Now;
            var today = DateTime.Today;

            // Loaded tracked and reused after the first save for the header sync.
            var oldHead = await beasContext.WorkOrders
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct);

            foreach (var p in positions)
            {
                var newLine = mapping[p.LineNumber];
                // The copied root keeps its original parent, while subassemblies are reattached to
                // their copied parents; a parent outside the mapping stays as it is.
                if (p.LineNumber != lineNumber &&
                    p.ParentLineNumber is { } parent &&
                    mapping.TryGetValue(parent, out var newParent))
                    p.ParentLineNumber = newParent;
                p.LineNumber = newLine;
                p.Closed = false;
                p.ClosedDate = null;
                p.ClosedUser = null;
                p.QuantityMade = 0; // copy is not produced
                p.ManualFinishedQty = 0;
                p.Complete = 0;
                p.PrecalculationId = 0;
                p.PrintFlag = "N";
                p.PrintDate = null;
                // A date that was set becomes today and a missing date stays null.
                p.StartDate     = p.StartDate     is null ? null : today;
                p.EndDate       = p.EndDate       is null ? null : today;
                p.StartStructureDate = p.StartStructureDate is null ? null : today;
                p.StartDatePlanned  = p.StartDatePlanned  is null ? null : today;
                // Takes the header's delivery date when there is a header, and otherwise keeps the
                // line's own date.
                p.DeliveryDate = oldHead?.DeliveryDate ?? p.DeliveryDate;
                // Built from the new line number, so the barcode matches the copied line rather
                // than the source.
                p.Barcode = WorkOrderBarcode.For(docEntry, newLine);
                p.CreatedTimestamp = now;
                p.CreatedUser = currentUser;
                p.ModifiedTimestamp = now;
                p.ModifiedUser = currentUser;
                beasContext.WorkOrdersPositions.Add(p);
            }

            // Start at the DB max + 1 so copied lines can never hit a unique-key collision.
            var matLine = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);
            // Material numbers run on from the starting value, one per copied row, in load order.
            foreach (var m in materials)
            {
                m.LineNumber = mapping[m.LineNumber];
                m.Closed = false;
                m.Number = matLine++;
                m.Provided = "N";
                m.BookedQuantity = 0;
                m.CreatedTimestamp = now;
                m.CreatedUser = currentUser;
                m.ModifiedTimestamp = now;
                m.ModifiedUser = currentUser;
                beasContext.WorkOrderMaterials.Add(m);
            }

            // Same numbering scheme as materials, using the routing sequence.
            var opLine = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);
            foreach (var o in operations)
            {
                o.LineNumber = mapping[o.LineNumber];
                o.Closed = false;
                o.Number = opLine++;
                o.ReceiptCount = 0;
                o.CreatedTimestamp = now;
                o.CreatedUser = currentUser;
                o.ModifiedTimestamp = now;
                o.ModifiedUser = currentUser;
                beasContext.WorkOrderRoutings.Add(o);
            }

            // Only the line number is remapped; all other tool fields keep their copied values.
            foreach (var t in operationTools)
            {
                t.LineNumber = mapping[t.LineNumber];
                // tool has no CreatedUser in the original SAP route
                beasContext.WorkOrderRoutingTools.Add(t);
            }

            foreach (var pp in parameters)
            {
                pp.LineNumber = mapping[pp.LineNumber];
                pp.CreatedTimestamp = now;
                pp.CreatedUser = currentUser;
                pp.ModifiedTimestamp = now;
                pp.ModifiedUser = currentUser;
                beasContext.WorkOrderPositionParameters.Add(pp);
            }

            // Writes every insert in one call, inside the transaction when there is one.
            await beasContext.SaveChangesAsync(ct);

            // Re-assert copied header fields last — position generation code-autoused
            // CustomerIDno (=0), volume meas. unit, planned dates etc. from the Item Structure.
            if (oldHead is not null)
            {
                // Runs after the positions are saved, so the header values are written last and
                // need their own save.
                await SyncHeaderItemCodeAsync(docEntry, oldHead, ct);
                await beasContext.SaveChangesAsync(ct);
            }

            // Nothing is committed on InMemory, where the SaveChangesAsync calls have already
            // stored the data.
            if (tx is not null) await tx.CommitAsync(ct);
            // Reads back the copy of the requested line through its mapped number.
            return await ReadPositionAsync(docEntry, mapping[lineNumber]);
        }
    }
}
