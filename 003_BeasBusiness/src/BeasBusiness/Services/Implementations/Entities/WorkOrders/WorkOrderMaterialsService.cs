/*
 * Creates, reads, updates, deletes and renumbers the material lines of a work order position,
 * keyed by DocEntry, LineNumber and BomLineId, through one shared EF Core context. Each write
 * except renumbering first checks that the parent position is open and changeable. Create and
 * update then validate the DTO as a domain object and confirm that the item and any linked routing
 * operation exist. New lines get their BomLineId, SortId, barcode number and warehouse-unit total
 * before insert, inside a serializable transaction on relational databases. Create and update
 * return the line re-read through GetByKeyAsync, which adds a sub-assembly flag, while deletion is
 * refused for closed, booked, reserved or document-referenced lines.
 */
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderMaterialsService : IWorkOrderMaterialsRepository
    {
        /// <summary>
        /// Untracked base query for all DTO reads; the returned DTOs are detached from the context,
        /// so editing them never reaches SaveChangesAsync.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.WorkOrder.WorkOrderMaterial.WorkOrderMaterialDto> Get() => beasContext.WorkOrderMaterials.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderMaterial.WorkOrderMaterialMapper.FromDbToDto);
        /// <summary>
        /// Gap between consecutive BomLineIds and between RenumberAsync's PositionText values,
        /// giving keys such as 10, 20, 30.
        /// </summary>
        private const int DefaultBomLineIdStep = 10;

        /// <summary>
        /// Shared by every method; tracked entities loaded by update, delete and renumber are
        /// written by the same context's SaveChangesAsync.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public WorkOrderMaterialsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<WorkOrderMaterialDto?> GetByKeyAsync(int docEntry, int lineNumber, int bomLineId)
        {
            // Returns null when no line matches all three key parts; create and update rely on
            // this lookup to build their result.
            WorkOrderMaterialDto? dto = await Get().FirstOrDefaultAsync(x =>
                x.DocEntry == docEntry && x.LineNumber == lineNumber && x.BomLineId == bomLineId);
            if (dto == null)
            {
                return null;
            }

            // A line has a sub-assembly when some position of the same work order names it as
            // parent, with its LineNumber as ParentLineNumber and its BomLineId as
            // ParentOperationId.
            dto.HasSubassembly = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .AnyAsync(p => p.DocEntry == docEntry
                    && p.ParentLineNumber == lineNumber
                    && p.ParentOperationId == bomLineId);

            return dto;
        }

        public async Task<WorkOrderMaterialDto> CreateAsync(WorkOrderMaterialDto dto, string currentUser)
        {
            // Checks run before any write: open position, domain rules, item existence, linked
            // operation; any failure throws and nothing is inserted.
            await EnsurePositionOpenAsync(dto.DocEntry, dto.LineNumber);

            // Domain validate before any DB write.
            WorkOrderMaterialMapper.FromDtoToDomain(dto).Validate();

            await EnsureItemExistsAsync(dto.ItemCode);
            await EnsureLinkedOperationExistsAsync(dto.DocEntry, dto.LineNumber, dto.OperationId);

            // Serializable transaction while the new id is computed and inserted, so two
            // concurrent inserts cannot pick the same BomLineId.
            await using var transaction = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable)
                : null;

            // Computed inside the transaction; existing BomLineIds 10 and 20 give 30, and a
            // position without lines gets 10.
            int newBomLineId = await NextBomLineIdAsync(dto.DocEntry, dto.LineNumber);
            DateTime now = DateTime.Now;
            // The mapped entity's BomLineId is overwritten, so a key sent in the DTO is ignored on
            // create.
            WorkOrderMaterialDB db = WorkOrderMaterialMapper.FromDtoToDb(dto);
            db.BomLineId = newBomLineId;
            db.SortId = await NextSortIdAsync(dto.DocEntry, dto.LineNumber);
            db.Number = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);
            db.CreatedTimestamp = now;
            db.CreatedUser = currentUser;
            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;
            // Runs last because the total is derived from the line's own filled-in values together
            // with its position's required quantity.
            db.TotalQuantityWarehouseUnit = await TotalQuantityAsync(db);

            beasContext.WorkOrderMaterials.Add(db);
            await beasContext.SaveChangesAsync();

            // Non-relational providers get no transaction, so the insert is committed by
            // SaveChangesAsync alone.
            if (transaction != null)
            {
                await transaction.CommitAsync();
            }

            // Re-read so the caller receives the stored line with its generated key and
            // HasSubassembly flag.
            return await GetByKeyAsync(dto.DocEntry, dto.LineNumber, newBomLineId);
        }

        public async Task<WorkOrderMaterialDto> UpdateAsync(int docEntry, int lineNumber, int bomLineId, WorkOrderMaterialDto dto, string currentUser)
        {
            // Zero is treated as a missing key and reported as a required-field error before any
            // database access.
            if (bomLineId == 0)
            {
                throw FieldValidationException.Required(nameof(WorkOrderMaterialDB.BomLineId));
            }

            await EnsurePositionOpenAsync(docEntry, lineNumber);

            // Domain validate before the DB lookup.
            WorkOrderMaterialMapper.FromDtoToDomain(dto).Validate();

            await EnsureItemExistsAsync(dto.ItemCode);
            await EnsureLinkedOperationExistsAsync(docEntry, lineNumber, dto.OperationId);

            // Tracked load, so the values applied below are detected as changes and saved.
            WorkOrderMaterialDB? db = await beasContext.WorkOrderMaterials
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.BomLineId == bomLineId);

            if (db == null)
            {
                throw new EntityNotFoundException("WORK_ORDER_BOM_LINE", new object[] { docEntry, lineNumber, bomLineId });
            }

            // Captured before ApplyDtoToDb, which may overwrite Closed; a closed line can
            // therefore still be reopened, because Closed is an allowed change.
            bool wasClosed = db.Closed;

            WorkOrderMaterialMapper.ApplyDtoToDb(dto, db);

            // A closed line may only change its closed flag.
            if (wasClosed)
            {
                // Inspects the change tracker's view of the entity after the DTO was applied, so
                // it must run before SaveChangesAsync.
                EnsureOnlyClosedChanged(db, docEntry, lineNumber, bomLineId);
            }

            db.ModifiedTimestamp = DateTime.Now;
            db.ModifiedUser = currentUser;
            // Recomputed on every update; on a closed line this is allowed because
            // TotalQuantityWarehouseUnit is exempt from the closed-line check.
            db.TotalQuantityWarehouseUnit = await TotalQuantityAsync(db);

            await beasContext.SaveChangesAsync();

            return await GetByKeyAsync(docEntry, lineNumber, bomLineId);
        }

        public async Task DeleteAsync(int docEntry, int lineNumber, int bomLineId, string currentUser)
        {
            // The line is looked up first, so a missing line reports not-found even when its
            // position is closed.
            WorkOrderMaterialDB? db = await beasContext.WorkOrderMaterials
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.BomLineId == bomLineId);

            if (db == null)
            {
                throw new EntityNotFoundException("WORK_ORDER_BOM_LINE", new object[] { docEntry, lineNumber, bomLineId });
            }

            await EnsurePositionOpenAsync(docEntry, lineNumber);

            if (db.Closed)
            {
                throw new InvalidOperationException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} is closed and cannot be deleted.");
            }

            await EnsureDeletableAsync(docEntry, lineNumber, bomLineId, db.BookedQuantity);

            beasContext.WorkOrderMaterials.Remove(db);
            await beasContext.SaveChangesAsync();
        }

        private async Task EnsureItemExistsAsync(string itemCode)
        {
            // Null becomes an empty string and surrounding blanks are removed before the exact
            // match.
            string code = (itemCode ?? string.Empty).Trim();
            bool exists = await beasContext.Items.AsNoTracking().AnyAsync(x => x.ItemCode == code);
            if (!exists)
            {
                throw new ArgumentException($"Item '{code}' does not exist.");
            }
        }

        private async Task EnsureLinkedOperationExistsAsync(int docEntry, int lineNumber, int? operationId)
        {
            // Null and 0 both mean no linked operation, so nothing is checked.
            if (!operationId.HasValue || operationId.Value == 0)
            {
                return;
            }

            bool exists = await beasContext.WorkOrderRoutings
                .AsNoTracking()
                .AnyAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == operationId);
            if (!exists)
            {
                throw new ArgumentException($"Work order operation {docEntry}/{lineNumber}/{operationId} does not exist.");
            }
        }

        // On a closed line only the closed flag (and the derived SortId and total) may change;
        // text values that differ only in trailing blanks count as unchanged.
        private void EnsureOnlyClosedChanged(WorkOrderMaterialDB db, int docEntry, int lineNumber, int bomLineId)
        {
            // Compares each modified property's original and current value; a string change that
            // only adds or drops trailing blanks is ignored, while any other modified property is
            // rejected unless it is Closed, SortId or TotalQuantityWarehouseUnit.
            var rejected = beasContext.Entry(db)
                .Properties
                .Where(p => p.IsModified && !IsSameText(p.OriginalValue, p.CurrentValue))
                .Select(p => p.Metadata.Name)
                .Where(name => name is not (nameof(WorkOrderMaterialDB.Closed)
                    or nameof(WorkOrderMaterialDB.SortId)
                    or nameof(WorkOrderMaterialDB.TotalQuantityWarehouseUnit)))
                .ToList();

            if (rejected.Count > 0)
            {
                throw new InvalidOperationException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} is closed; only the closed flag can be changed. Rejected: {string.Join(", ", rejected)}.");
            }
        }

        private static bool IsSameText(object? original, object? current)
        {
            // Only strings or nulls can match; null, empty and all-blank text are equal, and "AB
            // " equals "AB", but "  AB" does not.
            return (original is string || original == null)
                && (current is string || current == null)
                && TrimmedText(original) == TrimmedText(current);
        }

        private static string TrimmedText(object? value)
        {
            return (value as string)?.TrimEnd() ?? string.Empty;
        }

        // A closed position's BOM lines (or those of a non-changeable position) cannot be
        // created, changed or deleted.
        private async Task EnsurePositionOpenAsync(int docEntry, int lineNumber)
        {
            // Only the two flags are loaded, untracked.
            var position = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .Select(x => new { x.Closed, x.CanModifyWo })
                .FirstOrDefaultAsync();

            // A missing position does not block the operation; it is treated as open.
            if (position == null)
            {
                return;
            }

            if (position.Closed)
            {
                throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is closed; its BOM lines cannot be created, changed or deleted.");
            }

            // Only the value 0 blocks changes; any other value counts as changeable.
            if (position.CanModifyWo == 0)
            {
                throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is not changeable; its BOM lines cannot be created, changed or deleted.");
            }
        }

        // Renumbers the position's BOM lines in their current order (SortId, then BomLineId):
        // SortId from 1, PositionText in steps of DefaultBomLineIdStep. The key (BomLineId)
        // stays untouched.
        public async Task RenumberAsync(int docEntry, int lineNumber, string currentUser)
        {
            await EnsurePositionOpenAsync(docEntry, lineNumber);

            // Tracked query so the new numbers are saved; BomLineId breaks ties between equal
            // SortIds.
            List<WorkOrderMaterialDB> lines = await beasContext.WorkOrderMaterials
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .OrderBy(x => x.SortId)
                .ThenBy(x => x.BomLineId)
                .ToListAsync();

            DateTime now = DateTime.Now;
            int sortId = 1;
            foreach (WorkOrderMaterialDB line in lines)
            {
                // Lines with SortId/BomLineId 2/30, 5/10 and 5/20 become SortIds 1, 2 and 3 with
                // PositionText "10", "20" and "30".
                line.SortId = sortId;
                line.PositionText = (sortId * DefaultBomLineIdStep).ToString();
                line.ModifiedTimestamp = now;
                line.ModifiedUser = currentUser;
                sortId++;
            }

            await beasContext.SaveChangesAsync();
        }

        // A booked line (BookedQuantity not zero) can never be deleted. On top of that the line
        // must be neither reserved nor referenced by any purchasing or stock document.
        private async Task EnsureDeletableAsync(int docEntry, int lineNumber, int bomLineId, decimal? bookedQuantity)
        {
            // Null counts as zero, so an unbooked line passes.
            if (bookedQuantity.GetValueOrDefault() != 0)
            {
                throw new InvalidOperationException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} is already booked and cannot be deleted.");
            }

            // Reservations point to the line through base type "wo", with BaseLineNum2 holding the
            // BomLineId.
            bool hasReservation = await beasContext.Reservations
                .AsNoTracking()
                .AnyAsync(x => x.BaseType == "wo" && x.BaseDocEntry == docEntry && x.BaseLineNum == lineNumber && x.BaseLineNum2 == bomLineId);
            if (hasReservation)
            {
                throw new EntityInUseException("WORK_ORDER_BOM_LINE", new object[] { docEntry, lineNumber, bomLineId }, new[] { "RESERVATION" });
            }

            // The non-short-circuit | runs all four queries one after another on the same context.
            // Purchase invoice and order lines count only when WoProduceQuantity is null or not
            // negative, while transfer request and stock transfer lines count regardless.
            bool isReferencedByDocument =
                await beasContext.PurchaseInvoiceLines
                    .AsNoTracking()
                    .AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == bomLineId && (x.WoProduceQuantity ?? 0) >= 0)
                | await beasContext.PurchaseOrderLines
                    .AsNoTracking()
                    .AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == bomLineId && (x.WoProduceQuantity ?? 0) >= 0)
                | await beasContext.TransferRequestLines
                    .AsNoTracking()
                    .AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == bomLineId)
                | await beasContext.StockTransferLines
                    .AsNoTracking()
                    .AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == bomLineId);

            if (isReferencedByDocument)
            {
                throw new EntityInUseException("WORK_ORDER_BOM_LINE", new object[] { docEntry, lineNumber, bomLineId }, new[] { "DOCUMENT" });
            }
        }

        // The line's total in warehouse unit (see WorkOrderMaterialQuantity), based on the
        // required quantity (consumption plus waste) of the line's own position.
        private async Task<decimal> TotalQuantityAsync(WorkOrderMaterialDB line)
        {
            // Position's consumption plus waste, each null taken as 0; 8 consumption and 2 waste
            // give 10.
            decimal? siblingTotalRequired = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(x => x.DocEntry == line.DocEntry && x.LineNumber == line.LineNumber)
                .Select(x => (decimal?)((x.QuantityConsumption ?? 0) + (x.QuantityWaste ?? 0)))
                .FirstOrDefaultAsync();

            // A missing position yields null here, so 0 is passed as the required quantity.
            return Others.WorkOrders.WorkOrderMaterialQuantity.TotalWarehouseUnit(line, siblingTotalRequired ?? 0);
        }

        // Next BomLineId of the position: the greatest one plus DefaultBomLineIdStep.
        private async Task<int> NextBomLineIdAsync(int docEntry, int lineNumber)
        {
            // The cast to int? makes an empty position return null instead of throwing.
            int? maxBomLineId = await beasContext.WorkOrderMaterials
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .MaxAsync(x => (int?)x.BomLineId);

            return (maxBomLineId ?? 0) + DefaultBomLineIdStep;
        }

        // Next 1-based BOM-line overview number of the position (SortId).
        private async Task<int> NextSortIdAsync(int docEntry, int lineNumber)
        {
            // Restricted to the same position, so SortIds are numbered per position.
            int? maxSortId = await beasContext.WorkOrderMaterials
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .MaxAsync(x => x.SortId);

            // Greatest SortId 3 gives 4; an empty position starts at 1.
            return (maxSortId ?? 0) + 1;
        }
    }
}
