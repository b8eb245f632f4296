/*
 * Creates, reads, updates, deletes and renumbers the BOM material lines of a work order position,
 * keyed by DocEntry, LineNumber and BomLineId, through an EF Core context. Create and update run
 * the same guards in order: the position must be open and changeable, the mapped domain object is
 * validated, the item must exist and any linked operation must exist. They then stamp audit
 * fields, recompute the warehouse-unit total and save. Both return the line reread through
 * GetByKeyAsync. Delete also rejects closed lines, booked quantities, reservations and lines
 * referenced by purchase or transfer documents.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderMaterialsService : IWorkOrderMaterialsRepository
{
    /// <summary>
    /// Gap between generated BomLineIds and the multiplier for renumbered PositionText: a position
    /// whose highest BomLineId is 20 gets 30 next, and the third line after renumbering gets text
    /// "30".
    /// </summary>
    private const int DefaultBomLineIdStep = 10;

    private readonly BeasDbContext beasContext;

    public WorkOrderMaterialsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<WorkOrderMaterialDto?> GetByKeyAsync(int docEntry, int lineNumber, int bomLineId)
    {
        // HasSubassembly is not filled by this query and is set separately below.
        var dto = await Get().FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.BomLineId == bomLineId);
        if (dto == null)
            return null;

        // A line has a subassembly when some position of the same document points back to it: its
        // ParentLineNumber equals this line number and its ParentOperationId equals this
        // BomLineId.
        dto.HasSubassembly = await beasContext.WorkOrdersPositions.AsNoTracking().AnyAsync(p => p.DocEntry == docEntry && p.ParentLineNumber == lineNumber && p.ParentOperationId == bomLineId);
        return dto;
    }

    public async Task<WorkOrderMaterialDto> CreateAsync(WorkOrderMaterialDto dto, string currentUser)
    {
        // The position check comes first, so a closed or locked position is rejected before any
        // validation or item lookup.
        await EnsurePositionOpenAsync(dto.DocEntry, dto.LineNumber);
        WorkOrderMaterialMapper.FromDtoToDomain(dto).Validate();

        await EnsureItemExistsAsync(dto.ItemCode);
        await EnsureLinkedOperationExistsAsync(dto.DocEntry, dto.LineNumber, dto.OperationId);

        // The BomLineId is always generated and never taken from the dto.
        var newBomLineId = await NextBomLineIdAsync(dto.DocEntry, dto.LineNumber);

        // One timestamp is used for both created and modified, so a new line's two stamps are
        // equal.
        var now = DateTime.Now;
        var db = WorkOrderMaterialMapper.FromDtoToDb(dto);
        db.BomLineId = newBomLineId;
        db.SortId = await NextSortIdAsync(dto.DocEntry, dto.LineNumber);
        db.Number = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);
        db.CreatedTimestamp = now;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;
        // This runs last because the total is derived from the line's own fields and from the
        // position's quantities.
        db.TotalQuantityWarehouseUnit = await TotalQuantityAsync(db);

        beasContext.WorkOrderMaterials.Add(db);
        await beasContext.SaveChangesAsync();

        // The line is reread so the caller gets the projected dto with HasSubassembly set. The
        // null-forgiving operator relies on the row having just been saved.
        return (await GetByKeyAsync(dto.DocEntry, dto.LineNumber, newBomLineId))!;
    }

    public async Task<WorkOrderMaterialDto> UpdateAsync(int docEntry, int lineNumber, int bomLineId, WorkOrderMaterialDto dto, string currentUser)
    {
        // Generated BomLineIds start at the step value, so zero never identifies an existing line.
        if (bomLineId == 0)
            throw new ArgumentException("BomLineId is required.");

        await EnsurePositionOpenAsync(docEntry, lineNumber);
        WorkOrderMaterialMapper.FromDtoToDomain(dto).Validate();

        await EnsureItemExistsAsync(dto.ItemCode);
        await EnsureLinkedOperationExistsAsync(docEntry, lineNumber, dto.OperationId);

        var db = await beasContext.WorkOrderMaterials
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.BomLineId == bomLineId)
            ?? throw new KeyNotFoundException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} not found.");

        // The flag is captured before mapping because ApplyDtoToDb may overwrite Closed. A line
        // that was closed can be reopened, but its other fields cannot change in the same call.
        var wasClosed = db.Closed;

        WorkOrderMaterialMapper.ApplyDtoToDb(dto, db);
        // The check reads EF Core's tracked modification state, so it must run after mapping and
        // before the audit fields below are set.
        if (wasClosed) EnsureOnlyClosedChanged(db, docEntry, lineNumber, bomLineId);

        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;
        db.TotalQuantityWarehouseUnit = await TotalQuantityAsync(db);

        await beasContext.SaveChangesAsync();

        return (await GetByKeyAsync(docEntry, lineNumber, bomLineId))!;
    }

    public async Task DeleteAsync(int docEntry, int lineNumber, int bomLineId, string currentUser)
    {
        // The lookup runs before the position check, so an unknown key raises KeyNotFoundException
        // even on a closed position.
        var db = await beasContext.WorkOrderMaterials
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.BomLineId == bomLineId)
            ?? throw new KeyNotFoundException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} not found.");

        await EnsurePositionOpenAsync(docEntry, lineNumber);
        if (db.Closed)
            throw new InvalidOperationException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} is closed and cannot be deleted.");

        // The booked quantity comes from the loaded row. Reservations and linked documents are
        // checked against the database.
        await EnsureDeletableAsync(docEntry, lineNumber, bomLineId, db.BookedQuantity);

        beasContext.WorkOrderMaterials.Remove(db);
        await beasContext.SaveChangesAsync();
    }

    private async Task EnsureItemExistsAsync(string itemCode)
    {
        // A null code is treated as empty, and surrounding whitespace is trimmed before the lookup
        // and in the error message.
        var code = (itemCode ?? string.Empty).Trim();
        var exists = await beasContext.Items.AsNoTracking().AnyAsync(x => x.ItemCode == code);
        if (!exists)
            throw new ArgumentException($"Item '{code}' does not exist.");
    }

    private async Task EnsureLinkedOperationExistsAsync(int docEntry, int lineNumber, int? operationId)
    {
        // Null or zero means the line is not tied to an operation, so there is nothing to check.
        if (operationId == null || operationId == 0)
            return;

        // The operation is matched on the routing PosId within the same document and position.
        var exists = await beasContext.WorkOrderRoutings.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == operationId);
        if (!exists)
            throw new ArgumentException($"Work order operation {docEntry}/{lineNumber}/{operationId} does not exist.");
    }

    private void EnsureOnlyClosedChanged(WorkOrderMaterialDB db, int docEntry, int lineNumber, int bomLineId)
    {
        // Besides Closed, changes to SortId and TotalQuantityWarehouseUnit are tolerated. Any
        // other modified property is listed by name in the rejection message.
        var changed = beasContext.Entry(db)
            .Properties
            .Where(p => p.IsModified)
            .Select(p => p.Metadata.Name)
            .Where(name => name != nameof(WorkOrderMaterialDB.Closed) && name != nameof(WorkOrderMaterialDB.SortId) && name != nameof(WorkOrderMaterialDB.TotalQuantityWarehouseUnit))
            .ToList();

        if (changed.Count > 0)
            throw new InvalidOperationException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} is closed; only the closed flag can be changed. Rejected: {string.Join(", ", changed)}.");
    }

    private async Task EnsurePositionOpenAsync(int docEntry, int lineNumber)
    {
        var state = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => new { x.Closed, x.CanModifyWo })
            .FirstOrDefaultAsync();

        // A position that cannot be found does not block the operation.
        if (state == null)
            return;

        if (state.Closed)
            throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is closed; its BOM lines cannot be created, changed or deleted.");

        // A CanModifyWo value of zero locks the position. Any other value allows changes.
        if (state.CanModifyWo == 0)
            throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is not changeable; its BOM lines cannot be created, changed or deleted.");
    }

    public async Task RenumberAsync(int docEntry, int lineNumber, string currentUser)
    {
        await EnsurePositionOpenAsync(docEntry, lineNumber);

        // This is a tracking query so the edits below are saved. BomLineId breaks ties between
        // equal SortIds, which keeps the resulting order stable.
        var materials = await beasContext.WorkOrderMaterials
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .OrderBy(x => x.SortId).ThenBy(x => x.BomLineId)
            .ToListAsync();

        var now = DateTime.Now;
        // With three lines, SortId becomes 1, 2, 3 and PositionText becomes "10", "20", "30".
        // BomLineIds are left unchanged.
        var i = 1;
        foreach (var material in materials)
        {
            material.SortId = i;
            material.PositionText = (i * DefaultBomLineIdStep).ToString();
            material.ModifiedTimestamp = now;
            material.ModifiedUser = currentUser;
            i++;
        }

        await beasContext.SaveChangesAsync();
    }

    private async Task EnsureDeletableAsync(int docEntry, int lineNumber, int bomLineId, decimal? bookedQuantity)
    {
        // A null booked quantity counts as zero. Any nonzero value, negative included, blocks
        // deletion.
        if (bookedQuantity.GetValueOrDefault() != 0)
            throw new InvalidOperationException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} is already booked and cannot be deleted.");

        // Reservations refer to a BOM line through base type "wo", with the BomLineId held in
        // BaseLineNum2.
        var hasReservations = await beasContext.Reservations.AsNoTracking().AnyAsync(x =>
            x.BaseType == "wo" && x.BaseDocEntry == docEntry && x.BaseLineNum == lineNumber && x.BaseLineNum2 == bomLineId);
        if (hasReservations)
            throw new InvalidOperationException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} has reservations and cannot be deleted.");

        // Purchase and transfer lines hold the BomLineId in WoOperationId. All four lookups run
        // before the single combined check.
        var onPurchaseInvoice = await beasContext.PurchaseInvoiceLines.AsNoTracking().AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == bomLineId);
        var onPurchaseOrder = await beasContext.PurchaseOrderLines.AsNoTracking().AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == bomLineId);
        var onTransferRequest = await beasContext.TransferRequestLines.AsNoTracking().AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == bomLineId);
        var onStockTransfer = await beasContext.StockTransferLines.AsNoTracking().AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == bomLineId);

        if (onPurchaseInvoice || onPurchaseOrder || onTransferRequest || onStockTransfer)
            throw new InvalidOperationException($"Work order BOM line {docEntry}/{lineNumber}/{bomLineId} has linked documents and cannot be deleted.");
    }

    private async Task<decimal> TotalQuantityAsync(WorkOrderMaterialDB line)
    {
        // The position quantity is consumption plus waste, with nulls as zero, so 8 and 2 give 10.
        // The nullable cast makes a missing position yield null, which becomes 0 below.
        var posQuantity = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == line.DocEntry && x.LineNumber == line.LineNumber)
            .Select(x => (decimal?)((x.QuantityConsumption ?? 0) + (x.QuantityWaste ?? 0)))
            .FirstOrDefaultAsync();

        return WorkOrderMaterialQuantity.TotalWarehouseUnit(line, posQuantity ?? 0);
    }

    private async Task<int> NextBomLineIdAsync(int docEntry, int lineNumber)
    {
        // The nullable cast makes MaxAsync return null on a position with no lines, so the first
        // line gets BomLineId 10.
        var max = await beasContext.WorkOrderMaterials.AsNoTracking().Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber).MaxAsync(x => (int?)x.BomLineId);
        return (max ?? 0) + DefaultBomLineIdStep;
    }

    private async Task<int> NextSortIdAsync(int docEntry, int lineNumber)
    {
        // The first line of a position gets SortId 1. Each later line gets one more than the
        // current highest.
        var max = await beasContext.WorkOrderMaterials.AsNoTracking().Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber).MaxAsync(x => (int?)x.SortId);
        return (max ?? 0) + 1;
    }
}
