/*
 * Creates, updates, deletes and renumbers the routing operations of a work order position, each
 * keyed by document entry, line number and position id, through one EF Core context. Create and
 * update first validate the DTO through the domain model, then check that the position may be
 * changed and that any given resource and operation code exist. After saving they reread the row
 * through GetByKeyAsync. Update detects transitions: a closed row may change only its closing
 * fields, going inactive clears the schedule, and closing also closes linked materials and deletes
 * their reservations. Delete runs the deletability checks, then removes dependent rows and unlinks
 * materials and slave operations inside one transaction.
 */
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderRoutingsService : IWorkOrderRoutingsRepository
{
    /// <summary>
    /// Gap between position ids on create: existing ids 10, 20 and 35 give 45. RenumberAsync also
    /// uses it for position text, so SortId 3 becomes "30".
    /// </summary>
    private const int DefaultPosIdStep = 10;
    /// <summary>
    /// Base type that marks a reservation as belonging to a work order; CloseLinkedMaterialsAsync
    /// uses it to find the reservations of the materials it closes.
    /// </summary>
    private const string ReservationWorkOrderBaseType = "wo";
    /// <summary>
    /// Shared by every method. Helpers only change tracked entities, and the calling public
    /// method's SaveChangesAsync writes those changes.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public WorkOrderRoutingsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Returns null when no row matches all three key parts.
    /// </summary>
    public Task<WorkOrderRoutingDto?> GetByKeyAsync(int docEntry, int lineNumber, int posId)
    {
        return Get()
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId);
    }

    public async Task<WorkOrderRoutingDto> CreateAsync(WorkOrderRoutingDto dto, string currentUser)
    {
        // The domain model is used only for Validate; the row that gets stored is mapped
        // separately from the DTO.
        var model = WorkOrderRoutingMapper.FromDtoToDomain(dto);
        model.Validate();
        // Checks run in this order and the first failure throws, so nothing is written.
        await EnsurePositionChangeableAsync(dto.DocEntry, dto.LineNumber);
        await EnsureResourceExistsAsync(dto.ResourceId);
        await EnsureOperationCodeExistsAsync(dto.OperationCode);

        // Computed from the current maximum for this position. Sort id and row number below follow
        // the same max-plus pattern with a step of 1.
        var newPosId = await NextPosIdAsync(dto.DocEntry, dto.LineNumber);
        var now = DateTime.Now;
        var db = WorkOrderRoutingMapper.FromDtoToDb(dto);
        db.PosId = newPosId;
        db.SortId = await NextSortIdAsync(dto.DocEntry, dto.LineNumber);
        // Number comes from a sequence shared through WorkOrderLineBarcode, not from this
        // position's rows.
        db.Number = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);
        db.StructureInfo = await PositionStructureInfoAsync(dto.DocEntry, dto.LineNumber);
        db.RowNumber = await NextRowNumberAsync(dto.DocEntry, dto.LineNumber);
        // Created and modified stamps share one timestamp, so a new row shows no later edit.
        db.CreatedTimestamp = now;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;

        beasContext.WorkOrderRoutings.Add(db);
        await beasContext.SaveChangesAsync();

        // Rereads through the DTO query so the caller gets the same shape as GetByKeyAsync. The
        // row was just saved, so the null-forgiving operator assumes it is found.
        return (await GetByKeyAsync(dto.DocEntry, dto.LineNumber, newPosId))!;
    }

    public async Task<WorkOrderRoutingDto> UpdateAsync(int docEntry, int lineNumber, int posId, WorkOrderRoutingDto dto, string currentUser)
    {
        // Only posId is checked here. An unknown docEntry or lineNumber surfaces as
        // KeyNotFoundException from EnsurePositionChangeableAsync.
        if (posId == 0)
        {
            throw new ArgumentException("PosId is required.");
        }

        var model = WorkOrderRoutingMapper.FromDtoToDomain(dto);
        model.Validate();
        await EnsurePositionChangeableAsync(docEntry, lineNumber);
        await EnsureResourceExistsAsync(dto.ResourceId);
        await EnsureOperationCodeExistsAsync(dto.OperationCode);
        // Loaded with tracking so the property changes below are saved and can be inspected by
        // EnsureOnlyClosedChanged.
        var db = await beasContext.WorkOrderRoutings.FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId);

        if (db is null)
        {
            throw new KeyNotFoundException($"Work order operation {docEntry}/{lineNumber}/{posId} not found.");
        }

        // Captured before the DTO is applied so that transitions in Active and Closed can be
        // detected afterwards.
        var wasInactive = IsInactive(db.Active);
        var wasClosed = db.Closed;

        WorkOrderRoutingMapper.ApplyDtoToDb(dto, db);

        if (wasClosed)
        {
            // Must run before the modified stamps are set. Otherwise ModifiedTimestamp and
            // ModifiedUser would count as changes and every update of a closed row would be
            // rejected. Reopening passes because Closed itself is allowed.
            EnsureOnlyClosedChanged(db, docEntry, lineNumber, posId);
        }

        var now = DateTime.Now;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;

        // Fires only on the change from active to inactive. A row that stays inactive keeps
        // whatever dates the DTO set.
        if (!wasInactive && IsInactive(db.Active))
        {
            ClearSchedule(db);
        }

        if (!wasClosed && db.Closed)
        {
            // The ??= keeps a close date and user supplied by the DTO and fills them only when
            // they are missing.
            db.CloseDate ??= now;
            db.CloseFrom ??= currentUser;
            // The closed flags on materials are saved by the SaveChangesAsync below, but the
            // reservation delete inside this call reaches the database at once.
            await CloseLinkedMaterialsAsync(docEntry, lineNumber, posId, currentUser);
        }

        await beasContext.SaveChangesAsync();

        return (await GetByKeyAsync(docEntry, lineNumber, posId))!;
    }

    private void EnsureOnlyClosedChanged(WorkOrderRoutingDB db, int docEntry, int lineNumber, int posId)
    {
        // Lists every property that change tracking reports as modified, apart from the three
        // closing fields.
        var changed = beasContext.Entry(db).Properties
            .Where(p => p.IsModified)
            .Select(p => p.Metadata.Name)
            .Where(name => name != nameof(WorkOrderRoutingDB.Closed)
                && name != nameof(WorkOrderRoutingDB.CloseDate)
                && name != nameof(WorkOrderRoutingDB.CloseFrom))
            .ToList();

        if (changed.Count > 0)
        {
            throw new InvalidOperationException(
                $"Work order operation {docEntry}/{lineNumber}/{posId} is closed; only the closed flag can be changed. Rejected: {string.Join(", ", changed)}.");
        }
    }

    /// <summary>
    /// Only "N", after trimming and ignoring case, counts as inactive. Null, blank, "Y" or anything
    /// else counts as active. For example, " n " is inactive.
    /// </summary>
    private static bool IsInactive(string? active)
        => string.Equals(active?.Trim(), "N", StringComparison.OrdinalIgnoreCase);

    /// <summary>Clears the planned schedule when the operation becomes inactive.</summary>
    private static void ClearSchedule(WorkOrderRoutingDB db)
    {
        // Clears all nine planning and time-recording dates, including the total, wait and
        // transfer windows.
        db.TimeRecordingDate = null;
        db.StartDate = null;
        db.EndDate = null;
        db.TotalStartDate = null;
        db.TotalEndDate = null;
        db.WaitStartDate = null;
        db.WaitEndDate = null;
        db.TransferStartDate = null;
        db.TransferEndDate = null;
    }

    private async Task CloseLinkedMaterialsAsync(int docEntry, int lineNumber, int posId, string currentUser)
    {
        // Takes only open materials that point to this operation; materials that are already
        // closed keep their reservations.
        var linked = await beasContext.WorkOrderMaterials
            .Where(x => x.DocEntry == docEntry
                && x.LineNumber == lineNumber
                && x.OperationId == posId
                && !x.Closed)
            .ToListAsync();

        // Returns early so that no reservation delete runs with an empty id list.
        if (linked.Count == 0)
        {
            return;
        }

        // A material's BomLineId matches a reservation's BaseLineNum2 within the same document and
        // line.
        var bomLineIds = linked.Select(x => x.BomLineId).ToList();
        // ExecuteDeleteAsync runs as its own statement straight away and does not wait for the
        // caller's SaveChangesAsync.
        await beasContext.Reservations
            .Where(x => x.BaseType == ReservationWorkOrderBaseType
                && x.BaseDocEntry == docEntry
                && x.BaseLineNum == lineNumber
                && x.BaseLineNum2 != null
                && bomLineIds.Contains(x.BaseLineNum2.Value))
            .ExecuteDeleteAsync();

        var now = DateTime.Now;

        // Only tracked here; UpdateAsync saves these changes together with the operation.
        foreach (var material in linked)
        {
            material.Closed = true;
            material.ModifiedTimestamp = now;
            material.ModifiedUser = currentUser;
        }
    }

    public async Task DeleteAsync(int docEntry, int lineNumber, int posId, string currentUser)
    {
        // Loaded with tracking because it is removed at the end.
        var db = await beasContext.WorkOrderRoutings
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId);

        if (db is null)
        {
            throw new KeyNotFoundException($"Work order operation {docEntry}/{lineNumber}/{posId} not found.");
        }

        // Runs after the existence check, so an unknown operation gives KeyNotFoundException
        // before any rule is tested.
        await EnsureDeletableAsync(docEntry, lineNumber, posId);

        // Both lists are loaded before the transaction and include closed materials. They are
        // tracked so that the unlinking below is written by SaveChangesAsync.
        var linkedMaterials = await beasContext.WorkOrderMaterials
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.OperationId == posId)
            .ToListAsync();

        var slaveOperations = await beasContext.WorkOrderRoutings
            .Where(x => x.DocEntry == docEntry
                && x.LineNumber == lineNumber
                && x.SlaveOpBelongsToMaster == posId)
            .ToListAsync();

        // The bulk deletes and SaveChangesAsync share this transaction. If anything throws before
        // CommitAsync, disposing the transaction rolls all of them back.
        var transaction = await beasContext.Database.BeginTransactionAsync();
        try
        {
            // ExecuteDeleteAsync uses the context's current transaction, so these deletes are not
            // final until the commit.
            await beasContext.WorkOrderPools
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId)
                .ExecuteDeleteAsync();

            await beasContext.ResourceAllocations
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PositionId == posId)
                .ExecuteDeleteAsync();

            await beasContext.WorkOrderPlannings
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId)
                .ExecuteDeleteAsync();

            await beasContext.WorkOrderRoutingTools
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId)
                .ExecuteDeleteAsync();

            // Linked materials and slave operations are kept and only unlinked, with their own
            // modified stamp.
            foreach (var material in linkedMaterials)
            {
                material.OperationId = null;
                material.ModifiedTimestamp = DateTime.Now;
                material.ModifiedUser = currentUser;
            }

            foreach (var slaveOperation in slaveOperations)
            {
                slaveOperation.SlaveOpBelongsToMaster = null;
                slaveOperation.ModifiedTimestamp = DateTime.Now;
                slaveOperation.ModifiedUser = currentUser;
            }

            beasContext.WorkOrderRoutings.Remove(db);
            await beasContext.SaveChangesAsync();

            await transaction.CommitAsync();
        }
        finally
        {
            await transaction.DisposeAsync();
        }
    }

    /// <summary>
    /// Sorts by SortId and then PosId, and assigns SortId values 1..n with matching position text;
    /// PosId stays unchanged. For example, (SortId 2, PosId 30), (5, 10), (5, 20) become SortIds 1,
    /// 2, 3 with text "10", "20", "30".
    /// </summary>
    public async Task RenumberAsync(int docEntry, int lineNumber, string currentUser)
    {
        await EnsurePositionChangeableAsync(docEntry, lineNumber);
        var rows = await beasContext.WorkOrderRoutings
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .OrderBy(x => x.SortId).ThenBy(x => x.PosId)
            .ToListAsync();

        var now = DateTime.Now;
        var sortId = 1;

        foreach (var operation in rows)
        {
            operation.SortId = sortId;
            operation.PositionText = (sortId * DefaultPosIdStep).ToString();
            operation.ModifiedTimestamp = now;
            operation.ModifiedUser = currentUser;
            sortId++;
        }

        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// A position that does not exist, is closed or has CanModifyWo = 0 may not have its routing changed.
    /// </summary>
    private async Task EnsurePositionChangeableAsync(int docEntry, int lineNumber)
    {
        // Read-only projection of the two flags that decide whether the position can be changed.
        var position = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => new { x.Closed, x.CanModifyWo })
            .FirstOrDefaultAsync();

        if (position is null)
        {
            throw new KeyNotFoundException($"Work order position {docEntry}/{lineNumber} not found.");
        }

        if (position.Closed)
        {
            throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is closed and cannot be changed.");
        }

        // Only the value 0 blocks changes; any other value allows them.
        if (position.CanModifyWo == 0)
        {
            throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is not changeable.");
        }
    }

    /// <summary>
    /// An operation is removable only if it is not closed and has no open registration, no time receipt,
    /// no quality control order and no linked purchase order.
    /// </summary>
    private async Task EnsureDeletableAsync(int docEntry, int lineNumber, int posId)
    {
        // Deletion also requires a changeable position, so every rule for create and update
        // applies here too.
        await EnsurePositionChangeableAsync(docEntry, lineNumber);

        if (await beasContext.WorkOrderRoutings.AsNoTracking()
            .AnyAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId && x.Closed))
        {
            throw new InvalidOperationException($"Work order operation {docEntry}/{lineNumber}/{posId} is closed and cannot be deleted.");
        }

        // Any row in WorkOrderTimeReceipts or ProductionTimes for this operation blocks deletion;
        // the two tables give different messages.
        if (await beasContext.WorkOrderTimeReceipts.AsNoTracking()
            .AnyAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId))
        {
            throw new InvalidOperationException($"Work order operation {docEntry}/{lineNumber}/{posId} has open registrations and cannot be deleted.");
        }

        if (await beasContext.ProductionTimes.AsNoTracking()
            .AnyAsync(x => x.BelnrId == docEntry && x.BelposId == lineNumber && x.PosId == posId))
        {
            throw new InvalidOperationException($"Work order operation {docEntry}/{lineNumber}/{posId} has time receipts and cannot be deleted.");
        }

        if (await beasContext.QcOrders.AsNoTracking()
            .AnyAsync(x => x.ProductionDocEntry == docEntry && x.ProductionPositionId == lineNumber && x.ProductionPosId == posId))
        {
            throw new InvalidOperationException($"Work order operation {docEntry}/{lineNumber}/{posId} has a quality control order and cannot be deleted.");
        }

        // Only purchase order lines with a negative WoProduceQuantity block deletion.
        if (await beasContext.PurchaseOrderLines.AsNoTracking()
            .AnyAsync(x => x.WoId == docEntry
                && x.WoPosId == lineNumber
                && x.WoOperationId == posId
                && x.WoProduceQuantity < 0))
        {
            throw new InvalidOperationException($"Work order operation {docEntry}/{lineNumber}/{posId} has linked purchase orders and cannot be deleted.");
        }
    }

    private async Task EnsureResourceExistsAsync(string? resourceId)
    {
        // A null or blank id means no resource and is accepted. Otherwise the trimmed code must
        // exist.
        var code = (resourceId ?? string.Empty).Trim();
        if (code.Length == 0)
        {
            return;
        }

        if (!await beasContext.Resources.AsNoTracking().AnyAsync(x => x.Code == code))
        {
            throw new ArgumentException($"Resource '{code}' does not exist.");
        }
    }

    private async Task EnsureOperationCodeExistsAsync(string? operationCode)
    {
        // Same rule as for resources: blank is accepted, and a non-blank code must exist after
        // trimming.
        var code = (operationCode ?? string.Empty).Trim();
        if (code.Length == 0)
        {
            return;
        }

        if (!await beasContext.Operations.AsNoTracking().AnyAsync(x => x.Code == code))
        {
            throw new ArgumentException($"Operation code '{code}' does not exist.");
        }
    }

    private async Task<int> NextPosIdAsync(int docEntry, int lineNumber)
    {
        // The cast to int? makes MaxAsync return null for a position with no operations instead of
        // throwing, so the first id is 10.
        var max = await beasContext.WorkOrderRoutings.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .MaxAsync(x => (int?)x.PosId);

        return (max ?? 0) + DefaultPosIdStep;
    }

    private async Task<int> NextSortIdAsync(int docEntry, int lineNumber)
    {
        // An empty position starts at sort id 1.
        var max = await beasContext.WorkOrderRoutings.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .MaxAsync(x => (int?)x.SortId);

        return (max ?? 0) + 1;
    }

    private async Task<string> PositionStructureInfoAsync(int docEntry, int lineNumber)
    {
        var info = await beasContext.WorkOrderRoutings.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.StructureInfo != null)
            .Select(x => x.StructureInfo)
            .FirstOrDefaultAsync();

        return info ?? $"{docEntry}.{lineNumber}.{lineNumber}.";
    }

    private async Task<int> NextRowNumberAsync(int docEntry, int lineNumber)
    {
        // An empty position starts at row number 1; otherwise the new row number is the current
        // maximum plus one.
        var max = await beasContext.WorkOrderRoutings.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .MaxAsync(x => (int?)x.RowNumber);

        return (max ?? 0) + 1;
    }
}
